namespace Ozeki
{
    /// <summary>
    /// How a picture is turned (clockwise or counterclockwise) and mirrored.
    /// </summary>
    public enum OzRotateFlipType
    {
        None,
        RotateCW90,
        FlipBoth,
        RotateCCW90,
        FlipHorizontal,
        RotateCW90_FlipHorizontal,
        RotateCW180_FlipHorizontal,
        RotateCCW90_FlipHorizontal
    }
}
