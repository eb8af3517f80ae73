namespace Ozeki
{
    /// <summary>
    /// A picture from the GUI's image files.
    /// </summary>
    public class OzGPC_Image : OzGPC
    {
        public string File { get; }

        public OzGPC_Image(string file)
        {
            File = file;
        }
    }
}
