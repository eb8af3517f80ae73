// Stand-in for the Android API: Android.Database.FieldType (a cursor column's type). No value is
// named by the code yet.
namespace Android.Database
{
    public enum FieldType
    {
        Null = 0,
        Integer = 1,
        Float = 2,
        String = 3,
        Blob = 4
    }
}
