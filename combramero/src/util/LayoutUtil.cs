/*
 * Manages custom screen layouts kept as XML files under the application's custom layout directory.
 * An index file groups layout entries (id and name) under resolution elements keyed by screen
 * width, height and screen count. Each layout's full definition (size, screen grid and zones)
 * lives in its own layout_<id>.xml file. Create, edit, import and delete update the index entry
 * first, which may rename the layout to keep names unique within a resolution, and then write or
 * remove the per-layout file. Read, publish and export resolve a path from a layout or an
 * application, then parse or copy that file; the class holds no fields, so the files on disk are
 * the only shared state.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

using com.bramero.logging;
using com.bramero.objects;

namespace com.bramero.util
{
    /// <summary>
    /// Holds only static methods and no fields, so every call works directly against the files on
    /// disk.
    /// </summary>
    public class LayoutUtil
    {
        /// <summary>
        /// Routes a control request by exact, case-sensitive string match to the create, edit or
        /// delete path and returns whatever that path returns; a null result means failure.
        /// </summary>
        public static LayoutInfor ControlLayout(string control_type, LayoutInfor layout_infor)
        {
            try
            {
                switch (control_type)
                {
                    case "new_layout":
                        return CreateLayout(layout_infor);
                    case "edit_layout":
                        return EditLayout(layout_infor);
                    case "delete_layout":
                        return DeleteLayout(layout_infor);
                }
            }
            catch (Exception)
            {
                // Any exception thrown by the chosen path is swallowed here and reported to the
                // caller as null, the same result as a failed operation.
                return null;
            }
            // Reached when control_type matches none of the three cases, including null.
            return null;
        }

        /// <summary>
        /// Finds the smallest positive number not yet used as a layout id in the index and returns
        /// it as an eight-digit string; returns null on error.
        /// </summary>
        public static string CreateLayoutID()
        {
            try
            {
                // The index may be created empty by this call; a null list is treated as having no
                // ids, so the first candidate is accepted.
                ArrayList layout_list = GetCustomLayoutList();
                bool bUnique = true;

                // Candidates run from 1 through 999999, and each one is compared against every
                // listed id, so the cost grows with the number of stored layouts. If every
                // candidate is taken, the method returns null.
                for (int i = 1; i < 1000000; i++)
                {
                    bUnique = true;
                    // Zero-padded to eight digits, so 7 becomes "00000007". Stored ids are
                    // compared as exact strings, so an id written without padding never blocks a
                    // candidate.
                    string id = i.ToString("D8");
                    if (layout_list != null)
                    {
                        foreach (string temp_id in layout_list)
                        {
                            if (temp_id == id)
                            {
                                bUnique = false;
                            }
                        }
                    }
                    if (bUnique)
                    {
                        return id;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and null is returned; callers then pass a null LayoutID
                // into the index and file steps.
                Logger.severe("[ApplicationUtil]CreateLayoutID - error: " + ex.Message);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Creates a new custom layout: it assigns a fresh id, registers the layout in the index,
        /// then writes its definition file. It returns the registered layout, or null if the name
        /// is empty or any step fails.
        /// </summary>
        public static LayoutInfor CreateLayout(LayoutInfor layout_infor)
        {
            if (layout_infor == null || string.IsNullOrEmpty(layout_infor.LayoutName))
            {
                return null;
            }

            string id = CreateLayoutID();
            // This is the same object the caller passed in, not a copy, so the caller's instance
            // receives the new id and any renamed LayoutName.
            LayoutInfor new_layout_infor = layout_infor;
            new_layout_infor.LayoutID = id;

            // The index is updated before the file is written so the file carries the possibly
            // suffixed name. If the index step fails it returns null, and CreateLayoutFile then
            // rejects the null and returns false.
            bool result = CreateLayoutFile(AddLayoutIntoConfigFile(new_layout_infor));

            if (result)
            {
                Logger.info("[LayoutUtil]Create Layout successfully.");
                return new_layout_infor;
            }
            return null;
        }

        /// <summary>
        /// Writes a fresh index containing only an empty layouts root. XmlDocument.Save overwrites
        /// an existing file, so calling this when the index already exists discards every
        /// registered entry.
        /// </summary>
        public static bool CreateLayoutConfigFile()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // Adds an XML declaration node ahead of the root element.
                xml.AppendChild(xml.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
                XmlElement layouts = xml.CreateElement("layouts");
                xml.AppendChild(layouts);

                string dir_path = AppUtil.GetAppPath()
                                + PathUtil.CustomApplicationDirPath
                                + PathUtil.ApplicationLayoutDirPath;
                // The layout directory is created first because XmlDocument.Save fails when the
                // target directory does not exist.
                if (!Directory.Exists(dir_path))
                {
                    Directory.CreateDirectory(dir_path);
                }
                string config_file_path = AppUtil.GetAppPath()
                                        + PathUtil.CustomApplicationDirPath
                                        + PathUtil.ApplicationLayoutDirPath
                                        + PathUtil.LayoutConfigFile;
                xml.Save(config_file_path);
                Logger.info("[LayoutUtil]Create Layout Config File successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]Create Layout Config File error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Registers a layout in the index under the resolution that matches its screen width,
        /// height and count, adding that resolution if absent. It makes the name unique within that
        /// resolution, saves the index, and returns the same object with its final name, or null on
        /// failure.
        /// </summary>
        public static LayoutInfor AddLayoutIntoConfigFile(LayoutInfor layoutInfor)
        {
            try
            {
                if (layoutInfor == null || string.IsNullOrEmpty(layoutInfor.LayoutName))
                {
                    Logger.severe("[LayoutUtil]AddLayoutIntoConfigFile - Create layout error: Layout Infor is null.");
                    return null;
                }

                string config_file_path = AppUtil.GetAppPath()
                                        + PathUtil.CustomApplicationDirPath
                                        + PathUtil.ApplicationLayoutDirPath
                                        + PathUtil.LayoutConfigFile;
                // A missing index is created empty, then checked again; if creation failed, the
                // second check reports the error and returns null.
                if (!File.Exists(config_file_path))
                {
                    CreateLayoutConfigFile();
                }
                if (!File.Exists(config_file_path))
                {
                    Logger.severe("[LayoutUtil]AddLayoutIntoConfigFile - Create layout error: Layout config file does not exist.");
                    return null;
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(config_file_path);

                if (xml == null)
                {
                    Logger.severe("[LayoutUtil]AddLayoutIntoConfigFile - Create layout error: Can not load Layout config file.");
                    return null;
                }

                // The index root is expected to be a layouts element; if none is found, one is
                // created in memory and appended.
                XmlNode node = xml.SelectSingleNode("layouts");
                if (node == null)
                {
                    node = xml.CreateElement("layouts");
                    xml.AppendChild(node);
                }

                XmlElement layouts_element = (XmlElement)node;

                bool isFind = true;
                XmlElement resolution_element = null;
                // Searches the resolution groups for one whose attributes match the layout's
                // screen values. A non-element child, such as a comment, makes the cast throw, and
                // the empty catch skips that child.
                foreach (XmlNode resolution_node in layouts_element.ChildNodes)
                {
                    try
                    {
                        resolution_element = (XmlElement)resolution_node;
                        if (resolution_element == null)
                        {
                            continue;
                        }
                        string temp_width = resolution_element.GetAttribute("width");
                        string temp_height = resolution_element.GetAttribute("height");
                        string temp_screen_count = "1";
                        // XmlElement.GetAttribute returns an empty string, not null, for a missing
                        // attribute. A resolution without screen_count therefore reads as "" and
                        // matches no numeric count.
                        if (resolution_element.GetAttribute("screen_count") != null)
                        {
                            temp_screen_count = resolution_element.GetAttribute("screen_count");
                        }

                        // Matching is by exact string comparison of the stored attributes against
                        // the integer values formatted with ToString. For example, width "1920"
                        // matches ScreenWidth 1920, but "01920" does not.
                        if (temp_width != layoutInfor.ScreenWidth.ToString()
                            || temp_height != layoutInfor.ScreenHeight.ToString()
                            || temp_screen_count != layoutInfor.ScreenCount.ToString())
                        {
                            continue;
                        }
                        // isFind starts true and is cleared only when a matching resolution is
                        // found; the break leaves resolution_element pointing at that match.
                        isFind = false;
                        break;
                    }
                    catch { }
                }


                // When no group matched, resolution_element still refers to the last child
                // visited, so the isFind test decides that a new resolution element is appended.
                if (isFind || resolution_element == null)
                {
                    resolution_element = xml.CreateElement("resolution");
                    resolution_element.SetAttribute("width", layoutInfor.ScreenWidth.ToString());
                    resolution_element.SetAttribute("height", layoutInfor.ScreenHeight.ToString());
                    resolution_element.SetAttribute("screen_count", layoutInfor.ScreenCount.ToString());
                    layouts_element.AppendChild(resolution_element);
                }

                // Tries the bare name first, then Name(1), Name(2), and so on, until no layout in
                // this resolution has that name. For example, with "Lobby" and "Lobby(1)" present,
                // it settles on "Lobby(2)". Names in other resolutions are not checked.
                bool bFind = false;
                string temp_layout_name = layoutInfor.LayoutName;
                for (int i = 0; !bFind; i++)
                {
                    bFind = true;
                    if (i != 0)
                    {
                        temp_layout_name = layoutInfor.LayoutName + "(" + i + ")";
                    }
                    foreach (XmlNode layout_node in resolution_element.ChildNodes)
                    {
                        XmlElement layout_element = (XmlElement)layout_node;
                        if (layout_element == null)
                        {
                            continue;
                        }

                        string temp_id = layout_element.GetAttribute("name");
                        if (temp_id == temp_layout_name)
                        {
                            bFind = false;
                            break;
                        }
                    }
                }

                // The caller's object takes the final name, so the layout file written afterwards
                // carries the same name as the index entry.
                layoutInfor.LayoutName = temp_layout_name;

                // The loop above exits only once bFind is true, so this branch adds the entry and
                // saves the index.
                if (bFind)
                {
                    XmlElement layout_element = xml.CreateElement("layout");
                    layout_element.SetAttribute("id", layoutInfor.LayoutID);
                    layout_element.SetAttribute("name", layoutInfor.LayoutName);
                    resolution_element.AppendChild(layout_element);
                    xml.Save(config_file_path);
                    return layoutInfor;
                }

                return null;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]AddLayoutIntoConfigFile - Create layout error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the definition file layout_&lt;id&gt;.xml, with a site_layout root holding size
        /// and screen attributes and one zone child per non-null zone. It returns false when the id
        /// is empty, when either layout dimension is not positive, or when writing fails.
        /// </summary>
        public static bool CreateLayoutFile(LayoutInfor layout_infor)
        {
            try
            {
                // Checks the id and the layout dimensions only. Screen values and counts are
                // written as they stand, even if they are zero.
                if (layout_infor == null
                    || string.IsNullOrEmpty(layout_infor.LayoutID)
                    || layout_infor.LayoutWidth <= 0
                    || layout_infor.LayoutHeight <= 0)
                {
                    Logger.severe("[LayoutUtil]CreateLayoutFile - Create layout error: Layout Infor is null.");
                    return false;
                }

                string dir_path = AppUtil.GetAppPath()
                                + PathUtil.CustomApplicationDirPath
                                + PathUtil.ApplicationLayoutDirPath;
                if (!Directory.Exists(dir_path))
                {
                    Directory.CreateDirectory(dir_path);
                }
                string layout_file = dir_path
                                    + "layout_" + layout_infor.LayoutID + ".xml";
                // Any existing file for this id is deleted before the new one is saved, so editing
                // a layout fully replaces its old definition.
                FileUtil.DeleteFile(layout_file);


                XmlDocument xml = new XmlDocument();
                xml.AppendChild(xml.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
                // These attribute names are the ones GetLayoutFromXMLNode reads back, so renaming
                // any of them here breaks loading of newly written layouts.
                XmlElement layout = xml.CreateElement("site_layout");
                layout.SetAttribute("id", layout_infor.LayoutID);
                layout.SetAttribute("name", layout_infor.LayoutName);
                layout.SetAttribute("desc", layout_infor.LayoutDesc);
                layout.SetAttribute("type", layout_infor.LayoutType);
                layout.SetAttribute("width", layout_infor.LayoutWidth.ToString());
                layout.SetAttribute("height", layout_infor.LayoutHeight.ToString());
                layout.SetAttribute("screen_count", layout_infor.ScreenCount.ToString());
                layout.SetAttribute("screen_row_count", layout_infor.RowCount.ToString());
                layout.SetAttribute("screen_column_count", layout_infor.ColumnCount.ToString());
                layout.SetAttribute("screen_width", layout_infor.ScreenWidth.ToString());
                layout.SetAttribute("screen_height", layout_infor.ScreenHeight.ToString());
                xml.AppendChild(layout);

                // Null entries in ZoneList are skipped. If the list itself is null, the foreach
                // throws, and the catch below returns false.
                foreach (LayoutZoneInfor zone_infor in layout_infor.ZoneList)
                {
                    if (zone_infor != null)
                    {
                        XmlElement zone = xml.CreateElement("zone");
                        string name = zone_infor.ZoneName;
                        if (!string.IsNullOrEmpty(name))
                        {
                            // A zone name containing the substring maruqee is rewritten to
                            // marquee. GetLayoutFromXMLNode applies the same replacement on read.
                            if (name.Contains("maruqee"))
                            {
                                name = name.Replace("maruqee", "marquee");
                            }
                        }
                        zone.SetAttribute("name", name);
                        zone.SetAttribute("type", zone_infor.ZoneType);
                        zone.SetAttribute("display", zone_infor.ZoneDisplay);
                        zone.SetAttribute("width", zone_infor.ZoneWidth);
                        zone.SetAttribute("height", zone_infor.ZoneHeight);
                        zone.SetAttribute("xpos", zone_infor.ZoneX);
                        zone.SetAttribute("ypos", zone_infor.ZoneY);
                        zone.SetAttribute("corner_radius", zone_infor.ZoneCornerRadius);
                        layout.AppendChild(zone);
                    }
                }

                // Zone geometry is written as the strings held in LayoutZoneInfor, without parsing
                // or validation.
                xml.Save(layout_file);

                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]AddLayoutInfoConfigFile - Create layout error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Applies edits to an existing layout. It loads the stored definition by id to learn the
        /// old screen values, moves or keeps the index entry, then rewrites the definition file. It
        /// returns null if the stored file cannot be read or a step fails.
        /// </summary>
        public static LayoutInfor EditLayout(LayoutInfor layout_infor)
        {
            if (layout_infor == null)
            {
                return null;
            }

            // Only the LayoutID of the incoming object is used to find the stored file, so the old
            // values come from disk and not from the caller.
            LayoutInfor old_layout_infor = GetLayout(layout_infor);
            if (old_layout_infor == null)
            {
                return null;
            }

            // EditLayoutInConfigFile may rename the new layout when it moves to another
            // resolution. Rewriting the file afterwards keeps that name in the file.
            bool result = CreateLayoutFile(EditLayoutInConfigFile(old_layout_infor, layout_infor));

            if (result)
            {
                Logger.info("[LayoutUtil]Edit Layout successfully.");
                // Returns the caller's object. It is the same instance EditLayoutInConfigFile may
                // have renamed.
                return layout_infor;
            }
            return null;
        }

        /// <summary>
        /// Moves a layout's index entry when its screen width, height or count changed. In one pass
        /// it removes the old entry by id from the old resolution and appends a uniquely named
        /// entry to the matching new resolution, creating that resolution if none exists. It
        /// returns the new layout, or null on failure.
        /// </summary>
        public static LayoutInfor EditLayoutInConfigFile(LayoutInfor old_layout_infor, LayoutInfor new_layout_infor)
        {
            try
            {
                if (old_layout_infor == null
                    || new_layout_infor == null
                    || string.IsNullOrEmpty(new_layout_infor.LayoutID))
                {
                    Logger.severe("[LayoutUtil]EditLayoutInConfigFile - Edit layout error: Layout Infor is null.");
                    return null;
                }

                // With unchanged screen values, the index is not touched, including the name
                // attribute of the entry; only the definition file is rewritten by the caller.
                if (old_layout_infor.ScreenWidth == new_layout_infor.ScreenWidth
                    && old_layout_infor.ScreenHeight == new_layout_infor.ScreenHeight
                    && old_layout_infor.ScreenCount == new_layout_infor.ScreenCount)
                {
                    return new_layout_infor;
                }

                string config_file_path = AppUtil.GetAppPath()
                                        + PathUtil.CustomApplicationDirPath
                                        + PathUtil.ApplicationLayoutDirPath
                                        + PathUtil.LayoutConfigFile;
                if (!File.Exists(config_file_path))
                {
                    Logger.severe("[LayoutUtil]EditLayoutInConfigFile - edit layout error: Layout config file does not exist.");
                    return null;
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(config_file_path);

                if (xml == null)
                {
                    Logger.severe("[LayoutUtil]EditLayoutInConfigFile - Edit layout error: Can not load Layout config file.");
                    return null;
                }

                XmlNode node = xml.SelectSingleNode("layouts");
                if (node == null)
                {
                    node = xml.CreateElement("layouts");
                    xml.AppendChild(node);
                }

                XmlElement layouts_element = (XmlElement)node;

                // removed and added record which half of the move is done, so each half happens at
                // most once. isFind stays true until a resolution for the new values is found.
                bool isFind = true;
                XmlElement resolution_element = null;
                bool removed = false;
                bool added = false;

                foreach (XmlNode resolution_node in layouts_element.ChildNodes)
                {
                    try
                    {
                        resolution_element = (XmlElement)resolution_node;
                        if (resolution_element == null)
                        {
                            continue;
                        }
                        string temp_width = resolution_element.GetAttribute("width");
                        string temp_height = resolution_element.GetAttribute("height");
                        string temp_screen_count = "1";
                        if (resolution_element.GetAttribute("screen_count") != null)
                        {
                            temp_screen_count = resolution_element.GetAttribute("screen_count");
                        }

                        // Removal targets the resolution matching the old screen values and the
                        // entry whose id equals the old LayoutID. An emptied resolution is left in
                        // the index here, unlike in DeleteLayoutfromConfigFile.
                        if (!removed
                            && temp_width == old_layout_infor.ScreenWidth.ToString()
                            && temp_height == old_layout_infor.ScreenHeight.ToString()
                            && temp_screen_count == old_layout_infor.ScreenCount.ToString())
                        {
                            foreach (XmlNode layout_node in resolution_element.ChildNodes)
                            {
                                XmlElement layout_element = (XmlElement)layout_node;
                                if (layout_element == null)
                                {
                                    continue;
                                }
                                string temp_id = layout_element.GetAttribute("id");
                                if (temp_id == old_layout_infor.LayoutID)
                                {
                                    // The break right after RemoveChild stops the enumeration of
                                    // ChildNodes, so no further children are visited once the list
                                    // has changed.
                                    resolution_element.RemoveChild(layout_element);
                                    removed = true;
                                    break;
                                }
                            }
                        }

                        // Adds the entry under the resolution matching the new values, with the
                        // same Name, Name(1), Name(2) search used when creating a layout.
                        if (!added
                            && temp_width == new_layout_infor.ScreenWidth.ToString()
                            && temp_height == new_layout_infor.ScreenHeight.ToString()
                            && temp_screen_count == new_layout_infor.ScreenCount.ToString())
                        {
                            bool bFind = false;
                            string temp_layout_name = new_layout_infor.LayoutName;
                            for (int i = 0; !bFind; i++)
                            {
                                bFind = true;
                                if (i != 0)
                                {
                                    temp_layout_name = new_layout_infor.LayoutName + "(" + i + ")";
                                }
                                foreach (XmlNode layout_node in resolution_element.ChildNodes)
                                {
                                    XmlElement layout_element = (XmlElement)layout_node;
                                    if (layout_element == null)
                                    {
                                        continue;
                                    }

                                    string temp_id = layout_element.GetAttribute("name");
                                    if (temp_id == temp_layout_name)
                                    {
                                        bFind = false;
                                        break;
                                    }
                                }
                            }
                            new_layout_infor.LayoutName = temp_layout_name;
                            XmlElement new_layout_element = xml.CreateElement("layout");
                            new_layout_element.SetAttribute("id", new_layout_infor.LayoutID);
                            new_layout_element.SetAttribute("name", new_layout_infor.LayoutName);
                            resolution_element.AppendChild(new_layout_element);
                            isFind = false;
                            added = true;
                        }

                        // The outer loop ends early once both halves are done. Otherwise it visits
                        // every resolution, which is why old and new groups can appear in any
                        // order.
                        if (added && removed)
                        {
                            break;
                        }
                    }
                    catch { }
                }


                // No resolution matched the new values, so one is created. Its child list starts
                // empty, so the name search below accepts the bare name at once.
                if (isFind || resolution_element == null)
                {
                    resolution_element = xml.CreateElement("resolution");
                    resolution_element.SetAttribute("width", new_layout_infor.ScreenWidth.ToString());
                    resolution_element.SetAttribute("height", new_layout_infor.ScreenHeight.ToString());
                    resolution_element.SetAttribute("screen_count", new_layout_infor.ScreenCount.ToString());
                    layouts_element.AppendChild(resolution_element);

                    bool bFind = false;
                    string temp_layout_name = new_layout_infor.LayoutName;
                    for (int i = 0; !bFind; i++)
                    {
                        bFind = true;
                        if (i != 0)
                        {
                            temp_layout_name = new_layout_infor.LayoutName + "(" + i + ")";
                        }
                        foreach (XmlNode layout_node in resolution_element.ChildNodes)
                        {
                            XmlElement layout_element = (XmlElement)layout_node;
                            if (layout_element == null)
                            {
                                continue;
                            }

                            string temp_id = layout_element.GetAttribute("name");
                            if (temp_id == temp_layout_name)
                            {
                                bFind = false;
                                break;
                            }
                        }
                    }

                    new_layout_infor.LayoutName = temp_layout_name;

                    XmlElement new_layout_element = xml.CreateElement("layout");
                    new_layout_element.SetAttribute("id", new_layout_infor.LayoutID);
                    new_layout_element.SetAttribute("name", new_layout_infor.LayoutName);
                    resolution_element.AppendChild(new_layout_element);
                }

                // The index is saved even when the old entry was never found, so the new entry is
                // still recorded.
                xml.Save(config_file_path);

                return new_layout_infor;
                
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]EditLayoutInConfigFile - Edit layout error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Deletes a layout: it removes the index entry, then the definition file, then passes the
        /// layout to ApplicationUtil.EditApplicationLayout. It returns the same object on success,
        /// or null if the id is empty or a step fails.
        /// </summary>
        public static LayoutInfor DeleteLayout(LayoutInfor layout_infor)
        {
            if (layout_infor == null || string.IsNullOrEmpty(layout_infor.LayoutID))
            {
                return null;
            }

            // The && short-circuits, so the definition file is kept when the index step returns
            // false.
            bool bDelete = (DeleteLayoutfromConfigFile(layout_infor) && DeleteLayoutFile(layout_infor));
            if (bDelete)
            {
                // Runs only after both deletions report success.
                ApplicationUtil.EditApplicationLayout(layout_infor);
                Logger.info("[LayoutUtil]Delete Layout successfully.");
                return layout_infor;
            }
            
            return null;
        }

        /// <summary>
        /// Removes a layout's entry, found by id, from the resolution matching its screen values,
        /// and drops that resolution once it has no children. It returns false only when the name
        /// is empty, the index is missing, or an exception escapes.
        /// </summary>
        public static bool DeleteLayoutfromConfigFile(LayoutInfor layout_infor)
        {
            try
            {
                // The name must be present even though matching below uses the id and the screen
                // values.
                if (layout_infor == null || string.IsNullOrEmpty(layout_infor.LayoutName))
                {
                    Logger.severe("[LayoutUtil]DeleteLayoutfromConfigFile - Delete layout error: Layout Infor is null.");
                    return false;
                }

                string config_file_path = AppUtil.GetAppPath()
                                        + PathUtil.CustomApplicationDirPath
                                        + PathUtil.ApplicationLayoutDirPath
                                        + PathUtil.LayoutConfigFile;
                if (!File.Exists(config_file_path))
                {
                    Logger.severe("[LayoutUtil]DeleteLayoutfromConfigFile - Deletenn layout error: Layout config file does not exist.");
                    return false;
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(config_file_path);

                if (xml == null)
                {
                    Logger.severe("[LayoutUtil]DeleteLayoutfromConfigFile - Deletenn layout error: Can not load Layout config file.");
                    return false;
                }

                XmlNode node = xml.SelectSingleNode("layouts");
                if (node == null)
                {
                    node = xml.CreateElement("layouts");
                    xml.AppendChild(node);
                }

                XmlElement layouts_element = (XmlElement)node;

                XmlElement resolution_element = null;
                foreach (XmlNode resolution_node in layouts_element.ChildNodes)
                {
                    try
                    {
                        resolution_element = (XmlElement)resolution_node;
                        if (resolution_element == null)
                        {
                            continue;
                        }
                        string temp_width = resolution_element.GetAttribute("width");
                        string temp_height = resolution_element.GetAttribute("height");
                        string temp_screen_count = "1";
                        if (resolution_element.GetAttribute("screen_count") != null)
                        {
                            temp_screen_count = resolution_element.GetAttribute("screen_count");
                        }

                        // Only the resolution matching the layout's screen width, height and count
                        // is searched. An entry filed under other values is not found, and the
                        // method still returns true.
                        if (temp_width != layout_infor.ScreenWidth.ToString()
                            || temp_height != layout_infor.ScreenHeight.ToString()
                            || temp_screen_count != layout_infor.ScreenCount.ToString())
                        {
                            continue;
                        }

                        bool bRemove = false;
                        foreach (XmlNode layout_node in resolution_element.ChildNodes)
                        {
                            XmlElement layout_element = (XmlElement)layout_node;
                            if (layout_element == null)
                            {
                                continue;
                            }

                            string temp_id = layout_element.GetAttribute("id");
                            if (temp_id == layout_infor.LayoutID)
                            {
                                // Breaking right after RemoveChild avoids continuing the
                                // enumeration over a changed ChildNodes list.
                                resolution_element.RemoveChild(layout_element);
                                bRemove = true;
                                break;
                            }
                        }

                        if (bRemove)
                        {
                            // A resolution with no entries left is removed, so the index holds no
                            // empty groups from deletions.
                            if (resolution_element.ChildNodes.Count == 0)
                            {
                                layouts_element.RemoveChild(resolution_element);
                            }
                            // The index is saved only when an entry was actually removed.
                            xml.Save(config_file_path);
                        }

                        // Returns true once the first matching resolution has been handled,
                        // whether or not it contained the id.
                        return true;
                    }
                    catch { }
                }
                // Reached when no resolution matched; this also counts as success.
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]DeleteLayoutfromConfigFile - Delete layout error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the definition file layout_&lt;id&gt;.xml. It treats invalid input and a missing
        /// directory as nothing to delete and returns true; it returns false only on an exception.
        /// </summary>
        public static bool DeleteLayoutFile(LayoutInfor layout_infor)
        {
            try
            {
                // Non-positive layout dimensions also cause an early true here, so a layout object
                // without sizes never has its file deleted.
                if (layout_infor == null
                    || string.IsNullOrEmpty(layout_infor.LayoutID)
                    || layout_infor.LayoutWidth <= 0
                    || layout_infor.LayoutHeight <= 0)
                {
                    return true;
                }

                string dir_path = AppUtil.GetAppPath()
                                + PathUtil.CustomApplicationDirPath
                                + PathUtil.ApplicationLayoutDirPath;
                if (!Directory.Exists(dir_path))
                {
                    return true;
                }
                string layout_file = dir_path
                                    + "layout_" + layout_infor.LayoutID + ".xml";
                FileUtil.DeleteFile(layout_file);
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]DeleteLayoutFile - Delete layout error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Collects the id of every layout entry across all resolutions, in document order,
        /// creating an empty index first if none exists. It returns null only when the index cannot
        /// be created or read.
        /// </summary>
        public static ArrayList GetCustomLayoutList()
        {
            try
            {
                string config_file_path = AppUtil.GetAppPath()
                            + PathUtil.CustomApplicationDirPath
                            + PathUtil.ApplicationLayoutDirPath
                            + PathUtil.LayoutConfigFile;
                if (!File.Exists(config_file_path))
                {
                    CreateLayoutConfigFile();
                }
                if (!File.Exists(config_file_path))
                {
                    Logger.severe("[LayoutUtil]GetCustomLayoutList error: Layout config file does not exist.");
                    return null;
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(config_file_path);

                if (xml == null)
                {
                    Logger.severe("[LayoutUtil]GetCustomLayoutList error: Can not load Layout config file.");
                    return null;
                }

                XmlNode node = xml.SelectSingleNode("layouts");
                if (node == null)
                {
                    node = xml.CreateElement("layouts");
                    xml.AppendChild(node);
                }

                XmlElement layouts_element = (XmlElement)node;

                ArrayList list = new ArrayList();
                // A non-element child makes its cast throw. The empty catch then skips that child,
                // and for a layout child the rest of its resolution is skipped too.
                foreach (XmlNode resolution_node in layouts_element.ChildNodes)
                {
                    try
                    {
                        XmlElement resolution_element = null;
                        resolution_element = (XmlElement)resolution_node;
                        if (resolution_element == null)
                        {
                            continue;
                        }
                        foreach (XmlNode layout_node in resolution_element.ChildNodes)
                        {
                            XmlElement layout_element = (XmlElement)layout_node;
                            if (layout_element != null)
                            {
                                // Ids are added as stored, with no check for duplicates; a missing
                                // id attribute adds an empty string.
                                list.Add(layout_element.GetAttribute("id"));
                            }
                        }
                    }
                    catch { }
                }
                return list;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]GetCustomLayoutList error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads the layout an application refers to, using the path rules in
        /// GetLayoutPathFromApplication. Any error yields null.
        /// </summary>
        public static LayoutInfor GetLayout(ApplicationInfor app_infor)
        {
            try
            {
                return GetLayoutFromFile(GetLayoutPathFromApplication(app_infor));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loads a custom layout by its id alone; the other fields of layout_infor are ignored.
        /// </summary>
        public static LayoutInfor GetLayout(LayoutInfor layout_infor)
        {
            try
            {
                return GetLayoutFromFile(GetLayoutPathFromLayout(layout_infor));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the custom definition file path from LayoutID. A null id concatenates as empty,
        /// giving layout_.xml.
        /// </summary>
        public static string GetLayoutPathFromLayout(LayoutInfor layout_infor)
        {
            if (layout_infor == null)
            {
                return null;
            }
            string InstallDir = AppUtil.GetAppPath();
            string layout_file = "";

            layout_file = InstallDir
                        + PathUtil.CustomApplicationDirPath
                        + PathUtil.ApplicationLayoutDirPath
                        + "layout_" + layout_infor.LayoutID + ".xml";
            return layout_file;
        }


        /// <summary>
        /// Picks the layout file for an application. A custom or empty template type uses
        /// layout_&lt;AppLayoutID&gt;.xml, from the custom directory when the layout type is custom
        /// and from the system directory otherwise. Any other template type uses a size-named file
        /// inside that template's own folder.
        /// </summary>
        public static string GetLayoutPathFromApplication(ApplicationInfor app_infor)
        {
            if (app_infor == null)
            {
                return null;
            }
            string InstallDir = AppUtil.GetAppPath();
            string layout_file = "";

            // The type comparisons go through ToLower, so "Custom" and "CUSTOM" both select this
            // branch.
            if (app_infor.AppTemplateType == null || app_infor.AppTemplateType == ""
                || app_infor.AppTemplateType.ToLower() == "custom")
            {
                if (app_infor.AppLayoutType != null && app_infor.AppLayoutType.ToLower() == "custom")
                {
                    layout_file = InstallDir
                                + PathUtil.CustomApplicationDirPath
                                + PathUtil.ApplicationLayoutDirPath
                                + "layout_" + app_infor.AppLayoutID + ".xml";
                }
                else
                {
                    layout_file = InstallDir
                            + PathUtil.SystemApplicationDirPath
                            + PathUtil.ApplicationLayoutDirPath
                            + "layout_" + app_infor.AppLayoutID + ".xml";
                }
            }
            else
            {
                // For example, AppWidth 1920 and AppHeight 1080 end the path in
                // layouts\layout_1920x1080.xml. The separators are written as backslashes.
                layout_file = InstallDir
                            + PathUtil.SystemApplicationDirPath
                            + PathUtil.ApplicationTemplateDirPath
                            + app_infor.AppTemplateType + "\\"
                            + app_infor.AppTemplate + "\\layouts\\"
                            + "layout_"
                            + app_infor.AppWidth + "x"
                            + app_infor.AppHeight
                            + ".xml";
            }
            return layout_file;
        }

        /// <summary>
        /// Reads a definition file and parses its site_layout root. It returns null when the path
        /// is empty, the file is missing, the root is absent, or loading throws, logging each case.
        /// </summary>
        public static LayoutInfor GetLayoutFromFile(string layout_file_path)
        {
            try
            {
                if (string.IsNullOrEmpty(layout_file_path) || !File.Exists(layout_file_path))
                {
                    Logger.severe("[LayoutUtil]GetLayout - error: layout file does not exist: " + layout_file_path);
                    return null;
                }

                XmlDocument xml = new XmlDocument();
                xml.Load(layout_file_path);

                if (xml == null)
                {
                    Logger.severe("[LayoutUtil]GetLayout - error: Cannot load layout file: " + layout_file_path);
                    return null;
                }

                // SelectSingleNode on the document with this relative name matches only when the
                // root element itself is site_layout.
                XmlNode node = xml.SelectSingleNode("site_layout");

                if (node == null)
                {
                    Logger.severe("[LayoutUtil]GetLayout - error: Cannot load layout file: " + layout_file_path);
                    return null;
                }

                XmlElement node_element = (XmlElement)node;

                return GetLayoutFromXMLNode(node_element);
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]GetLayout - error: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Builds a LayoutInfor from a site_layout element, using defaults for absent or
        /// non-positive numbers, and adds one zone per child element. A malformed number fails the
        /// whole layout.
        /// </summary>
        public static LayoutInfor GetLayoutFromXMLNode(XmlElement _layout_element)
        {
            try
            {
                if (_layout_element == null)
		        {
                    return null;
		        }

                string layout_id = _layout_element.GetAttribute("id");
                string layout_name = _layout_element.GetAttribute("name");
                string layout_desc = _layout_element.GetAttribute("desc");
                // The stored type attribute is not read; the layout is always built with an empty
                // type.
                string layout_type = "";

                string _width = _layout_element.GetAttribute("width");
                int layoutWidth = 1;
                // An empty or missing value, or one that parses to zero or less, keeps the default
                // of 1. A value that is not an integer makes int.Parse throw, and the outer catch
                // returns null.
                if (!string.IsNullOrEmpty(_width) && int.Parse(_width) > 0)
                {
                    layoutWidth = int.Parse(_width);
                }
                string _height = _layout_element.GetAttribute("height");
                int layoutHeight = 1;
                if (!string.IsNullOrEmpty(_height) && int.Parse(_height) > 0)
                {
                    layoutHeight = int.Parse(_height);
                }

                string _screen_count = _layout_element.GetAttribute("screen_count");
                int screen_count = 1;
                if (!string.IsNullOrEmpty(_screen_count) && int.Parse(_screen_count) > 0)
                {
                    screen_count = int.Parse(_screen_count);
                }

                string _screen_row_count = _layout_element.GetAttribute("screen_row_count");
                int screen_row_count = 1;
                if (!string.IsNullOrEmpty(_screen_row_count) && int.Parse(_screen_row_count) > 0)
                {
                    screen_row_count = int.Parse(_screen_row_count);
                }

                string _screen_column_count = _layout_element.GetAttribute("screen_column_count");
                int screen_column_count = 1;
                if (!string.IsNullOrEmpty(_screen_column_count) && int.Parse(_screen_column_count) > 0)
                {
                    screen_column_count = int.Parse(_screen_column_count);
                }

                string _screen_width = _layout_element.GetAttribute("screen_width");
                // When screen_width is absent, it falls back to the layout width; screen_height
                // likewise falls back to the layout height. For example, width 3840 with no
                // screen_width gives ScreenWidth 3840.
                int screen_width = layoutWidth;
                if (!string.IsNullOrEmpty(_screen_width) && int.Parse(_screen_width) > 0)
                {
                    screen_width = int.Parse(_screen_width);
                }

                string _screen_height = _layout_element.GetAttribute("screen_height");
                int screen_height = layoutHeight;
                if (!string.IsNullOrEmpty(_screen_height) && int.Parse(_screen_height) > 0)
                {
                    screen_height = int.Parse(_screen_height);
                }

                // The last argument is the size in WxH form, such as "3840x1080", built from the
                // parsed and defaulted values.
                LayoutInfor layout_infor = new LayoutInfor(layout_id, layout_name, layout_desc, layout_type, layoutWidth + "x" + layoutHeight);
                layout_infor.LayoutWidth = layoutWidth;
                layout_infor.LayoutHeight = layoutHeight;
                layout_infor.ScreenCount = screen_count;
                layout_infor.ScreenWidth = screen_width;
                layout_infor.ScreenHeight = screen_height;
                layout_infor.RowCount = screen_row_count;
                layout_infor.ColumnCount = screen_column_count;

                // Each child is treated as a zone. Zone attributes are kept as strings, and
                // missing ones arrive as empty strings.
                XmlNodeList zone_list = _layout_element.ChildNodes;
                if (zone_list.Count > 0)
                {
                    foreach (XmlNode node in zone_list)
                    {
                        // A child that fails, such as a non-element node whose cast throws, is
                        // skipped without logging, and the remaining zones still load.
                        try
                        {
                            XmlElement zone_element = (XmlElement)node;
                            string zone_name = zone_element.GetAttribute("name");
                            if (!string.IsNullOrEmpty(zone_name))
                            {
                                if (zone_name.Contains("maruqee"))
                                {
                                    zone_name = zone_name.Replace("maruqee", "marquee");
                                }
                            }
                            string zone_type = zone_element.GetAttribute("type");
                            string zone_display = zone_element.GetAttribute("display");
                            string zone_width = zone_element.GetAttribute("width");
                            string zone_height = zone_element.GetAttribute("height");
                            string zone_x = zone_element.GetAttribute("xpos");
                            string zone_y = zone_element.GetAttribute("ypos");
                            string zone_corner_radius = zone_element.GetAttribute("corner_radius");
                            layout_infor.AddZone(new LayoutZoneInfor(zone_name, zone_width, zone_height, zone_x, zone_y, zone_corner_radius, zone_type, zone_display));
                        }
                        catch
                        {
                        }
                    }
                }
                return layout_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]GetLayout - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies an application's current layout file into the publish folder for one location as
        /// site_layout.xml and returns the new path. It returns null for empty ids or when the
        /// source file does not exist.
        /// </summary>
        public static string CreatePublishLayoutFile(string app_id, string location_id)
        {
            if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(location_id))
            {
                return null;
            }
            // The source path follows the same template and custom rules used when loading an
            // application's layout.
            string layout_path = GetLayoutPathFromApplication(ApplicationUtil.GetApplication(app_id));
            if (string.IsNullOrEmpty(layout_path) || !File.Exists(layout_path))
            {
                return null;
            }
            // The target path is app_<app_id>\<location dir><location_id>\<publish dir> under the
            // custom instance directory.
            string dir_path = AppUtil.GetAppPath()
                                    + PathUtil.CustomApplicationDirPath
                                    + PathUtil.ApplicationInstanceDirPath
                                    + "app_" + app_id + "\\"
                                    + PathUtil.LocationDirPath
                                    + location_id + "\\"
                                    + PathUtil.PublishDirPath;
            // FileUtil.DeleteFileByDirectory runs on the publish folder before it is created if
            // missing.
            FileUtil.DeleteFileByDirectory(dir_path);
            if (!Directory.Exists(dir_path))
            {
                Directory.CreateDirectory(dir_path);
            }

            string publish_file_path = dir_path + "site_layout.xml";
            FileUtil.DeleteFile(publish_file_path);
            // Copies with overwrite. This method has no catch, so I/O exceptions reach the caller.
            File.Copy(layout_path, publish_file_path, true);
            return publish_file_path;
        }

        /// <summary>
        /// Imports a layout definition from any path as a new custom layout. It parses the file,
        /// assigns a fresh id, registers the layout in the index (possibly renaming it), and writes
        /// a new definition file. The source file is left unchanged.
        /// </summary>
        public static LayoutInfor importLayout(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    return null;
                }
                LayoutInfor layout_infor = GetLayoutFromFile(filePath);
                if (layout_infor != null && layout_infor.LayoutName != null)
                {
                    // The id stored in the source file is replaced, so importing the same file
                    // twice yields two separate layouts.
                    string id = CreateLayoutID();
                    LayoutInfor new_layout_infor = layout_infor;
                    new_layout_infor.LayoutID = id;
                    // May append (1), (2) and so on to the name when another layout in the same
                    // resolution already uses it.
                    new_layout_infor = AddLayoutIntoConfigFile(new_layout_infor);
                    if (new_layout_infor != null)
                    {
                        bool result = CreateLayoutFile(new_layout_infor);
                        if (result)
                        {
                            Logger.info("[LayoutUtil]Import Layout successfully.");
                            return new_layout_infor;
                        }
                        return null;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]Import Layout error: " + ex.Message); 
                return null;
            }
        }

        /// <summary>
        /// Copies a custom layout's definition file into dirPath under a file name derived from the
        /// layout name, with extension .lxml, and returns the new path or null on failure.
        /// </summary>
        public static string exportLayout(string dirPath, string layout_id)
        {
            try
            {
                string layout_file_path = AppUtil.GetAppPath()
                                        + PathUtil.CustomApplicationDirPath
                                        + PathUtil.ApplicationLayoutDirPath
                                        + "layout_" + layout_id + ".xml";
                if (string.IsNullOrEmpty(layout_file_path) || !File.Exists(layout_file_path))
                {
                    Logger.severe("[LayoutUtil]Export Layout error: Cannot find layout");
                    return null;
                }
                LayoutInfor layout_infor = GetLayoutFromFile(layout_file_path);
                if (layout_infor == null || string.IsNullOrEmpty(layout_infor.LayoutName))
                {
                    Logger.severe("[LayoutUtil]Export Layout error: Cannot load layout");
                    return null;
                }
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                // The stored name is URL-decoded as UTF-8 and passed through
                // AppUtil.generateFileName before the extension is added.
                string file_path = dirPath + "\\" + AppUtil.generateFileName(System.Web.HttpUtility.UrlDecode(layout_infor.LayoutName, Encoding.UTF8)) + ".lxml";
                if (File.Exists(file_path))
                {
                    // Tries Name(1).lxml, Name(2).lxml and so on until a free name appears. For
                    // example, with Lobby.lxml and Lobby(1).lxml present, it picks Lobby(2).lxml.
                    for (int i = 1; ; i++)
                    {
                        file_path = dirPath + "\\" + AppUtil.generateFileName(System.Web.HttpUtility.UrlDecode(layout_infor.LayoutName, Encoding.UTF8)) + "(" + i + ").lxml";
                        if (!File.Exists(file_path))
                        {
                            break;
                        }
                    }
                }
                FileUtil.DeleteFile(file_path);
                // File.Copy is called without overwrite, so a file created at this path after the
                // search above makes it throw, and the catch returns null.
                File.Copy(layout_file_path, file_path);
                Logger.info("[LayoutUtil]Export Layout successfully: " + file_path);
                return file_path;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutUtil]Export Layout error: " + ex.Message);
                return null;
            }
        }
    }
}
