/*
 * Reads a layout zone's attributes from an XML element into a LayoutZoneInfor, and returns null
 * for a null element or on any exception.
 */
using System;
using System.Xml;
using com.bramero.logging;
using com.bramero.objects;

namespace com.bramero.util
{
	public class ZoneUtil
	{
        public static LayoutZoneInfor GetZoneFromXMLNode(System.Xml.XmlElement zone_element)
        {
            try
            {
                if (zone_element == null)
                    return null;

                //Zone 
                LayoutZoneInfor zoneInfor = new LayoutZoneInfor("", "1024", "768", "0", "0", "0", "", "");
                // GetAttribute returns an empty string for a missing attribute, so the
                // constructor's placeholder values such as 1024 and 768 are overwritten even when
                // the element lacks them.
                zoneInfor.ZoneDisplay = zone_element.GetAttribute("display");
                zoneInfor.AppID = zone_element.GetAttribute("app_id");

                zoneInfor.ZoneName = zone_element.GetAttribute("name");
                if (zoneInfor.ZoneName != null)
                {
                    // Rewrites the misspelling maruqee to marquee anywhere in the name, so
                    // maruqee_1 becomes marquee_1.
                    if (zoneInfor.ZoneName.Contains("maruqee"))
                        zoneInfor.ZoneName = zoneInfor.ZoneName.Replace("maruqee", "marquee");

                }
                zoneInfor.ZoneType = zone_element.GetAttribute("type");
                zoneInfor.ZoneWidth = zone_element.GetAttribute("width");
                zoneInfor.ZoneHeight = zone_element.GetAttribute("height");
                zoneInfor.ZoneX = zone_element.GetAttribute("x");
                zoneInfor.ZoneY = zone_element.GetAttribute("y");
                zoneInfor.ZoneCornerRadius = zone_element.GetAttribute("corner_radius");

                return zoneInfor;
            }
            catch
            {
                return null;
            }
        }
	}

}
