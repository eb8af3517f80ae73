namespace Ozeki
{
    /// <summary>
    /// The platform's hooks around the program's entry point, installed by the platform with
    /// SetInstance.
    /// </summary>
    public abstract class ProgramInit
    {
        public static ProgramInit Instance { get; private set; }

        protected static void SetInstance(ProgramInit instance)
        {
            Instance = instance;
        }

        public abstract void Cleanup();
        public abstract void EntryPointReached(string[] args, OzKernel applicationKernel);
        public abstract void InnerMain(string[] args, OzKernel applicationKernel);
        public abstract void ParseSpecificCommandLineParameters(string[] args);
        public abstract void WriteEventLog(string log);
    }
}
