namespace Ozeki.Common
{
    internal class MediaTimerFactory : MediaTimerFactoryWrapper
    {
        public override IMediaTimer Create()
        {
            // Mono.Framework on Linux and Mac OS X cannot use native mediatimer functions
            if (CommonOS.Os == OsType.Unix)
            {
                return new ManagedMediaTimer();
            }
            
            return new NativeMediaTimer();
        }
    }
}
