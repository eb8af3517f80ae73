// Stand-in for the Android API: Java.Util.IEnumeration (java.util.Enumeration).
namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }
}
