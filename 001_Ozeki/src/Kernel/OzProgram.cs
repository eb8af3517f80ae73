namespace Ozeki
{
    /// <summary>
    /// The program's entry: runs the platform's hooks and boots the application kernel.
    /// </summary>
    public static class OzProgram
    {
        public static OzAppProfile10 ApplicationProfile { get; set; }

        public static void Start(string[] args)
        {
            var init = ProgramInit.Instance;
            var kernel = new OzKernel();
            init.ParseSpecificCommandLineParameters(args);
            init.EntryPointReached(args, kernel);
            init.WriteEventLog("Starting " + Labeling.ProductTitle);
            BootLoader.Start(kernel);
            init.InnerMain(args, kernel);
            init.Cleanup();
        }
    }
}
