// Stand-in for the phone (not an Android API): a 5x7 pixel font of capitals, digits and a few signs,
// with which the camera's generated picture writes its text and the text recognizer reads it back.
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Runtime
{
    internal static class DeviceFont
    {
        internal const int Width = 5, Height = 7;

        static readonly Dictionary<char, string[]> Glyphs = new Dictionary<char, string[]>
        {
            { 'A', new[] { " ### ", "#   #", "#   #", "#####", "#   #", "#   #", "#   #" } },
            { 'B', new[] { "#### ", "#   #", "#   #", "#### ", "#   #", "#   #", "#### " } },
            { 'C', new[] { " ### ", "#   #", "#    ", "#    ", "#    ", "#   #", " ### " } },
            { 'D', new[] { "#### ", "#   #", "#   #", "#   #", "#   #", "#   #", "#### " } },
            { 'E', new[] { "#####", "#    ", "#    ", "#### ", "#    ", "#    ", "#####" } },
            { 'F', new[] { "#####", "#    ", "#    ", "#### ", "#    ", "#    ", "#    " } },
            { 'G', new[] { " ### ", "#   #", "#    ", "# ###", "#   #", "#   #", " ####" } },
            { 'H', new[] { "#   #", "#   #", "#   #", "#####", "#   #", "#   #", "#   #" } },
            { 'I', new[] { " ### ", "  #  ", "  #  ", "  #  ", "  #  ", "  #  ", " ### " } },
            { 'J', new[] { "  ###", "   # ", "   # ", "   # ", "   # ", "#  # ", " ##  " } },
            { 'K', new[] { "#   #", "#  # ", "# #  ", "##   ", "# #  ", "#  # ", "#   #" } },
            { 'L', new[] { "#    ", "#    ", "#    ", "#    ", "#    ", "#    ", "#####" } },
            { 'M', new[] { "#   #", "## ##", "# # #", "# # #", "#   #", "#   #", "#   #" } },
            { 'N', new[] { "#   #", "#   #", "##  #", "# # #", "#  ##", "#   #", "#   #" } },
            { 'O', new[] { " ### ", "#   #", "#   #", "#   #", "#   #", "#   #", " ### " } },
            { 'P', new[] { "#### ", "#   #", "#   #", "#### ", "#    ", "#    ", "#    " } },
            { 'Q', new[] { " ### ", "#   #", "#   #", "#   #", "# # #", "#  # ", " ## #" } },
            { 'R', new[] { "#### ", "#   #", "#   #", "#### ", "# #  ", "#  # ", "#   #" } },
            { 'S', new[] { " ####", "#    ", "#    ", " ### ", "    #", "    #", "#### " } },
            { 'T', new[] { "#####", "  #  ", "  #  ", "  #  ", "  #  ", "  #  ", "  #  " } },
            { 'U', new[] { "#   #", "#   #", "#   #", "#   #", "#   #", "#   #", " ### " } },
            { 'V', new[] { "#   #", "#   #", "#   #", "#   #", "#   #", " # # ", "  #  " } },
            { 'W', new[] { "#   #", "#   #", "#   #", "# # #", "# # #", "# # #", " # # " } },
            { 'X', new[] { "#   #", "#   #", " # # ", "  #  ", " # # ", "#   #", "#   #" } },
            { 'Y', new[] { "#   #", "#   #", " # # ", "  #  ", "  #  ", "  #  ", "  #  " } },
            { 'Z', new[] { "#####", "    #", "   # ", "  #  ", " #   ", "#    ", "#####" } },
            { '0', new[] { " ### ", "#   #", "#  ##", "# # #", "##  #", "#   #", " ### " } },
            { '1', new[] { "  #  ", " ##  ", "  #  ", "  #  ", "  #  ", "  #  ", " ### " } },
            { '2', new[] { " ### ", "#   #", "    #", "   # ", "  #  ", " #   ", "#####" } },
            { '3', new[] { "#####", "   # ", "  #  ", "   # ", "    #", "#   #", " ### " } },
            { '4', new[] { "   # ", "  ## ", " # # ", "#  # ", "#####", "   # ", "   # " } },
            { '5', new[] { "#####", "#    ", "#### ", "    #", "    #", "#   #", " ### " } },
            { '6', new[] { "  ## ", " #   ", "#    ", "#### ", "#   #", "#   #", " ### " } },
            { '7', new[] { "#####", "    #", "   # ", "  #  ", " #   ", " #   ", " #   " } },
            { '8', new[] { " ### ", "#   #", "#   #", " ### ", "#   #", "#   #", " ### " } },
            { '9', new[] { " ### ", "#   #", "#   #", " ####", "    #", "   # ", " ##  " } },
            { '-', new[] { "     ", "     ", "     ", "#####", "     ", "     ", "     " } },
            { '.', new[] { "     ", "     ", "     ", "     ", "     ", " ##  ", " ##  " } },
            { ':', new[] { "     ", " ##  ", " ##  ", "     ", " ##  ", " ##  ", "     " } },
        };

        /// <summary>
        /// Writes the text (capitals) with its top left corner at (x, y), each font pixel scale by
        /// scale pixels, one blank column between characters; characters without a glyph stay blank.
        /// </summary>
        internal static void Draw(Bitmap bitmap, string text, int x, int y, int scale, int argb)
        {
            // Lower-case letters come out as capitals because the text is upper-cased before
            // lookup.
            foreach (var c in text.ToUpperInvariant())
            {
                if (Glyphs.TryGetValue(c, out var rows))
                {
                    for (int gy = 0; gy < Height * scale; gy++)
                    {
                        for (int gx = 0; gx < Width * scale; gx++)
                        {
                            int px = x + gx, py = y + gy;
                            // Ink that falls outside the bitmap is skipped, so text near an edge
                            // is clipped instead of throwing.
                            if (rows[gy / scale][gx / scale] == '#' && px >= 0 && py >= 0 && px < bitmap.Width && py < bitmap.Height)
                                bitmap.Pixels[py * bitmap.Width + px] = argb;
                        }
                    }
                }
                x += (Width + 1) * scale;
            }
        }

        /// <summary>
        /// The character whose glyph is exactly the given 5x7 cells (true: ink), or null.
        /// </summary>
        internal static char? Match(bool[,] cells)
        {
            // The cells are read as [column, row], so the array needs at least 5 columns and 7
            // rows. Any extra cells are ignored, and a single differing cell rejects a glyph.
            foreach (var glyph in Glyphs)
            {
                bool same = true;
                for (int gy = 0; gy < Height && same; gy++)
                {
                    for (int gx = 0; gx < Width && same; gx++)
                        same = (glyph.Value[gy][gx] == '#') == cells[gx, gy];
                }
                if (same)
                    return glyph.Key;
            }
            return null;
        }
    }
}
