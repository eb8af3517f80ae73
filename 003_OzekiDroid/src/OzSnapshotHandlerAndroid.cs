/*
 * Snapshot handler that creates Android snapshots, so their images decode to bitmaps.
 */
namespace Ozeki.Droid
{
    public class OzSnapshotHandlerAndroid : Ozeki.Media.SnapshotHandlerBase
    {
        protected override Ozeki.Media.SnapshotBase CreateSnapshot(Ozeki.Media.VideoData data)
        {
            return new OzSnapshotAndroid(data);
        }
    }
}
