using System.Collections;
using com.bramero.util;

namespace com.bramero.objects
{
    /// <summary>
    /// 布局的基本软硬件信息
    /// <LayoutInfor LayoutID="" LayoutName="" LayoutDesc="" LayoutType="" LayoutWidth="1024" LayoutHeight="768" isUsed="true">
    /// </summary>
    public class LayoutInfor
    {
        /// <summary>
        /// A layout's name, size, screen grid and zones, written out as a field element.
        /// </summary>
        private string layout_name = null;
        private string layout_type = null;
        private string layout_id = null;
        private string layout_size = null;
        private string layout_desc = null;
        private int layout_width;
        private int layout_height;
        private int screenCount = 1;
        private int rowCount = 1;
        private int columnCount = 1;
        private int screenHeight = 1;
        private int screenWidth = 1;

        ArrayList zoneList = null;

        public LayoutInfor(string layoutid, string layoutname, string layoutdesc, string layouttype,string size)
        {
            layout_id = layoutid;
            layout_name = layoutname;
            layout_type = layouttype;
            layout_desc = layoutdesc;
            // Width and height start at 1, not 0, until set.
            layout_width = layout_height = 1;
            layout_size = size;
            zoneList = new ArrayList();
        }

        /// <summary>
        /// Rejects null or unnamed zones and does not check for duplicates. The list is recreated
        /// if ZoneList was set to null.
        /// </summary>
        public bool AddZone(  LayoutZoneInfor layout_zone_infor)
        {
            if (layout_zone_infor != null && !string.IsNullOrEmpty(layout_zone_infor.ZoneName))
            {
                if (this.ZoneList == null)
                {
                    this.ZoneList = new ArrayList();
                }
                this.ZoneList.Add(layout_zone_infor);
                return true;
            }
            return false;
        }


        /// <summary>
        /// 布局编编编          <see cref="LayoutID"/>
        /// </summary>
        public string LayoutID { get { return layout_id; } set { layout_id = value; } }
        public string LayoutSize { get { return layout_size; } set { layout_size = value; } }

        public string LayoutName { get { return layout_name; } set { layout_name = value; } }
        public string LayoutDesc { get { return layout_desc; } set { layout_desc = value; } }
        public string LayoutType { get { return layout_type; } set { layout_type = value; } }

        public int LayoutWidth { get { return layout_width; } set { layout_width = value; } }
        public int LayoutHeight { get { return layout_height; } set { layout_height = value; } }
        public int ScreenCount { get { return screenCount; } set { this.screenCount = value; } }
        public int RowCount { get { return rowCount; } set { this.rowCount = value; } }
        public int ColumnCount { get { return columnCount; } set { this.columnCount = value; } }

        public int ScreenWidth { get { return this.screenWidth; } set { this.screenWidth = value; } }
        public int ScreenHeight { get { return this.screenHeight; } set { this.screenHeight = value; } }

        public ArrayList ZoneList
        {
            get { return this.zoneList; }
            set { this.zoneList = value; }
        }

        /// <summary>
        /// 输出字符串信息
        /// </summary>
        /// <returns></returns>
        public string toString()
        {
            // Example: "Main(lobby) 1024x768 landscape". This is a separate method, not an
            // override of ToString.
            return LayoutName + "(" + LayoutDesc + ") " + LayoutWidth + "x" + LayoutHeight + " " + LayoutType;
        }


        /// <summary>
        /// Writes a single self-closing element without zones; toXMLString adds them.
        /// </summary>
        public string toSimpleXMLString()
        {
            return "<field id=\"" + LayoutID + "\"" +
                        " name=\"" + LayoutName + "\"" +
                        " desc=\"" + LayoutDesc + "\"" +
                        " width=\"" + LayoutWidth + "\"" +
                        " height=\"" + LayoutHeight + "\"" +
                        " screen_column_count=\"" + this.columnCount + "\"" +
                        " screen_row_count=\"" + this.rowCount + "\"" +
                        " screen_count=\"" + this.screenCount + "\"" +
                        " screen_width=\"" + this.screenWidth + "\"" +
                        " screen_height=\"" + this.screenHeight + "\"" +
                        "/>";
        }
        /// <summary>
        /// 输出XML格式字符串
        /// </summary>        发XML格式的字符串。
        /// <returns></returns>
        public string toXMLString()
        {
            // Same attributes as toSimpleXMLString, with width and height first, and the zones
            // nested inside.
            string bufStr = "<field width=\"" + LayoutWidth + "\"" +
                            " height=\"" + LayoutHeight + "\" "
                            + "id=\"" + LayoutID + "\"" +
                            " name=\"" + LayoutName + "\"" +
                            " desc=\"" + LayoutDesc + "\"" +
                            " screen_column_count=\"" + this.columnCount + "\"" +
                            " screen_row_count=\"" + this.rowCount + "\"" +
                            " screen_count=\"" + this.screenCount + "\"" +
                            " screen_width=\"" + this.screenWidth + "\"" +
                            " screen_height=\"" + this.screenHeight + "\"" +
                            ">";
            
            ///准备layout的那些信息
            #region
            if (this.ZoneList != null && this.ZoneList.Count > 0)
            {
                foreach (LayoutZoneInfor zoneInfor in this.ZoneList)
                {
                    // Null entries in ZoneList are skipped.
                    if (zoneInfor != null)
                    {
                        bufStr = bufStr + zoneInfor.toXMLString();
                    }
                }
            }
            #endregion

            bufStr = bufStr + "</field>";

            return bufStr;
        }
    }
}
