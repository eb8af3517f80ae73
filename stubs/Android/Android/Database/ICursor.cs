// Stand-in for the Android API: Android.Database.ICursor, the rows a query gives.
namespace Android.Database
{
    public interface ICursor : System.IDisposable
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string[] GetColumnNames();
        FieldType GetType(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        float GetFloat(int columnIndex);
        byte[] GetBlob(int columnIndex);
        void Close();
    }
}
