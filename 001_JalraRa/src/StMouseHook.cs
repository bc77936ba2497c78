// SKELETON — replaced by the popup helper.
namespace JalraRa
{
    internal static class StMouseHook
    {
        public static event System.EventHandler MouseAction;
        public static void Start() { }
        public static void Stop() { }
    }
}
