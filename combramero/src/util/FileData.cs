using System;
using System.IO;

namespace com.bramero.util
{
	/// <summary>
	/// One file that ResourceDirectory found, with the texts of its listing columns.
	/// </summary>
	internal class FileData
	{
		private FileInfo fileInfo;
		private int pathLen;

		//pathLen: characters of the fixed path removed from the front of the full name
		public FileData(FileInfo fileInfo, int pathLen)
		{
			this.fileInfo = fileInfo;
			this.pathLen = pathLen;
		}

		public string FileName
		{
			get { return fileInfo.FullName.Length > pathLen ? fileInfo.FullName.Substring(pathLen) : fileInfo.Name; }
		}

		//Size in the same units as ResourceDirectory.TotalSizeToString
		public string FileSizeToString
		{
			get
			{
				long size = fileInfo.Length;
				if (size < 1024)
					return size + "B";
				else if (size < 1048576)
					return size / 1024 + "KB";
				else
					return size / 1048576 + "MB";
			}
		}

		public string FileType
		{
			get { return fileInfo.Extension.TrimStart('.'); }
		}

		public string FileDateShort
		{
			get { return fileInfo.LastWriteTime.ToShortDateString(); }
		}

		public string FileDateLong
		{
			get { return fileInfo.LastWriteTime.ToString(); }
		}
	}
}
