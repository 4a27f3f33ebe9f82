/*
 * Keeps one backup copy per file name in a backup folder under the application path, named with a
 * bk_ prefix, and can compute that path on demand. GetBackupFilePath builds the same path that
 * BackupLastFile writes to.
 */
using System.Windows.Forms;
using System.IO;

namespace com.bramero.util
{
    public class BackupUtil
    {
    private static string BackupFolder = "backup\\"; 
    public static void BackupLastFile(string file_path)
    {
        try
        {
        if (string.IsNullOrEmpty(file_path) || !File.Exists(file_path))
        {
            //not exist
            return;
        }


         string store_dir = AppUtil.GetAppPath() + BackupFolder;
         if (!Directory.Exists(store_dir))
         {
             Directory.CreateDirectory(store_dir);
         }

         // The existing bk_ copy is deleted first because File.Copy without overwrite throws when
         // the target exists; any failure is swallowed by the empty catch.
         string store_file_path = store_dir+"bk_"+Path.GetFileName(file_path);
         
         //first  delete
         FileUtil.DeleteFile(store_file_path);
    
         //second  copy
         File.Copy(file_path, store_file_path);
        }
        catch { }
    }

    public static string GetBackupFilePath(string file_path)
    {
        try
        {
            if (string.IsNullOrEmpty(file_path))
            {
                return null;
            }


            string store_dir = AppUtil.GetAppPath() + BackupFolder;

            string store_file_path = store_dir + "bk_" + Path.GetFileName(file_path);
            return store_file_path;
        }
        catch { }

        return null;
        
    }

    }
}
