/*
 * Names a sort key among file attributes and a sort direction.
 */
namespace com.bramero.util
{
    public enum FieldOption
    {
        FileName,
        Extension,
        CreationTime,
        LastModifiedTime
    }

    public enum OrderOption
    {
        Ascending,
        Descending
    }
}
