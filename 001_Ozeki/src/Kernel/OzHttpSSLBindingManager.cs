namespace Ozeki
{
    /// <summary>
    /// Holds the platform's HTTPS binding manager, installed with SetInstance.
    /// </summary>
    public class OzHttpSSLBindingManager
    {
        public static IOzHttpSSLBindingManager Instance { get; private set; }

        protected static void SetInstance(IOzHttpSSLBindingManager instance)
        {
            Instance = instance;
        }
    }
}
