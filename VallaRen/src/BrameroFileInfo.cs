/*
 * Holds the metadata for one media file as plain get/set properties, and turns a file size given
 * as text into a number.
 */
using System;

using com.bramero.util;
using com.bramero.slides;
using com.bramero.logging;

namespace com.bramero
{
    public class BrameroFileInfo
    {
        private string fileName;
        private string filePath;
        private long fileSize;
        private string hashValue;
        private string hashValue1024;

        public BrameroFileInfo()
        { 
        }

        #region Property Get/Set Methods
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public string HashValue
        {
            get { return hashValue; }
            set { hashValue = value; }
        }

        public string HashValue1024
        {
            get { return hashValue1024; }
            set { hashValue1024 = value; }
        }
        #endregion 

        #region other methods
        /// <summary>
        /// Parses the text as a whole number of bytes. On any failure it logs the input and stores
        /// -1, so callers can tell an unreadable size from a real one, including 0. Failures
        /// include null, empty or non-numeric text such as "12KB", and values beyond the range of
        /// long.
        /// </summary>
        public void setFileSize(string sFileSize)
        {
            try
            {
                fileSize = long.Parse(sFileSize);
            }
            catch (Exception e) 
            {
                Logger.info("[BrameroFileInfo]setFileSize " + sFileSize + " error: " + e.Message);
                fileSize = -1;            
            }
        }
        #endregion
    }
}
