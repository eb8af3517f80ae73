namespace Ozeki.Media
{
    /// <summary>
    /// Keeps the last frame it got; TakeSnapshot gives it as a still picture.
    /// </summary>
    public abstract class SnapshotHandlerBase : VideoReceiver
    {
        private readonly object _sync = new object();
        private VideoData _last;

        protected override void OnDataReceived(object sender, VideoData data)
        {
            lock (_sync)
                _last = data;
        }

        /// <summary>
        /// The last frame got; null before the first.
        /// </summary>
        public SnapshotBase TakeSnapshot()
        {
            VideoData last;
            lock (_sync)
                last = _last;
            return last == null ? null : CreateSnapshot(last);
        }

        protected abstract SnapshotBase CreateSnapshot(VideoData data);
    }
}
