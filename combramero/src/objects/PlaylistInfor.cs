using System;
using System.Collections;

namespace com.bramero.objects
{
    /// <summary>
    /// A playlist's id, name, description and type, plus its content list, kept in sequence order
    /// when added with sort.
    /// </summary>
    public class PlaylistInfor
    {
        private String _id;
        private String _name;
        private String _type;
        private String _desc;

        private ArrayList _content_list;

        public PlaylistInfor(String id,String name,String desc,String type)
        {

            this._id = id;
            this._name = name;
            this._desc = desc;
            this._type = type;
            this._content_list = new ArrayList();
        }

        /// <summary>
        /// 播放表的媒体列表
        /// </summary>
        public ArrayList ContentList
        {
            get { return this._content_list; }
            set { this._content_list = value; }
        }

        /// <summary>
        /// 播放表ID
        /// </summary>
        public String PlaylistID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// 播放表名称
        /// </summary>
        public String PlaylistName
        {
            get { return this._name; }
            set { this._name = value; }
        }

         /// <summary>
        /// 播放表描述
        /// </summary>
        public String PlaylistDesc
        {
            get { return this._desc; }
            set { this._desc = value; }
        }

         /// <summary>
        /// 播放表的类型:DYNA_PLAYLIST, DYNA_PLAYLIST_MATRIX
        /// </summary>
        public String PlaylistType
        {
            get { return this._type; }
            set { this._type = value; }
        }

        /// <summary>
        /// 压入一个媒体内容到播放表
        /// </summary>
        /// <param name="content_info"></param>
        /// <param name="sort"></param>
        public void AddContent(ContentInfor content_info, Boolean sort)
        {
            if (content_info == null)
            {
                return;
            }

            if (this._content_list == null)
            {
                this._content_list = new ArrayList();
            }
            //插入排序
            if (sort)
            {
                // SeqNO "s" always goes to the end. A numeric one is inserted before the first
                // entry that is "s" or numbered higher. Equal numbers land after existing ones:
                // [1,3,s] plus 2 gives [1,2,3,s].
                if (content_info.SeqNO == "s")
                {
                    this._content_list.Add(content_info);
                }
                else
                {
                    int index = 0;
                    foreach (ContentInfor info in this._content_list)
                    {
                        // Any SeqNO other than "s" must parse as an int, or int.Parse throws out
                        // of AddContent.
                        if (info.SeqNO == "s" || int.Parse(info.SeqNO) > int.Parse(content_info.SeqNO))
                        {
                            break;
                        }
                        index = index + 1;
                    }
                    this._content_list.Insert(index, content_info);
                }
            }
            else
            {
                this._content_list.Add(content_info);
            }
        }

        /// <summary>
        /// 以XML形式输出成字符串
        /// </summary>返回XML格式的字符串
        /// <returns></returns>
        public String toXMLString()
        {
            // Name and description are escaped; id and type are inserted as they stand.
            return "<field playlist_id=\"" + this.PlaylistID +
                "\" playlist_name=\"" + System.Security.SecurityElement.Escape(this.PlaylistName) +
                "\" playlist_desc=\"" + System.Security.SecurityElement.Escape(this.PlaylistDesc) +
                "\" playlist_type=\"" + this.PlaylistType + "\"/>";
        }
    }
}
