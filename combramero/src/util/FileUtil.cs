/*
 * Groups file-system helpers: classifying files by their first two bytes, copying, moving and
 * deleting files and folders, listing images, audio and video in a folder, pruning dated log
 * files, and checking downloaded XML. Classification starts in getFileTypeHeader, which reads two
 * bytes and looks them up in the shared static fileHeaderList. GetFileType and getFileType then
 * search the returned label for extension words, FileInfoUtil stores that result for each file,
 * and the listing methods filter on it. Most methods catch their own exceptions and report through
 * the logger, or by returning null, false or a partial list, rather than throwing.
 */
using System;
using System.Web;
using System.Xml;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;

namespace com.bramero.util
{
	/// <summary>
	/// FileInfoComparer 的摘要说明。
	/// </summary>
	public class FileInfoComparer : IComparer  
	{
		/// <summary>
		/// Orders FileInfoUtil items by file name with string.CompareTo, which is
		/// culture-sensitive; a null or any other element type throws ArgumentException, so it can
		/// sort only lists that hold FileInfoUtil alone.
		/// </summary>
		public int Compare(object x, object y) 
		{

			FileInfoUtil c1, c2;
			c1 = x as FileInfoUtil;
			c2 = y as FileInfoUtil;
			if (c1 == null || c2 == null)
			{
				throw new ArgumentException("Parameter null or wrong type");
			}
			return c1.fileName.CompareTo(c2.fileName);
		}
	}





	/// <summary>
	/// Holds one file's path and name plus its category from GetFileType; construction opens the
	/// file to read its header.
	/// </summary>
	public class FileInfoUtil
	{
		/// <summary>
		/// Holds one of the INVALID_FILE, UNKNOWN_FILE, IMAGE_FILE, FLASH_FILE or VIDEO_FILE
		/// values.
		/// </summary>
		public int fileType;
		public string fileName;
		public string fileFullName;
		public int fileDuration;
		public FileInfoUtil(FileInfo fileInfo)
		{
			this.fileFullName = fileInfo.FullName;
			this.fileName = fileInfo.Name;
			this.fileType = FileUtil.GetFileType(fileInfo.FullName);
		}
	}

	/// <summary>
	/// FileHelper 的摘要说明。
	/// </summary>
	public class FileUtil
	{
		#region 类型值
		/// <summary>
		/// 非法文件/文件不存在
		/// </summary>
		public static int INVALID_FILE = -1;
		/// <summary>
		/// 不可识别类型文件
		/// </summary>
		public static int UNKNOWN_FILE = 0;

		/// <summary>
		///  图片
		/// </summary>
		public static int IMAGE_FILE = 1;
		/// <summary>
		/// FLASH动画
		/// </summary>
		public static int FLASH_FILE = 2;
		/// <summary>
		/// 视频
		/// </summary>
		public static int VIDEO_FILE = 3;
		
		
		#endregion

		/// <summary>
		/// Shared by every header lookup; checkFileType replaces it with a new instance, which
		/// drops any entries added through AddFileHeader.
		/// </summary>
		static FileHeaderList fileHeaderList = new FileHeaderList();

		/// <summary>
		/// 检查新文件和旧文件是否有区别，进行下载判断
		/// </summary>
		/// <param name="newFile">新文件完整路径</param>
		/// <param name="oldFile">旧文件完整路径</param>
		/// <returns>true 下载 false 不下载</returns>
		public static bool checkFile(string newFile, string oldFile)
		{
			// The checks run in order and the first hit decides: identical paths never download,
			// while a missing new or old file, a new file under 10 bytes, a size difference or a
			// newer write time on the new file all return true. Any I/O exception falls through to
			// false.
			try
			{
				if (newFile == oldFile) {
					return false;
				}
				//新文件不存在则下载
				if (!File.Exists(newFile))
				{
					return true;
				}
				//旧文件不存在则下载
				if (!File.Exists(oldFile))
				{
					return true;
				}

				//checksize	createtime
				//新旧文件大小如果不同一定下载
				FileInfo newFileInfo = new FileInfo(newFile);
				long new_size = newFileInfo.Length;
				//新文件大小<10字节则不足大小 文件不可打开
				if (new_size < 10)
				{
					return true;
				}

				FileInfo oldFileInfo = new FileInfo(oldFile);
				long old_size = oldFileInfo.Length;
				//文件大小的区别?


				if (new_size != old_size)
				{
					return true;
				}

				//修改时间
				if (File.GetLastWriteTime(newFile) > File.GetLastWriteTime(oldFile))
				{
					return true;
				}

			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Returns a category name rather than a numeric code, and its word lists are narrower than
		/// GetFileType's: tif, mov and rm labels fall to "Others". A null or empty path or a
		/// missing file gives null, and errors opening the file propagate because this method has
		/// no catch.
		/// </summary>
		public static string getFileType(string filePath)
        {
            string type;
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (File.Exists(filePath))
            {
                string header = getFileTypeHeader(filePath).ToLower();
                if (header.IndexOf("jpg") >= 0 || header.IndexOf("gif") >= 0 || header.IndexOf("png") >= 0 || header.IndexOf("bmp") >= 0)
                {
                    type = "Image";
                }
                else if (header.IndexOf("swf") >= 0 || header.IndexOf("flv") >= 0)
                {
                    type = "Flash";
                }
                else if (header.IndexOf("wmv") >= 0 || header.IndexOf("avi") >= 0 || header.IndexOf("mpg") >= 0)
                {
                    type = "Video";
                }
                else
                {
                    type = "Others";
                }
                return type;
            }
            return null;
        }

		/// <summary>
		/// Classifies by header label first, testing image, then flash, then video, so a label that
		/// matches more than one list takes the earliest. For example, bytes 89 50 give "8950",
		/// which yields the PNG label and IMAGE_FILE (1).
		/// </summary>
		public static int GetFileType(string file_path)
		{
			try
			{
				if (!File.Exists(file_path))
				{
					return INVALID_FILE;
				}

				// Unmatched headers come back as hex digits or "wrong", which contain none of the
				// words below, so they reach the extension fallback.
				string header = getFileTypeHeader(file_path).ToLower();


				if (header.Contains("jpg") || header.Contains("gif") 
					|| header.Contains("png") || header.Contains("bmp")
					|| header.Contains("tif"))
				{
					return IMAGE_FILE;
				}
				else if (header.Contains("swf") || header.Contains("flv"))
				{
					return FLASH_FILE;
				}
				else if (header.Contains("wmv") || header.Contains("rm")
					|| header.Contains("avi") || header.Contains("rmvb")
					|| header.Contains("mpg") || header.Contains("mov"))
				{
					return VIDEO_FILE;
				}

				//无法识别的话按扩展名判断
				//图片
				header = Path.GetExtension(file_path).ToLower();
				if (header.Contains("tif"))
				{
					return IMAGE_FILE;
				}
				//视频
				if (header.Contains("wmv") || header.Contains("rm")
					|| header.Contains("avi") || header.Contains("rmvb")
					|| header.Contains("mpg") || header.Contains("mov")
					|| header.Contains("mp4"))
				{
					return VIDEO_FILE;
				}


				return UNKNOWN_FILE;
			}
			catch
			{
				return INVALID_FILE;
			}
		}



		//add methods for info system
		public static ArrayList getFilesFromMediaFolderXML(string xmlPath)
		{
			// Expects a root element named media_folder and returns the inner text of each direct
			// child named file, in document order.
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(xmlPath);

				// Get the nodes that matches the xpath query!
				XmlNodeList fileNodeList = xmlDoc.SelectSingleNode("media_folder").ChildNodes;

				ArrayList files = new ArrayList();
				foreach (XmlNode node in fileNodeList)
				{
					// Every child is cast to XmlElement, so a comment or text node under the root
					// raises an exception; like a missing root, it is logged and yields null.
					XmlElement infoElement = (XmlElement)node;
					if (infoElement.Name.Equals("file"))
					{
						files.Add(infoElement.InnerText);
					}
				}
				return files;
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.throwing(e);
				return null;
			}
		}





		#region 文件转移

		/// <summary>
		/// 将file 文件复制到file 指定的目录，与已定义的目录定义相加
		/// </summary>
		/// <param name="destFile">文件绝对路径</param>
		public static void CopyBackupFileToRoot(string destFile)
		{
			try
			{
				string rootPath = AppUtil.GetAppPath() + XMLSettings.readString("cache.root");
				string backupPath = AppUtil.GetAppPath() + XMLSettings.readString("cache.backup");
				// Maps a destination under the root folder to the same relative path under the
				// backup folder by string replacement.
				string sirFile = destFile.Replace(rootPath, backupPath);

				// An unchanged path means destFile is not under the root folder, so there is no
				// backup to restore.
				if (sirFile == destFile) return;

				CopyFile(sirFile, destFile);
				// CopyFile catches its own errors, so the backup copy is removed only when the
				// destination now exists and is at least as new as the backup.
				if (File.Exists(destFile) && File.GetLastWriteTime(destFile) >= File.GetLastWriteTime(sirFile))
				{
					DeleteFile(sirFile);
				}
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]CopyBackupFileToRoot copy file error: " + destFile + " " + e.Message);
			}
		}


		/// <summary>
		/// Copies only when the source exists, differs from the destination path and is not older
		/// than an existing destination; equal write times still copy. Errors are logged and never
		/// thrown, so callers must check the result on disk.
		/// </summary>
		public static void CopyFile(string sirFile, string destFile)
		{
			try
			{
				if (sirFile == destFile)
					return;

				if (!File.Exists(sirFile))
				{
					return;
				}

				if (File.Exists(destFile) && File.GetLastWriteTime(sirFile) < File.GetLastWriteTime(destFile))
				{
					return;
				}

				//构造目的目录
				string desDir = Path.GetDirectoryName(destFile);
				if (!Directory.Exists(desDir))
				{
					// Creates missing parent folders so that File.Copy does not fail on a new
					// path.
					Directory.CreateDirectory(desDir);
				}

				File.Copy(sirFile, destFile, true);
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]CopyFile copy file error: " + sirFile + ", " + destFile + ", " + e.Message);
			}
		}


		//复制文件夹
		//返回没有复制的文件
		public static ArrayList DirectoryCopy(string srcdir, string destdir, bool recursive)
		{
			// Failures on single files are collected as FileInfo entries and returned. A missing
			// source directory throws ArgumentException after destdir has already been created,
			// and errors while listing folders propagate.
			ArrayList fileNotCopied = new ArrayList();
			if (!Directory.Exists(destdir))
				Directory.CreateDirectory(destdir);

			DirectoryInfo info = new DirectoryInfo(srcdir);
			if (!info.Exists)
				throw new System.ArgumentException("source dir doesn't exist -> " + srcdir);

			FileInfo[] fileinfo = info.GetFiles();
			string destfile = "";

			foreach (FileInfo fi in fileinfo)
			{
				try
				{
					destfile = System.IO.Path.Combine(destdir, fi.Name);
					if (File.Exists(destfile))
					{
						// DeleteFile clears the read-only flag first, which lets a read-only
						// destination be replaced where CopyTo alone would fail.
						DeleteFile(destfile);
					}
					fi.CopyTo(destfile, true);
				}
				catch (Exception ex)
				{
					fileNotCopied.Add(fi);
					com.bramero.logging.Logger.severe("[FileUtil]DirectoryCopy copy file error: " + destfile + " " + ex.Message);
				}
			}
			fileinfo = null;

			if (!recursive)
			{
				return fileNotCopied;
			}

			DirectoryInfo[] dirinfo = info.GetDirectories();
			foreach (DirectoryInfo di in dirinfo)
			{
				destfile = System.IO.Path.Combine(destdir, di.Name);
				// Subfolders recurse with the same flag, and their failures are merged into this
				// call's list.
				ArrayList notCopied = DirectoryCopy(di.FullName, destfile, recursive);
				if (notCopied != null && notCopied.Count > 0)
				{
					fileNotCopied.AddRange(notCopied);
				}
			}
			return fileNotCopied;
		}	//end DirectoryCopy

		#endregion 文件转移

		/// <summary>
		/// Rebuilds the text line by line, so every line, the last included, ends with "\n"
		/// whatever the original line breaks were. An empty file gives an empty string, and errors
		/// opening the file propagate.
		/// </summary>
		public static string fileToString(string filePath)
		{
			StreamReader SR = File.OpenText(filePath);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			string line = SR.ReadLine();
			while (line != null)
			{
				sb.Append(line + "\n");
				line = SR.ReadLine();
			}
			SR.Close();
			return sb.ToString();
		}

		/// <summary>
		/// Appends fileOne's text as normalised by fileToString to fileTwo, creating fileTwo if it
		/// does not exist; the whole source is held in memory first.
		/// </summary>
		public static void appendFile(string fileOne, string fileTwo)
		{
			string sourceFileStr;
			sourceFileStr = fileToString(fileOne);
			StreamWriter SW;
			SW = File.AppendText(fileTwo);
			SW.Write(sourceFileStr);
			SW.Flush();
			SW.Close();
		}



		/// <summary>
		/// Sums the lengths of all files found recursively; getFileList skips folders it cannot
		/// read, and an empty or missing directory gives 0.
		/// </summary>
		public static long directorySize(string dir)
		{
			long size = 0;
			ArrayList files = FileUtil.getFileList(dir, true);
			for (int i = 0; i < files.Count; i++)
			{
				FileInfo info = new FileInfo(((string)files[i]));
				size += info.Length;
			}
			return size;
		}

		public static ArrayList getFileList(string dir, bool recursive)
		{
			return getFileList(new DirectoryInfo(dir), recursive);
		}


		/// <summary>
		/// 返回dir目录下的所有文件路径
		/// 如果recursive为true,那么将会返回path和所有子目录中的路径
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="recursive"></param>
		/// <returns></returns>
		private static ArrayList getFileList(DirectoryInfo dirInfo, bool recursive)
		{
			ArrayList fileList = new ArrayList();
			try
			{
				// Folders recurse only when recursive is set; otherwise they are skipped and only
				// files at this level are returned. An exception is logged, and the files gathered
				// so far are still returned.
				foreach (FileSystemInfo file in dirInfo.GetFileSystemInfos())
				{
					if (file.GetType() == typeof(DirectoryInfo))
					{
						if (recursive)
						{
							fileList.AddRange(FileUtil.getFileList((DirectoryInfo)file, true));
						}
					}
					else
					{
						fileList.Add(file.FullName);
					}
				}
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.throwing(e);
			}
			return fileList;
		}


		public static ArrayList getImageFileList(string dir, bool recursive)
		{
			return getImageFileList(new DirectoryInfo(dir), recursive);
		}

		/// <summary>
		/// 返回dir目录下的所有图片文件路径
		/// 如果recursive为true,那么将会返回path和所有子目录中的图片路径
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="recursive"></param>
		/// <returns></returns>
		private static ArrayList getImageFileList(DirectoryInfo dirInfo, bool recursive)
		{
			ArrayList fileList = new ArrayList();
			try
			{
				// Each file is opened through GetFileType to read its header, unlike the
				// extension-based lists; errors end the scan silently and return a partial list.
				foreach (FileSystemInfo file in dirInfo.GetFileSystemInfos())
				{
					if (file.GetType() == typeof(DirectoryInfo))
					{
						if (recursive)
						{
							fileList.AddRange(FileUtil.getImageFileList((DirectoryInfo)file, true));
						}
					}
					else if (GetFileType(file.FullName) == IMAGE_FILE)
					{
						fileList.Add(file.FullName);
					}
				}
			}
			catch (Exception)
			{
			}
			return fileList;
		}	//end getImageFileList



		/// <summary>
		/// 对已排好序的文件全路径列表进行过滤
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="fieldOption"></param>
		/// <param name="orderOption"></param>
		/// <returns></returns>
		public static ArrayList getImageFileList(string dir, FieldOption fieldOption, OrderOption orderOption)
		{
			// Returns bare file names, not full paths, in the order SortFileUtil gives, keeping
			// names that end in jpg, jpeg, gif or png. A missing directory or one with no files
			// gives null, while files with no images give an empty list; exceptions return
			// whatever was collected.
			ArrayList imageFileList = new ArrayList();
			try
			{
				if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				{
					return null;
				}
				DirectoryInfo di = new DirectoryInfo(dir);
				if (di == null)
				{
					return null;
				}
				FileInfo[] fiList = di.GetFiles();
				if (fiList == null || fiList.Length == 0)
				{
					return null;
				}

				//排序
				Array.Sort(fiList, new SortFileUtil(fieldOption, orderOption));
				string fullName;
				//记录
				foreach (FileInfo fi in fiList)
				{
					fullName = fi.FullName.ToLower();
					// The suffix is tested on the lowercased full name, without a dot, so the case
					// of the extension does not matter.
					if (fullName.EndsWith("jpg") || fullName.EndsWith("jpeg") || fullName.EndsWith("gif") || fullName.EndsWith("png"))
					{
						com.bramero.logging.Logger.fine("[FileUtil]GetImageFileList - File: " + fi.Name);
						imageFileList.Add(fi.Name);
					} //end if
				}//end foreach
			}
			catch (Exception)
			{
				
			}
			return imageFileList;
		}	//end getImageFileList





		#region GetImageFiles
		/// <summary>
		/// Filters by header and returns FileInfoUtil objects whose type is IMAGE_FILE; errors
		/// while listing the folder give null.
		/// </summary>
		public static ArrayList getImageFiles(string folderPath)
		{
			ArrayList fileList = new ArrayList();

			// The constructor sits outside the try, so a null or malformed folderPath throws to
			// the caller.
			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

			try
			{

				FileInfo[] fiArr = dirInfo.GetFiles();


				foreach (FileInfo file in fiArr)
				{
					FileInfoUtil fileInfo = new FileInfoUtil(file);

					if (fileInfo.fileType == IMAGE_FILE)
						fileList.Add(fileInfo);
				}
				return fileList;
			}
			catch
			{
				return null;
			}
		}
		#endregion



		#region 取得音频文件

		/// <summary>
		/// 取得音频文件列表
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="fieldOption"></param>
		/// <param name="orderOption"></param>
		/// <returns></returns>
		public static ArrayList getAudioFileList(string dir, FieldOption fieldOption, OrderOption orderOption)
		{
			// Follows the pattern of the sorted image list but keeps names ending in mp3; a
			// missing or empty directory gives null.
			ArrayList audioFileList = new ArrayList();
			try
			{
				if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				{
					return null;
				}
				DirectoryInfo di = new DirectoryInfo(dir);
				if (di == null)
				{
					return null;
				}
				FileInfo[] fiList = di.GetFiles();
				if (fiList == null || fiList.Length == 0)
				{
					return null;
				}

				//排序
				Array.Sort(fiList, new SortFileUtil(fieldOption, orderOption));
				string fullName;
				//记录
				foreach (FileInfo fi in fiList)
				{
					fullName = fi.FullName.ToLower();
					if (fullName.EndsWith("mp3"))
					{
						com.bramero.logging.Logger.fine("[FileUtil]GetAudioFileList - File: " + fi.Name);
						audioFileList.Add(fi.Name);
					} //end if
				}//end foreach
			}
			catch (Exception)
			{
			}
			return audioFileList;
		}	//end getAudioFileList
		#endregion


		#region 取得视频文件

		public static ArrayList getVideoFileList(string dir, bool recursive)
		{
			return getVideoFileList(new DirectoryInfo(dir), recursive);
		}

		/// <summary>
		/// 返回dir目录下的所有video文件路径
		/// 如果recursive为true,那么将会返回path和所有子目录中的video路径
		/// </summary>
		/// <param name="dirInfo"></param>
		/// <param name="recursive"></param>
		/// <returns></returns>
		private static ArrayList getVideoFileList(DirectoryInfo dirInfo, bool recursive)
		{
			// Filters by extension and returns full paths, so files are never opened; subfolders
			// recurse when requested, and errors are logged with a partial result.
			ArrayList fileList = new ArrayList();
			try
			{
				foreach (FileSystemInfo file in dirInfo.GetFileSystemInfos())
				{
					if (file.GetType() == typeof(DirectoryInfo))
					{
						if (recursive)
						{
							fileList.AddRange(FileUtil.getVideoFileList((DirectoryInfo)file, true));
						}
					}
					else
					{
						System.String fn = file.FullName.ToLower();
						if (fn.EndsWith("wmv") || fn.EndsWith("avi") || fn.EndsWith("mpg") || fn.EndsWith("mpeg") || fn.EndsWith("mov") || fn.EndsWith("mp4"))
						{
							com.bramero.logging.Logger.fine("[FileUtil]GetVideoFileList - File: " + file.Name);
							fileList.Add(file.FullName);
						}
					}
				}
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.throwing(e);
			}
			return fileList;
		}	//end getVideoFileList
		#endregion



		#region GetVideoFiles
		/// <summary>
		/// 对已排好序的文件全路径列表进行过滤
		/// </summary>
		/// <param name="folderPath"></param>
		/// <param name="fieldOption"></param>
		/// <param name="orderOption"></param>
		/// <returns></returns>
		public static ArrayList getVideoFiles(string folderPath, FieldOption fieldOption, OrderOption orderOption)
		{
			// Unlike getVideoFileList, this classifies by header through FileInfoUtil and returns
			// those objects after sorting; a folder with no files or any exception gives null.
			ArrayList fileList = new ArrayList();

			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

			try
			{
				if (dirInfo == null)
				{
					return null;
				}
				FileInfo[] fiList = dirInfo.GetFiles();
				if (fiList == null || fiList.Length == 0)
				{
					return null;
				}

				//排序
				Array.Sort(fiList, new SortFileUtil(fieldOption, orderOption));

				foreach (FileInfo file in fiList)
				{
					FileInfoUtil fileInfo = new FileInfoUtil(file);

					if (fileInfo.fileType == VIDEO_FILE)
						fileList.Add(fileInfo);
				}
				return fileList;
			}
			catch
			{
				return null;
			}
		}
		#endregion



		#region GetMediaFiles
		public static ArrayList getMediaFiles(string folderPath)
		{
			ArrayList fileList = new ArrayList();

			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

			try
			{
				FileInfo[] fiArr = dirInfo.GetFiles();
				foreach (FileInfo file in fiArr)
				{
					FileInfoUtil fileInfo = new FileInfoUtil(file);

					// Positive codes are IMAGE_FILE, FLASH_FILE and VIDEO_FILE, so unknown (0) and
					// invalid (-1) files are dropped.
					if (fileInfo.fileType > 0)
						fileList.Add(fileInfo);
				}
				return fileList;
			}
			catch
			{
				return null;
			}
		}
		#endregion


		//delete history log
		public static void removeLogFiles(string path, int daysSaved)
		{
			// keepDays holds today's date and the previous daysSaved-1 dates as yyyyMMdd, so
			// daysSaved = 3 keeps three stamps; zero or a negative value leaves it empty, and
			// every file scanned is deleted.
			DateTime today = DateTime.Now;
			ArrayList keepDays = new ArrayList();
			for (int i = 0; i < daysSaved; i++)
			{
				keepDays.Add(today.ToString("yyyyMMdd"));
				today = today.AddDays(-1);
			}

			try
			{
				DirectoryInfo dir = new DirectoryInfo(path);
				// Only files exactly two folder levels below path are examined; files in path
				// itself, in its direct subfolders or deeper are left alone.
				foreach (DirectoryInfo SubDir in dir.GetDirectories())
				{
					foreach (DirectoryInfo childDir in SubDir.GetDirectories())
					{
						foreach (FileInfo file in childDir.GetFiles())
						{
							bool deleted = true;
							foreach (string keepDay in keepDays)
							{
								// The date is searched in the full path, so a stamp in a folder
								// name keeps every file in that folder.
								if (file.FullName.IndexOf(keepDay) >= 0)
								{
									deleted = false;
									break;
								}
							}
							if (deleted)
							{
								try
								{
									// A failed delete is logged, and the scan continues with the
									// next file.
									file.Delete();
								}
								catch (Exception ex)
								{
									com.bramero.logging.Logger.throwing(ex);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				com.bramero.logging.Logger.throwing(ex);
			}
		}




		/// <summary>
		/// 根据文件列表批量删除
		/// </summary>
		/// <param name="path"></param>
		public static void removeFiles(string path)
		{
			// path names a list file with one path per line; each listed file that exists is
			// deleted, then the list file itself.
			if (!File.Exists(path)) return;

			try
			{
				StreamReader sr = new StreamReader(path);
				string readLine = "";
				while ((readLine = sr.ReadLine()) != null)
				{
					if (readLine != null && readLine != "" && File.Exists(readLine))
					{
						DeleteFile(readLine);
					}
				}
				sr.Close();
				DeleteFile(path);
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.throwing(e);
			}
		}




		public static string getFileTypeHeader(string filepath)
		{
			// The file is opened before the try, so a missing or locked file throws to the caller;
			// only read errors are caught.
			System.IO.FileStream fs = new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			System.IO.BinaryReader r = new System.IO.BinaryReader(fs);
			string _type = "";
			try
			{
				byte buffer;
				buffer = r.ReadByte();
				// Each byte becomes hex without zero padding, so a byte below 0x10 adds one digit
				// (0x05 gives "5") and the query can be shorter than four digits.
				_type = System.Convert.ToString(buffer, 16);//0x12
				buffer = r.ReadByte();
				_type += System.Convert.ToString(buffer, 16);

				// Yields the matched label or the uppercased hex; for example, bytes 47 49 give
				// "4749", a prefix of the GIF code.
				_type = fileHeaderList.GetType(_type);

			}
			catch
			{
				// A file shorter than two bytes ends the read early and is labelled "wrong".
				_type = "wrong";
			}
			finally
			{
				r.Close();
				fs.Close();
			}
			return _type;
		}



		public static bool checkFileType(string filepath, string type)
		{
			// Rebuilding the shared list here affects every later lookup from any caller.
			fileHeaderList = new FileHeaderList();
			string _type = getFileTypeHeader(filepath);
			// Case-sensitive substring test against the label, so both "PNG" and "png" match the
			// PNG label, which contains each.
			if (_type.IndexOf(type) >= 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// 判断文件大小是否正确
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool checkFileSize(string filePath)
		{
			// Files under 10 bytes are logged, deleted and reported as false, the same threshold
			// checkFile uses; a missing file or an exception also gives false.
			try
			{
				if (File.Exists(filePath))
				{
					FileInfo info = new FileInfo(filePath);
					//文件大小<10字节则不足大小 文件不可打开
					long size = info.Length;
					if (size < 10)
					{
						com.bramero.logging.Logger.download("[RESOURCE]ERROR SIZE " + info.Length);
						com.bramero.logging.Logger.severe("[RESOURCE]ERROR SIZE " + info.Length);
						//删除
						DeleteFile(filePath);
						com.bramero.logging.Logger.info("[RESOURCE]DELETE BAD FILE: " + filePath);

						return false;
					}
					return true;
				}
				else
				{
					return false;
				}

			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// 验证xml格式
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool checkXmlFileWithXmlExtension(string filePath)
		{
			// The suffix test is case-sensitive, and any other name passes without being read.
			if (filePath.EndsWith(".xml") || filePath.EndsWith(".xml.tmp"))
			{
				return checkXmlFile(filePath);
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// 验证xml格式
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool checkXmlFile(string filePath)
		{
			// A file passes if it has at least 10 bytes, parses with XmlDocument and is not
			// recognised by checkHtmlFile; a missing file, a parse failure or any other exception
			// returns false.
			try
			{
				if (File.Exists(filePath))
				{
					FileInfo info = new FileInfo(filePath);
					long size = info.Length;
					if (size < 10)
					{
						return false;
					}
					XmlDocument doc = new XmlDocument();
					doc.Load(filePath);
					if (doc == null)
					{
						return false;
					}
					doc = null;

					// A well-formed XHTML page would parse as XML, so this second check rejects it
					// when a line starts with <html.
					bool checkHtml = checkHtmlFile(filePath);
					if (checkHtml)
					{
						com.bramero.logging.Logger.severe("[FileUtil]checkXmlFile error: expect XML, but found HTML: " + filePath);
						return false;
					}

					return true;
				}
			}
			catch (XmlException xe)
			{
				com.bramero.logging.Logger.severe("[FileUtil]checkXmlFile XmlException: " + filePath + " " + xe.Message);
				return false;
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]checkXmlFile Exception: " + filePath + " " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// 验证文件是否为html格式
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns>如果是html文件,则返回true; 如果不是,则返回false</returns>
		public static bool checkHtmlFile(string filePath)
		{
			try{
				using (StreamReader sr = new StreamReader(filePath)) {
				string readLine = sr.ReadLine();
				// Scanning stops at the first empty line, so an <html tag that appears only after
				// a blank line is not seen.
				while (readLine != null && readLine != "")
				{
					// Leading whitespace and letter case are ignored.
					if (readLine.ToLower().TrimStart().StartsWith("<html"))
					{
						return true;
					}
					readLine = sr.ReadLine();
				}
				sr.Close();
				readLine = null;
				return false;
				}
			}
			catch(Exception e){
				com.bramero.logging.Logger.severe("[FileUtil]checkHtmlFile failed: " + filePath + " " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Moves file1 onto file2, removing file2 first, and gives each step up to three tries 100
		/// ms apart. If every move fails, nothing is logged and file1 stays in place.
		/// </summary>
		public static void replaceFile(string file1, string file2) {
			try{
				int timeout = 3;

				for(int i = 0; i < timeout; i++){
					try{
						// DeleteFile reports failure by returning false rather than throwing, so
						// this loop normally ends after one pass whatever the outcome.
						if (File.Exists(file2)) {
							DeleteFile(file2);
						}
						break;
					}catch{
						System.Threading.Thread.Sleep(100);
					}
				}

				for(int i = 0; i < timeout; i++){
					try{
						File.Move(file1, file2);			
						break;
					}catch{
						System.Threading.Thread.Sleep(100);
					}
				}
			}catch(Exception e){
				com.bramero.logging.Logger.severe("[FileUtil]ReplaceFile Exception: " + e.Message + " " + file1 + "->" + file2);
			}
		}



		public static bool DeleteFileByDirectory(string folderPath)
		{
			try
			{
				// A null, empty or missing folder returns true. Subfolders are emptied through the
				// DirectoryInfo overload; if one fails, the overload logs it, and this folder's
				// Delete then throws on the remaining content, giving false.
				if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
				{
					DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
					DirectoryInfo[] arr = dirInfo.GetDirectories();
					foreach (DirectoryInfo info in arr)
					{
						DeleteFileByDirectory(info);
					}
					FileInfo[] finfos = dirInfo.GetFiles();
					foreach (FileInfo info in finfos)
					{
						//只读
						info.Attributes = info.Attributes & (~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive));
						info.Delete();
					}
					dirInfo.Attributes = dirInfo.Attributes & (~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive));
					dirInfo.Delete();
				}
				return true;
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]DeleteFileByDirectory Exception: " + e.Message + ", " + folderPath);
				return false;
			}

		}

		/// <summary>
		/// Stops at the first subfolder that fails and returns false, leaving the rest of the tree
		/// in place.
		/// </summary>
		public static bool DeleteFileByDirectory(DirectoryInfo info)
		{
			try
			{
				DirectoryInfo[] arr = info.GetDirectories();
				foreach (DirectoryInfo dinfo in arr)
				{
					if (!DeleteFileByDirectory(dinfo))
					{
						return false;
					}
				}
				FileInfo[] finfos = info.GetFiles();
				foreach (FileInfo finfo in finfos)
				{
					//只读
					finfo.Attributes = finfo.Attributes & (~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive));
					finfo.Delete();
				}
				info.Attributes = info.Attributes & (~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive));
				info.Delete();
				return true;
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]DeleteFileByDirectory Exception: " + e.Message);
				return false;
			}
		}

		//需要指定绝对路径
		public static bool DeleteFile(string cfile)
		{
			// A missing file or an empty path counts as success; the result is false only when
			// clearing attributes or deleting throws.
			try
			{
				if (!string.IsNullOrEmpty(cfile) && File.Exists(cfile))
				{
					FileInfo info = new FileInfo(cfile);
					//只读
					info.Attributes = info.Attributes & (~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive));
					File.Delete(cfile);
				}
				return true;
			}
			catch (Exception e)
			{
				com.bramero.logging.Logger.severe("[FileUtil]DeleteFile Exception: " + e.Message + ", " + cfile);
				return false;
			}
		}
	}
}
