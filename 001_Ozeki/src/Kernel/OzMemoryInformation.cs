namespace Ozeki
{
    /// <summary>
    /// The kinds of memory modules that the memory information provider lists.
    /// </summary>
    public abstract class OzMemoryInformation
    {
        public enum MemoryType
        {
            Unknown,
            DDR,
            DDR2,
            DDR3,
            DDR4
        }

        public enum FormFactor
        {
            Unknown,
            DIMM,
            SODIMM
        }

        public enum ConversionRatio
        {
            Base2,
            Base10
        }
    }
}
