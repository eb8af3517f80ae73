namespace Ozeki
{
    /// <summary>
    /// The program's settings live under the data folder, which may need the storage permission
    /// first; Init makes sure the folder is there.
    /// </summary>
    public static class ProgramSettings10
    {
        public static void Init()
        {
            OzFileManager.CreateDirIfNe(OzFileManager.DataDir);
        }
    }
}
