namespace Ozeki.Common
{
    /// <summary>
    /// Creates the media timer that suits the platform.
    /// </summary>
    public abstract class MediaTimerFactoryWrapper
    {
        private static readonly MediaTimerFactoryWrapper _instance = new MediaTimerFactory();

        public static MediaTimerFactoryWrapper Instance
        {
            get { return _instance; }
        }

        public abstract IMediaTimer Create();
    }
}
