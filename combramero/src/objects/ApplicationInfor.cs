/*
 * Holds one application record as string fields, set through a twelve-argument constructor and
 * read or replaced through paired properties, and renders it as a single self-closing field
 * element. No value is parsed or checked, so width, height and the modify time stay in whatever
 * text form the caller supplied.
 */
using System;

namespace com.bramero.objects
{
    public class ApplicationInfor
    {
        private String _type;
        private String _id;
        private String _name;
        private String _description;
        private String _template;
        private String _template_type;

        /// <summary>
        /// Stored as given and written into the last_modify_time attribute without reformatting.
        /// </summary>
        private String _last_modify_time;

        private String _layout_id;
        private String _layout_type;

        private String _width;
        private String _height;
        private String _multiple_sign;

        /// <summary>
        /// Arguments are stored in the order given; layout_id comes before layout_type here, while
        /// the properties declare AppLayoutType first, so positional callers must follow this
        /// signature rather than the property order.
        /// </summary>
        public ApplicationInfor(String type, String id, String name,String description, String template, String template_type, String last_modify_time ,String layout_id, String layout_type, String width,String height, String multiple_sign)
        {
            _type = type;
            _id = id;
            _name = name;
            _description = description;
            _template = template;
            _template_type = template_type;
            _last_modify_time = last_modify_time;            
            _layout_id = layout_id;
            _layout_type = layout_type;
            _width = width;
            _height = height;
            _multiple_sign = multiple_sign;
        }
        public String AppType
        {
            set { _type = value; }
            get { return _type; }
        }

        public String AppID
        {
            set { _id = value; }
            get { return _id; }
        }
        
        public String AppName
        {
            set { _name= value; }
            get { return _name; }
        }

        public String AppDescription
        {
            set { _description = value; }
            get { return _description; }
        }

        public String AppTemplate
        {
            set { _template= value; }
            get { return _template; }
        }

        public String AppTemplateType
        {
            set { _template_type = value; }
            get { return _template_type; }
        }

        public String AppLastModifyTime
        {
            set { _last_modify_time = value; }
            get { return _last_modify_time; }
        }
        
        public String AppLayoutType
        {
            set { _layout_type = value; }
            get { return _layout_type; }
        }

        public String AppLayoutID
        {
            set { _layout_id = value; }
            get { return _layout_id; }
        }
        
        public String AppWidth
        {
            set { _width = value; }
            get { return _width; }
        }
        
        public String AppHeight
        {
            set { _height = value; }
            get { return _height; }
        }

        public String MultipleSign
        {
            set { _multiple_sign = value; }
            get { return _multiple_sign; }
        }

        /// <summary>
        /// Builds the element by plain concatenation, with attributes in a different order from the
        /// constructor, for example id before type, and with the description written as desc. A
        /// null field becomes an empty attribute value, because string concatenation treats null as
        /// empty; a record built with a null width yields width="".
        /// </summary>
        public String toXMLString()
        {
            return "<field id=\"" + _id + "\" type=\"" + _type + "\" name=\"" + _name + "\" desc=\"" + _description + "\" template_type=\"" + _template_type + "\" template=\"" + _template + "\" last_modify_time=\"" + _last_modify_time + "\" layout_type=\"" + _layout_type + "\" layout_id=\"" + _layout_id + "\" width=\"" + _width + "\" height=\"" + _height + "\" multiple_sign=\"" + _multiple_sign + "\"/>";

        }

       
        
    }
}
