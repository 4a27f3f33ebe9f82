// Stand-in for the Windows shell's COM library Shell32, which these machines lack. Like the
// shell for a folder that it cannot open, NameSpace gives null, so callers take their fallback.
namespace Shell32
{
    public interface Shell
    {
        Folder NameSpace(object dir);
    }

    public class ShellClass : Shell
    {
        public Folder NameSpace(object dir)
        {
            return null;
        }
    }

    public interface Folder
    {
        FolderItem ParseName(string name);
        string GetDetailsOf(object item, int column);
    }

    public interface FolderItem
    {
    }
}
