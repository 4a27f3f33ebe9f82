/*
 * Maps a file's opening bytes, given as a hex string, to a readable type label. FileHeaderList
 * fills an ArrayList of FileHeaderUtil pairs (label and hex prefix) in its constructor, and
 * callers may append more with AddFileHeader. GetType scans the list in insertion order and
 * returns the label of the first pair whose stored hex begins with the supplied code. When nothing
 * matches, the uppercased code itself is returned, so callers get either a label or raw hex.
 */
using System.Collections;
namespace com.bramero.util
{
    /// <summary>
    /// FileHeaderUtil 的摘要说明。
    /// </summary>
    public class FileHeaderUtil
    {
        #region 文件类型、文件头字段

        /// <summary>
        /// Readable label; FileUtil classifies files by searching this text for lowercase extension
        /// words such as "jpg" or "avi", so keep those words in the parentheses when adding
        /// entries.
        /// </summary>
        private string fileType;		//文件类型 filetype
        /// <summary>
        /// Hex digits of the file's opening bytes, matched by prefix, so a lookup may pass fewer
        /// digits than are stored here.
        /// </summary>
        private string headerCode;		//文件头信息 code

        #endregion

        //构造函数
        public FileHeaderUtil(string fileType, string headerCode)
        {

            this.fileType = fileType;
            this.headerCode = headerCode;
        }


        //文件类型
        public string FileType
        {
            get { return fileType; }
        }

        public string HeaderCode
        {
            get { return headerCode; }
        }
    }

    /// <summary>
    /// FileHeaderList 的摘要说明。
    /// </summary>
    public class FileHeaderList
    {
        /// <summary>
        /// Searched in insertion order, so earlier entries win when several share a prefix.
        /// </summary>
        ArrayList headerList;


        /// <summary>
        /// 构造FileHeaderUtil
        /// </summary>
        public FileHeaderList()
        {
            headerList = new ArrayList();



            // GetType returns the first entry whose code starts with the query, so a query of
            // "3026" resolves to the wmv entry before the asf entry, and the two SWF, AVI and MPEG
            // variants each map to one label.
            headerList.Add(new FileHeaderUtil("FLV (flv) (CanPlay)", "464C"));
            headerList.Add(new FileHeaderUtil("SWF (swf) (CanPlay)", "435753"));
            headerList.Add(new FileHeaderUtil("SWF (swf) (CanPlay)", "465753"));
            headerList.Add(new FileHeaderUtil("JPEG (jpg) (CanPlay)", "FFD8FF"));
            headerList.Add(new FileHeaderUtil("PNG (png) (CanPlay)", "89504E47"));
            headerList.Add(new FileHeaderUtil("GIF (gif) (CanPlay)", "47494638"));
            headerList.Add(new FileHeaderUtil("TIFF (tif) (CanPlay)", "49492A00"));
            headerList.Add(new FileHeaderUtil("Bitmap (bmp) (CanPlay)", "424D"));
            headerList.Add(new FileHeaderUtil("CAD (dwg)", "41433130"));
            headerList.Add(new FileHeaderUtil("Photoshop (psd)", "38425053"));
            headerList.Add(new FileHeaderUtil("Rich Text Format (rtf)", "B5C727466"));
            headerList.Add(new FileHeaderUtil("XML (xml)", "3C3F786D6C"));
            headerList.Add(new FileHeaderUtil("HTML (html)", "68746D6C3E"));
            headerList.Add(new FileHeaderUtil("Outlook Express (dbx)", "CFAD12FEC5FD746F"));
            headerList.Add(new FileHeaderUtil("Outlook (pst)", "2142444E"));
            headerList.Add(new FileHeaderUtil("Word/Excel (xls.or.doc)", "D0CF11E0"));
            headerList.Add(new FileHeaderUtil("Access (mdb)", "5374616E64617264204A"));
            headerList.Add(new FileHeaderUtil("Acrobat (pdf) )", "255044462D312E "));
            headerList.Add(new FileHeaderUtil("ZIP Archive (zip)", "504B0304"));
            headerList.Add(new FileHeaderUtil("RAR Archive (rar)", "52617221"));
            headerList.Add(new FileHeaderUtil("Wave (wav) (CanPlay)", "57415645"));
            headerList.Add(new FileHeaderUtil("AVI (avi) (CanPlay)", "41564920"));
            headerList.Add(new FileHeaderUtil("AVI (avi) (CanPlay)", "5249"));
            headerList.Add(new FileHeaderUtil("Real Media (rm) (CanPlay)", "2E524D46"));
            headerList.Add(new FileHeaderUtil("MPEG (mpg) (CanPlay)", "000001BA"));
            headerList.Add(new FileHeaderUtil("MPEG (mpg) (CanPlay)", "000001B3"));
            headerList.Add(new FileHeaderUtil("Quicktime (mov) (CanPlay)", "6D6F6F76"));
            headerList.Add(new FileHeaderUtil("Windows Media Video(wmv) (CanPlay)", "3026b2"));//3026b2758e66cf11

            headerList.Add(new FileHeaderUtil("Windows Media (asf)", "3026B2758E66CF11"));
        }

        /// <summary>
        /// 添加fileheader
        /// </summary>
        /// <param name="fh"></param>
        public void AddFileHeader(FileHeaderUtil fh)
        {
            if (headerList == null)
            {
                headerList = new ArrayList();
            }
            headerList.Add(fh);
        }


        /// <summary>
        /// 获取文件类型
        /// @param headerCode
        /// @return
        /// </summary>
        public string GetType(string headerCode)
        {
            if (headerList != null && headerCode != null && headerCode != "")
            {
                // Stored codes are uppercase hex, so the query is uppercased before the
                // case-sensitive prefix test.
                headerCode = headerCode.ToUpper();
                foreach (FileHeaderUtil fh in headerList)
                {
                    // The query must be a prefix of the stored code: FileUtil passes the digits of
                    // two bytes, so FF D8 becomes "FFD8", which begins "FFD8FF" and yields the
                    // JPEG label.
                    if (fh.HeaderCode.StartsWith(headerCode)) return fh.FileType;
                }
                //没有匹配
                return headerCode;
            }
            // Null or empty input comes back unchanged without a search; the unmatched case above
            // returns the uppercased code instead.
            return headerCode;
        }
    }
}
