using ICSharpCode.SharpZipLib.Zip;

namespace com.bramero.util
{
	/// <summary>
	/// Zips a folder, with all below it, into one file; an empty password means none.
	/// </summary>
	public class ZipClass
	{
		public static void ZipFileMain(string dirPath, string zipFilePath, string password)
		{
			FastZip fastZip = new FastZip();
			fastZip.Password = string.IsNullOrEmpty(password) ? null : password;
			fastZip.CreateZip(zipFilePath, dirPath, true, null);
		}
	}

	/// <summary>
	/// Unpacks a zip file into a folder, creating the folder and overwriting what stands there.
	/// </summary>
	public class UnZipClass
	{
		public static void UnZip(string zipFilePath, string dirPath)
		{
			new FastZip().ExtractZip(zipFilePath, dirPath, null);
		}
	}
}
