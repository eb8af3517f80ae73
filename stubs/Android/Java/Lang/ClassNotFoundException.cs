// Stand-in for the Android API: Java.Lang.ClassNotFoundException, thrown by Class.ForName.
namespace Java.Lang
{
    public class ClassNotFoundException : Throwable
    {
        public ClassNotFoundException(string className) : base(className)
        {
        }
    }
}
