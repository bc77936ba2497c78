namespace JalraRa
{
    // Error raised with a stable key and its arguments, so the same
    // failure is recognizable in any language.
    public class StVariableException : System.Exception
    {
        public string Key { get; }
        public string[] Args { get; }

        /// <summary>
        /// The message is the key itself. Display text is expected to be built from Key and Args.
        /// </summary>
        public StVariableException(string key, params string[] args)
            : base(key)
        {
            Key = key;
            Args = args;
        }

        // Technical cause, when there is one.
        public StVariableException Detail { get; set; }
    }
}
