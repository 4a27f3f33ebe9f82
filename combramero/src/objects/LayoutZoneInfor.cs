/*
 * Describes one zone of a layout, with its size, position, corner radius, type and display label
 * all held as strings, and renders it as a zone element. When no display label is passed in, the
 * constructor fills it from a fixed table of real zone names. The owning application id is never
 * passed in and has to be set through AppID afterwards.
 */
using System;

namespace com.bramero.objects
{
    public class LayoutZoneInfor
    {
        private String _app_id;
        private String _name;
        private String _type;
        private String _display;

        /// <summary>
        /// Each entry is split on '|' and only parts 0 and 1 are used, so an entry without a bar
        /// fails the length check and is skipped.
        /// </summary>
        private String[] zoneNameList = {
/*
Format is :
Real zone name | Display name 
*/
                                         "background|Background",
                                         "show1|Landscape1","show2|Landscape2","show3|Logo","show4|Time","show5|Event",
                                         "show6|Portrait1","show7|Portrait2",
                                         "show8|Landscape3","show9|Landscape4","show10|Landscape5",
                                         "show11|Alert Online","show12|Alert Remote","show13|Hidden",
                                         "maruqee_message|Footer","maruqee_message2|Footer2",
                                          };

        private String _width;
        private String _height;
        private String _x;
        private String _y;
        private String _corner_radius;

        public LayoutZoneInfor(String name, String width, String height, String x, String y, String corner_radius, String type, String display)
        {
            _name = name;
            _width = width;
            _height = height;
            _x = x;
            _y = y;
            _corner_radius = corner_radius;
            _type = type;
            _display = display;

            //if it is in desktop config, there's no display information
            if (String.IsNullOrEmpty(_display))
            {
                // Scans the whole table without stopping at a match, so if two entries shared a
                // real name the later label would win. For example, name "show3" with an empty
                // display ends with "Logo", while an unknown name leaves the display as it was
                // passed.
                foreach (String zoneNameDisplay in zoneNameList)
                {
                    if (!String.IsNullOrEmpty(zoneNameDisplay))
                    {
                        String[] splitZoneNameDisplay = zoneNameDisplay.Split('|');
                        if (splitZoneNameDisplay.Length > 1 && splitZoneNameDisplay[0] == _name)
                        {
                            _display = splitZoneNameDisplay[1];
                        }
                    }
                }
            }
        }

        public String AppID
        {
            set { _app_id = value; }
            get { return _app_id; }
        }


        /// <summary>
        /// Changing the name later does not redo the table lookup, so ZoneDisplay keeps the label
        /// chosen at construction.
        /// </summary>
        public String ZoneName
        {
            set { _name = value; }
            get { return _name; }
        }


        public String ZoneWidth
        {
            set { _width = value; }
            get { return _width; }
        }


        public String ZoneHeight
        {
            set { _height = value; }
            get { return _height; }
        }

        public String ZoneType
        {
            set { _type = value; }
            get { return _type; }
        }

        public String ZoneDisplay
        {
            set { _display = value; }
            get { return _display; }
        }

        public String ZoneX
        {
            set { _x = value; }
            get { return _x; }
        }


        public String ZoneY
        {
            set { _y = value; }
            get { return _y; }
        }


        public String ZoneCornerRadius
        {
            set { _corner_radius = value; }
            get { return _corner_radius; }
        }

        /// <summary>
        /// x and y are written as xpos and ypos. app_id stays empty until AppID has been set,
        /// because null concatenates as an empty string.
        /// </summary>
        public String toXMLString()
        {
            return "<zone width=\"" + _width + "\" height=\"" + _height + "\" xpos=\"" + _x + "\" ypos=\"" + _y + "\" corner_radius=\"" + _corner_radius + "\" app_id=\"" + _app_id + "\" name=\"" + _name + "\" type=\"" + _type + "\" display=\"" + _display + "\"  />";

        }


    }
}
