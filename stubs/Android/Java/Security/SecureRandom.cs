// Stand-in for the Android API: Java.Security.SecureRandom (only named by SSLContext.Init).
namespace Java.Security
{
    public class SecureRandom : Java.Lang.Object
    {
    }
}
