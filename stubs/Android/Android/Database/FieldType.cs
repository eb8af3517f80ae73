// Stand-in for the Android API: Android.Database.FieldType (a cursor column's type). No value is
// named by the code yet.
namespace Android.Database
{
    public enum FieldType
    {
    }
}
