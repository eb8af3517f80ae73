namespace Ozeki
{
    /// <summary>
    /// Tool tips of GUI parts.
    /// </summary>
    public static class OzGPCEx_ToolTip
    {
        public static void AddToolTip(OzGPC target, OzGPC toolTip)
        {
            target.ToolTip = toolTip;
        }
    }
}
