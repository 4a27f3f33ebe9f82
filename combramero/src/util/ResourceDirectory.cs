using System;
using System.IO;
using System.Text;
using System.Collections;


namespace com.bramero.util
{
	/// <summary>
	/// Read the specified format file in the directory
	/// </summary>
	internal class ResourceDirectory
	{
		#region Private values
		//Select file size item is ON
		private const int FILE_SIZE_ON=1;
		//Select file size item is OFF
		private const int FILE_SIZE_OFF=0;
		//File type data ON
		private const int FILE_TYPE_ON=1;
		//File type data OFF
		private const int FILE_TYPE_OFF=0;
		//Get full time and date data
		private const int FILE_DATE_ON_LONG=2;
		//Get short time and date data
		private const int FILE_DATE_ON_SHORT=1;
		//Do not get time / date data
		private const int FILE_DATE_OFF=0;
		//targeg directory and file name
		private string directoryPath;
		//Total size of target file
		private long totalSize;
		//file count
		private int fileCount;
		//File information ArrayList
		private ArrayList fileDataList;
		//Select file size display / non-display
		private int fileSize;
		//Select file type display / non-display
		private int fileType;
		//Select the date / non-display
		private int fileDate;
		#endregion

		//Constructor
		public ResourceDirectory()
		{
			directoryPath="";
			totalSize=0;
			// Each instance keeps its own file list, count and display flags.
			fileCount=0;
			fileDataList=new ArrayList();
			fileSize=FILE_SIZE_ON;
			fileType=FILE_TYPE_OFF;
			fileDate=FILE_DATE_ON_SHORT;
		}
		//Constructor
		public ResourceDirectory(int filesize,int filetype,int filedate)
		{
			directoryPath="";
			totalSize=0;
			fileCount=0;
			fileDataList=new ArrayList();
			fileSize=filesize;
			fileType=filetype;
			fileDate=filedate;
		}


		//Get target file path
		public string DirectoryPath
		{
			get{return directoryPath;}
		}
		//Get total size of target file
		public long TotalSize
		{
			get{return totalSize;}
		}
		//Get total size of target file (display character)
		public string TotalSizeToString
		{
			get
			{
				string SizeString="";
				// Integer division truncates the size. For example, 1536 bytes shows as "1KB" and
				// 5,000,000 bytes as "4MB".
				if(totalSize<1024)
					SizeString=totalSize+"B";
				else if(totalSize<1048576)
					SizeString=totalSize/1024+"KB";
				else
					SizeString=totalSize/1048576+"MB";
				return SizeString;
			}
		}
		//Get count file
		public int FileCount
		{
			get{return fileCount;}
		}
		//Get fileDataList as array
		public FileData[] FileDatas
		{
			get
			{
				// Each access copies the list, so callers receive a snapshot and cannot change the
				// stored results.
				FileData[] FileDatas=new FileData[fileDataList.Count];
				fileDataList.CopyTo(FileDatas);
				return FileDatas;
			}
		}

		/// <summary>
		/// Subdirectory acquisition of passed directory
		/// </summary>
		/// <param name="strPath">Directory name to get subdirectory</param>
		static public ArrayList GetSubDirectories(string strPath)
		{
			ArrayList subList=new ArrayList();
			DirectoryInfo di=new DirectoryInfo(strPath);

			try
			{
				DirectoryInfo[] dis = di.GetDirectories();
				foreach(DirectoryInfo d in dis)
				{
					subList.Add(d.Name);
				}
				return subList;
			}
			catch
			{
				// A missing or unreadable directory yields null rather than an empty list.
				return null;
			}
		}
		/// <summary>
		/// Read target directory (with sub-directory)
		/// </summary>
		/// <param name="rootdir">target folder path</param>
		public bool ShowDir(string rootdir)
		{
			//Read directory
			try
			{
				//Set target directory
				directoryPath=rootdir;
				fileCount=0;
				fileDataList=new ArrayList();
				//Remove static PATH from absolute path and keep only target directory
				int PathLen=rootdir.Length+1;
				//get et total size
				totalSize=AllFolderSize(rootdir,PathLen);
				// Each scan replaces the list, counter and total size of earlier scans.
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Read specified directory and specified type of file
		/// </summary>
		/// <param name="filepath">Target folder path</param>
		/// <param name="filetype">Target file type</param>
		public bool ShowFilesByType(string filepath,string filetype)
		{
			//Read file
			try
			{
				//Set target directory
				directoryPath=filepath;
				fileCount=0;
				fileDataList=new ArrayList();
				//Remove static PATH from absolute path and keep only target directory
				int PathLen=filepath.Length+1;
				//get et total size
				totalSize=TypeFolderSize(filepath,filetype,PathLen);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Read specified directory (with sub-directory)
		/// </summary>
		/// <param name="subdir">target folder path</param>
		public bool ShowFilesByDir(string subdir)
		{
			//Read directory
			try
			{
				//Set target directory
				directoryPath=subdir;
				fileCount=0;
				fileDataList=new ArrayList();
				//Remove static PATH from absolute path and keep only target directory
				int PathLen=subdir.Length+1;
				//get et total size
				totalSize=AllFolderSize(subdir,PathLen);
				return true;
			}
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// Get the total size (with subdirectory)
		/// </summary>
		/// <param name="path">target directory name</param>
		/// <param name="PathLen">Remove static fixed PATH and leave only target directory name</param>
		private long AllFolderSize(string path,int PathLen)
		{
			long FolderSize=0;
			try
			{
				// Failures are swallowed at every level, so an unreadable subfolder contributes
				// zero and the scan continues.
				FolderSize=AllFolderFileSize(path,PathLen);
				DirectoryInfo di=new DirectoryInfo(path);
				DirectoryInfo[] dis=di.GetDirectories();
				foreach(DirectoryInfo d in dis)
				{
					FolderSize=FolderSize+AllFolderSize(d.FullName,PathLen);
				}
			}
			catch
			{
			}
			return FolderSize;
		}
		/// <summary>
		/// Obtain list of files in specified directory and total file size
		/// </summary>
		/// <param name="path">target directory path</param>
		/// <param name="PathLen">Remove static fixed PATH and leave only target directory name</param>
		private long AllFolderFileSize(string path,int PathLen)
		{
			long FolderSize=0;
			try
			{
				DirectoryInfo di=new DirectoryInfo(path);
				FileInfo[] dis=di.GetFiles();
				foreach(FileInfo d in dis)
				{
					fileCount=fileCount+1;
					//Add search results to ArrayList
					fileDataList.Add(new FileData(d,PathLen));
					FolderSize=FolderSize+d.Length;
				}
			}
			catch
			{
			}
			return FolderSize;
		}
		/// <summary>
		/// Obtain total file size of the specified directory and subdirectory
		/// </summary>
		/// <param name="path">target directory name</param>
		/// <param name="PathLen">Remove static fixed PATH and leave only target directory name</param>
		private long TypeFolderSize(string path,string filetype,int PathLen)
		{
			long FolderSize=0;
			try
			{
				FolderSize=TypeFolderFileSize(path,filetype,PathLen);
				DirectoryInfo di=new DirectoryInfo(path);
				DirectoryInfo[] dis=di.GetDirectories();
				foreach(DirectoryInfo d in dis)
				{
					FolderSize=FolderSize+TypeFolderSize(d.FullName,filetype,PathLen);
				}
			}
			catch
			{
			}
			return FolderSize;
		}
		/// <summary>
		/// Obtain total size of specified file type file
		/// </summary>
		/// <param name="path">target directory name</param>
		/// <param name="PathLen">Remove static fixed PATH and leave only target directory name</param>
		private long TypeFolderFileSize(string path,string filetype,int PathLen)
		{
			long FolderSize=0;
			try
			{
				DirectoryInfo di=new DirectoryInfo(path);
				FileInfo[] dis=di.GetFiles();
				foreach(FileInfo d in dis)
				{
					// The type is compared without its dot against the lower-cased extension, so
					// it must be passed in lower case. For example, "jpg" matches "A.JPG".
					if(d.Extension.ToLower().Equals("."+filetype))
					{
						fileCount=fileCount+1;
						//Add to array
						fileDataList.Add(new FileData(d,PathLen));
						FolderSize=FolderSize+d.Length;
					}
				}
			}
			catch
			{
			}
			return FolderSize;
		}

		/// <summary>
		/// Result of displaying in text file
		/// </summary>
		public bool WriteResultToText()
		{
			if(FileDatas.Length!=0)
			{
				try
				{
					//Save file name
					string filepath="Result.txt";
					//Delete previous file
					FileUtil.DeleteFile(filepath);
					//Create file
					StreamWriter file=File.AppendText(filepath);
					//Write file
					file.WriteLine(DirectoryPath+"   total size: "+TotalSizeToString+"   number of files: "+FileCount);
					file.WriteLine("..........................................................");
					file.WriteLine("File Name:"+'\t'+'\t'+'\t'+'\t'+'\t'+SetTitleString());		
					foreach(FileData fd in FileDatas)
					{
						file.WriteLine(SetFileString(fd));
					}
					// The writer is not closed if a write throws; the method then returns false.
					file.Close();
				}
				catch
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Convert search result to string and display value
		/// </summary>
		public string PrintResult()
		{
			if(FileDatas.Length!=0)
			{
				try
				{
					//basic string
					StringBuilder resultSb=new StringBuilder();
					//Set the basic information
					resultSb.AppendLine(DirectoryPath+"   total size: "+TotalSizeToString+"   number of files: "+FileCount);
					resultSb.AppendLine("..........................................................");
					resultSb.AppendLine("File Name:"+'\t'+'\t'+'\t'+'\t'+'\t'+SetTitleString());
					//Set information on file acquired
					foreach(FileData fd in FileDatas)
					{
						resultSb.AppendLine(SetFileString(fd));
					}
					return resultSb.ToString();
				}
				catch
				{
					return "";
				}
			}
			else
			{
				return "";
			}			
		}

		/// <summary>
		/// Set information by file
		/// </summary>
		/// <param name="filedata">Target File Data</param>
		private string SetFileString(FileData filedata)
		{
			string filestr="";
			//file name
			filestr=filedata.FileName;
			// The name is padded to 48 columns and the size and type to 16 each; longer values are
			// not cut and push the later columns along.
			if(filestr.Length < 48)
			{
				while(filestr.Length<48)
				{
					filestr=filestr + " ";
				}
			}
			//file size
			if(fileSize==FILE_SIZE_ON)
			{
				String sizestr=filedata.FileSizeToString;
				if(sizestr.Length <16)
				{
					while(sizestr.Length<16)
					{
						sizestr=sizestr + " ";
					}
				}
				filestr+=sizestr;
			}
			//file type
			if(fileType==FILE_TYPE_ON)
			{
				string typestr=filedata.FileType;
				if(typestr.Length <16)
				{
					while(typestr.Length<16)
					{
						typestr=typestr + " ";
					}
				}
				filestr+=typestr;
			}
			//file date
			if(fileDate==FILE_DATE_ON_SHORT)
			{
				filestr+=filedata.FileDateShort;
			}
			else if(fileDate==FILE_DATE_ON_LONG)
			{
				filestr+=filedata.FileDateLong;
			}
			return filestr;
		}
		/// <summary>
		/// Set header information
		/// </summary>
		private string SetTitleString()
		{
			string titlestr="";
			if(fileSize==FILE_SIZE_ON)
			{
				titlestr=titlestr + "Size:" + '\t' + '\t';
			}
			if(fileType==FILE_TYPE_ON)
			{
				titlestr=titlestr + "Type:" + '\t' + '\t';
			}
			if(fileDate!=FILE_DATE_OFF)
			{
				titlestr=titlestr+"Date:";
			}
			return titlestr;
		}
	}
}
