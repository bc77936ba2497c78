/*
 * Plain mutable holder of three public fields, with no behavior or checks.
 */
namespace StSpravce
{
    public sealed class StModuleState
    {
        public int No;
        public int State;
        public long To;
    }
}
