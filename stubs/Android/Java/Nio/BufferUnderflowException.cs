// Stand-in for the Android API: Java.Nio.BufferUnderflowException.
namespace Java.Nio
{
    public class BufferUnderflowException : Java.Lang.Throwable
    {
    }
}
