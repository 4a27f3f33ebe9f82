/*
 * Builds the screen from a layout file and then manages playback and stacking order for every zone
 * on it. layoutShows reads the layout, sizes this control and the player window, and turns each
 * zone into a SlideShow. Each SlideShow is sorted into one of three places: the regular lists
 * (showList and slideShows), the alert or trigger lists, or one of the single menu, event, hidden
 * and slave slots. The stop and start methods, including their ByExtendedZone variants, hide and
 * restore the other zones around one zone and then re-raise the menu, event, trigger and alert
 * layers in a fixed order. The remaining public methods route commands such as triggers, text
 * overlays, playlist updates, forward and back, and status queries to a layer by name. layoutShows
 * creates the collections that nearly every other method walks, so it has to run before them, and
 * the static scale values it sets through SetLayoutSize are read by getSlideShow.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using AxShockwaveFlashObjects;

using com.bramero.util;
using com.bramero.slides;
using com.bramero.logging;
using System.Threading;
using com.bramero.objects;
using System.Xml;

namespace com.bramero
{
	/// <summary>
	/// The constructor takes the hosting Player, and SetLayoutSize resizes and repositions that
	/// window as well as this control, so the control always fills or matches the player's client
	/// area.
	/// </summary>
	public class LayoutManager : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Fixed file name that layoutShows appends to settings_path to locate the layout for the
		/// current location.
		/// </summary>
		private static String LAYOUT_XML = "site_layout.xml";
		
		/// <summary>
		/// Folder that holds the layout file and one playlist XML per zone. getSlideShow and
		/// updateSlideShow build playlist paths by appending the zone name and ".xml" to it.
		/// </summary>
		private String settings_path;
	    /// <summary>
	    /// Regular zones and the slave zone, keyed by zone name. Keys must be unique, and Hashtable
	    /// enumeration order is unspecified, so forward, back and getStatus visit zones in no fixed
	    /// order.
	    /// </summary>
	    private Hashtable slideShows;
	    /// <summary>
	    /// The same regular and slave zones as slideShows, but in layout order. That order decides
	    /// stacking, because startShows raises each zone in turn and the last one ends on top.
	    /// </summary>
	    private ArrayList showList;
	    
		/// <summary>
		/// Maximum distance in pixels from the origin that the orbit step may move this control on
		/// either axis.
		/// </summary>
		private int orbitRadius;
	    /// <summary>
	    /// Pixel step added on each orbit tick. Its sign flips when the radius is crossed.
	    /// </summary>
	    private int orbitYDir;
	    private int orbitXDir;
	    
	    /// <summary>
	    /// Hosting form. Its size, border, taskbar visibility and event timeout timer are driven
	    /// from here.
	    /// </summary>
	    private Player player;
	    
	    private string useTransparency;
	    
	    /// <summary>
	    /// Copy of the image loaded by DrawBitmap. The previous copy is disposed before each new
	    /// load.
	    /// </summary>
	    private Bitmap drawBitmap;
        private Region drawRegion;
        private string bitmapPath;
	    
	    /// <summary>
	    /// Static so that code without a reference to this control can read the current screen
	    /// size. SetLayoutSize writes it after each successful sizing.
	    /// </summary>
	    public static int ScreenWidth = 0;
	    public static int ScreenHeight = 0;
	    /// <summary>
	    /// Multiplier from layout coordinates to control pixels. It is 1 in standalone mode and the
	    /// preview ratio otherwise, and getSlideShow applies it to every zone rectangle.
	    /// </summary>
	    public static double WidthScale = 1;
	    public static double HeightScale = 1;
	    
	    public static int MAX_SHOWS_ON_SCREEN = 50;
        
        /// <summary>
        /// When true, startShows raises the zone named "background" above the other regular zones
        /// after restoring them.
        /// </summary>
        public bool isMask;
        
	    /// <summary>
	    /// Each of these four slots holds one layer. If the layout has several zones with the same
	    /// flag, each later zone overwrites the field, so the last one wins.
	    /// </summary>
	    public SlideShow menuLayerShow;
	    public SlideShow eventLayerShow;
	    public SlideShow slaveLayerShow;
	    public SlideShow hiddenLayerShow;
	    /// <summary>
	    /// Zones with a non-zero alert flag. They are never in showList or slideShows, so
	    /// regular-zone loops do not stop or hide them.
	    /// </summary>
	    public ArrayList AlertLayers;
	    /// <summary>
	    /// Hidden layer and trigger-only zones in layout order. Index 0 is the default target when
	    /// a trigger names no layer.
	    /// </summary>
	    public ArrayList TriggerLayers;
	    
	    /// <summary>
	    /// True while a fullscreen alert that began at startup still holds the screen. The first
	    /// startShows call clears it, and while it is set, stopShows leaves stopped zones visible.
	    /// </summary>
	    private bool justStartAlertLayer = false;
	    /// <summary>
	    /// Set to true by the stop methods and to false by the start methods. It is cleared at the
	    /// top of each start method, so its checks inside those loops never block a zone.
	    /// </summary>
	    private bool isFullscreen;
	    /// <summary>
	    /// Tells callers whether two seconds have passed since the last layout pass started its
	    /// init timer.
	    /// </summary>
	    public bool initCompleted = false;
	    
	    /// <summary>
	    /// Rectangle of the extended zone in control pixels. getExtendedOverShows compares each
	    /// zone's bounds against it.
	    /// </summary>
	    public static int extended_zone_width = 0;
	    public static int extended_zone_height = 0;
	    public static int extended_zone_x = 0;
	    public static int extended_zone_y = 0;
	    /// <summary>
	    /// Lowest footer position, reset to the control height on each layout pass.
	    /// getExtendedZoneFromFooter uses it as the extended zone height.
	    /// </summary>
	    private static int minimum_footer_y = 0;
	    
	    /// <summary>
	    /// Single label used for overlays that name no layer. It is created once in the constructor
	    /// and reused for every overlay.
	    /// </summary>
	    private Label textLabel;
	    /// <summary>
	    /// Alignment codes: 1 means middle or centre, 2 means bottom or right, and any other value
	    /// means top or left.
	    /// </summary>
	    private int textLabelVerticalAlignment;
        private int textLabelAlignment;
        /// <summary>
        /// The most recent overlay request, kept so that HideTextOverlay knows whether to hide the
        /// label or tell a named zone.
        /// </summary>
        private TextOverlayInfo textOverlayInfo;
	    
	    /// <summary>
	    /// Exposes the same list instance that layoutShows builds. Assigning it replaces the list
	    /// that every regular-zone loop walks.
	    /// </summary>
	    public ArrayList ShowList 
	    {
            get { return showList; }
            set { showList = value; }
        }
        
        /// <summary>
        /// Rebuilt from scratch on every call to getExtendedOverShows, so it only reflects the
        /// zones at the time of the last stop or start.
        /// </summary>
        public ArrayList ExtendedOverZones;
        
        /// <summary>
        /// Background checker started by layoutShows. It receives this manager and is disposed
        /// before a replacement starts or when the control is disposed.
        /// </summary>
        private theads.CheckRecurringTime checkRecurringTime;
	
		/// <summary>
		/// Returns the live table, not a copy. Before the first successful layoutShows it is null.
		/// </summary>
		public Hashtable getSlideShows(){
			return slideShows;
		}
		
		/// <summary>
		/// InitializeComponent runs first so that the timers exist before anything else touches
		/// them.
		/// </summary>
		public LayoutManager(Player p)
		{
		    InitializeComponent();
		    player = p;
		    // Path built from the cache root, site group and site settings. layoutShows later
		    // replaces it before any playlist is read.
		    settings_path = com.bramero.util.AppUtil.GetAppPath()+"\\"+XMLSettings.readString("cache.root")+"\\"+XMLSettings.readString("siteGroup")+"\\base\\dss_live\\"+XMLSettings.readString("site")+"_xml\\bramero\\content\\";
			// Only the radius is read here. The step sizes keep their default values.
			orbitRadius = XMLSettings.readInt("orbit.radius");
			// Transparent so that gaps between zones show whatever the player form draws beneath.
			BackColor = Color.Transparent;
            
            // The label starts at (10,10) with auto-size on. ShowTextOverlay turns auto-size off
            // and sets its size and position explicitly.
            textLabel = new Label();
            textLabel.AutoSize = true;
            textLabel.Location = new System.Drawing.Point(10, 10);
            textLabel.ForeColor = Color.White;
            textLabel.Font=new Font("Verdana", 36, FontStyle.Regular, GraphicsUnit.Point,((System.Byte)(0)));
            // The label is added before any zone, so later BringToFront calls on zones cover it
            // until SetTextLabelPosition raises it.
            this.Controls.Add(textLabel);
            textLabel.Visible = false;
		}
		
		
		/// <summary>
		/// Sizes the control and player window for one layout and sets the static scale and screen
		/// values that getSlideShow reads for zone placement.
		/// </summary>
		private void SetLayoutSize(LayoutInfor layoutInfo)
		{
		    try
		    {
			    // A layout with a zero or negative width or height leaves the size, the scale
			    // factors and the static Screen values as they were. Any exception in here is
			    // swallowed as well.
			    if (layoutInfo.LayoutWidth > 0 && layoutInfo.LayoutHeight > 0)
			    {
				    // Standalone mode takes over the whole display. Otherwise the layout is
				    // previewed inside a resizable window.
				    if(player.standAlone)
				    {
                        // In standalone mode the display resolution is changed to match the
                        // layout, and playback then runs at a scale of 1:1.
                        DisplayUtil.setScreenResolution(layoutInfo.LayoutWidth, layoutInfo.LayoutHeight);
				        // The window is put in normal state without a border before it is moved,
				        // so the position and size below apply to the whole screen area.
				        player.WindowState = System.Windows.Forms.FormWindowState.Normal;
				        player.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
					    player.Top = 0;
					    player.Left = 0;
					    Location = new Point(0,0);
					    player.Width = layoutInfo.LayoutWidth;
					    player.Height = layoutInfo.LayoutHeight;
					    // The control is given the same size as the player, so zones in layout
					    // pixels map one to one.
					    Width = player.Width;
					    Height = player.Height;
					    Logger.info("[PLAYER]Layout resolution: "+layoutInfo.LayoutWidth+"x"+layoutInfo.LayoutHeight);
					    WidthScale = HeightScale = 1.0;
                        // The cursor is parked at the right edge of the primary screen so that it
                        // sits off the content area.
                        Point p = new Point(Screen.PrimaryScreen.Bounds.Width, 100);
                        Cursor.Position = p;
                        // Same cursor rules as at the end of layoutShows. It is applied here as
                        // well so that the cursor state is correct as soon as the resolution
                        // changes.
                        string show_cursor = XMLSettings.readString("show_cursor");
                        // If show_cursor is empty, the cursor follows the interactive setting.
                        // Otherwise only the exact string "true" shows it.
                        if(show_cursor == null || show_cursor == "")
                        {
                            if(XMLSettings.readBool("interactive"))
                            {
                                Cursor.Show();
                            }
                            else
                            {
                                Cursor.Hide();
                                Logger.info("[PLAYER]Non-Interactive, hide cursor");
                            }
                        }
                        else if (show_cursor.Equals("true"))
                        {
                            Cursor.Show();
                            Logger.info("[PLAYER]Interactive, show cursor: " + p.X + "," + p.Y);
                        }
                        else
                        {
                            Cursor.Hide();
                            Logger.info("[PLAYER]Non-Interactive, hide cursor");
                        }
					    
                        // The taskbar is hidden only in standalone mode, where the layout is meant
                        // to cover the whole screen.
                        player.showTaskBar(false);
				    }
				    else
				    {
					    //w=936; h=702 default
					    this.Width = 936;
					    // These defaults are the starting box for the preview. Only one of the two
					    // dimensions is then reduced.
					    this.Height = 702;
					    // Outside standalone mode the layout is fitted into a 936x702 preview,
					    // which is a 0.75 (4:3) ratio. A taller layout keeps the height and
					    // narrows the width; a wider one keeps the width and shortens the height.
					    double screen_ratio  = layoutInfo.LayoutHeight/((double)layoutInfo.LayoutWidth);
					    if (screen_ratio > 0.75)
					    {
						    // Example: a 1080x1920 portrait layout has a ratio of about 1.78, so
						    // the width becomes 702/1.78 = 394 and the height stays 702.
						    this.Width = (int) (this.Height/screen_ratio);
					    }
					    else
					    {
						    // Example: a 1920x1080 layout has a ratio of 0.5625, so the height
						    // becomes 936*0.5625 = 526 and the width stays 936.
						    this.Height = (int) (this.Width*screen_ratio);
					    }
					    // The player window is grown by 6 and 28 pixels around this control so
					    // that the whole scaled layout stays visible inside the window frame.
					    player.Width = this.Width+6;
					    player.Height = this.Height+28;
					    this.Location = new Point(0,0);
                        // Zone coordinates from the layout file are multiplied by these factors in
                        // getSlideShow. With a 1920-wide layout in a 936 preview, WidthScale is
                        // 0.4875.
                        WidthScale = this.Width/((double)layoutInfo.LayoutWidth);
					    HeightScale = this.Height/((double)layoutInfo.LayoutHeight);
				    }
				    // Recorded in both branches, so ScreenWidth and ScreenHeight always equal the
				    // control size that the zones were scaled into.
				    ScreenWidth = this.Width;
				    ScreenHeight = this.Height;
			    }
            }catch{}
		}
        
		/// <summary>
		/// Main entry point. It reads the layout, sizes the screen, creates and classifies every
		/// zone, starts playback and starts the init timer and the recurring-time checker, in that
		/// order.
		/// </summary>
		public void layoutShows()
		{
		    try
		    {
		        // This reassigns settings_path to a different folder scheme from the one the
		        // constructor builds. Both the layout file and every zone playlist are then
		        // resolved relative to this path.
		        settings_path = Path.Combine(com.bramero.util.AppUtil.GetAppPath()+XMLSettings.readString("cache.root"), XMLSettings.readString("application"), XMLSettings.readString("location")) + Path.DirectorySeparatorChar;
				// GetLayoutFromFile returns null when there is no usable layout, and that case is
				// handled just below.
				LayoutInfor layoutInfo = com.bramero.util.LayoutUtil.GetLayoutFromFile(settings_path+LAYOUT_XML);
				// With no layout, the lists stay as they were and neither the init timer nor the
				// recurring-time check is started.
				if(layoutInfo == null) return;
				
				// This must run before any zone is built, because getSlideShow multiplies zone
				// coordinates by the scale factors it sets.
				SetLayoutSize(layoutInfo);

				// The collections are recreated on every layout pass. The menu, event, hidden and
				// slave fields are not reset here, though, so they keep any value from an earlier
				// layout.
				slideShows = new Hashtable();
				// Old zone controls are not removed from Controls here. Only the collections are
				// replaced.
				showList = new ArrayList();
                AlertLayers = new ArrayList();
                TriggerLayers = new ArrayList();
                // The lowest footer position starts at the full control height. It is the fallback
                // height used for the extended zone.
                minimum_footer_y = this.Height;
                // Cleared before the zone loop, so only an alert in this layout can set it again.
                justStartAlertLayer = false;

                // Each zone goes to the first matching branch, in this priority: alert, event,
                // menu, hidden, trigger, slave, regular. A zone with several flags is therefore
                // handled only once.
                foreach (LayoutZoneInfor lzi in layoutInfo.ZoneList)
                {
                    // Zones that fail to build come back as null and are skipped without stopping
                    // the loop.
                    SlideShow show = getSlideShow(lzi);
                    if (show != null)
                    {
                        // A non-zero AlertLayerFlag, whether positive or negative, marks an alert
                        // layer. Alert layers start playing immediately and are sent to the back
                        // until they become active.
                        if(Math.Abs(show.AlertLayerFlag)>0)
                        {
                            show.BackColor = Color.Transparent;
                            this.Controls.Add(show);
                            AlertLayers.Add(show);
                            // SendToBack puts each alert layer beneath the regular zones added
                            // later. BringAlertLayerTopMost raises it once it is playing.
                            show.SendToBack();
                            // A flag of exactly 2 whose first valid slide is fullscreen means the
                            // alert takes over at startup. Regular zones then stay stopped until
                            // startShows runs.
                            if(show.AlertLayerFlag == 2)
                            {
                                // The first valid slide from index 0 decides whether the alert
                                // covers the whole screen at startup.
                                Slide currentslide = show.getNextValidSlide(0);
                                if(currentslide != null && currentslide.FullscreenFlag)
                                {
                                    justStartAlertLayer = true;
                                }
                            }
                            // Alert layers are started here, in the zone loop, unlike regular
                            // zones, which start only after every zone has been added.
                            show.play(false);
                        }
                        else if(show.EventBasedFlag)
                        {
                            eventLayerShow = show;
                            eventLayerShow.BackColor = Color.Transparent;
                            this.Controls.Add(eventLayerShow);
                            // The event layer starts behind everything and is raised later by
                            // ShowEventLayer or the stop and start methods.
                            eventLayerShow.SendToBack();
                        }
                        else if(show.MenuBasedFlag)
                        {
                            menuLayerShow = show;
                            menuLayerShow.BackColor = Color.Transparent;
                            this.Controls.Add(menuLayerShow);
                            // The menu layer also starts at the back. ShowMenuLayer after the loop
                            // raises and plays it.
                            menuLayerShow.SendToBack();
                        }
                        else if (show.HiddenBasedFlag)
                        {
                            hiddenLayerShow = show;
                            hiddenLayerShow.BackColor = Color.Transparent;
                            this.Controls.Add(hiddenLayerShow);
                            hiddenLayerShow.SendToBack();
                            
                            // The hidden layer also counts as a trigger layer, so it is listed in
                            // TriggerLayers before any zones that are trigger-based only.
                            TriggerLayers.Add(hiddenLayerShow);
                        }
                        else if (show.TriggerBasedFlag)
                        {
                            show.BackColor = Color.Transparent;
                            this.Controls.Add(show);
                            show.SendToBack();
                            // Trigger layers stay at the back until a trigger plays on them. The
                            // stop and start methods raise only those with a current trigger.
                            TriggerLayers.Add(show);
                        }
                        else if (show.SlaveBasedFlag)
                        {
                            slaveLayerShow = show;
                            slaveLayerShow.BackColor = Color.Transparent;
                            // The slave layer is also registered as a regular zone. Because of
                            // that, forward, back, status and update handle it by name.
                            slideShows.Add(show.getName(), show);
                            this.Controls.Add(slaveLayerShow);
                            showList.Add(slaveLayerShow);
                            // The slave zone goes on top when added, but the play loop below
                            // raises every regular zone again in list order.
                            slaveLayerShow.BringToFront();
                        }
                        else
                        {
                            show.BackColor = Color.Transparent;
                            // Hashtable.Add throws on a duplicate zone name. The outer catch then
                            // ends the whole layout pass, leaving later zones unadded and the
                            // timers unstarted.
                            slideShows.Add(show.getName(), show);
                            this.Controls.Add(show);
                            showList.Add(show);
                            // Raising each zone as it is added already gives the later zones the
                            // upper position.
                            show.BringToFront();
                        }
                    }
                }
                
                // Interactive menu items are wired up only when both a menu layer and an event
                // layer exist.
                if(menuLayerShow != null && eventLayerShow != null)
                {
                    // SetInteractiveMenuItems is called on the event layer only after both layers
                    // are known, because the zones may appear in any order in the layout.
                    eventLayerShow.SetInteractiveMenuItems();
                }
                
                // Regular zones are started after every layer has been added. Each BringToFront
                // call then leaves the last listed zone on top.
                if (!justStartAlertLayer)
                {
                    // Skipped entirely while a startup alert is fullscreen. In that case these
                    // zones are first played by startShows.
                    foreach (SlideShow show in showList)
                    {
                        show.play(false);
                        show.BringToFront();
                    }
                    
                    // ShowMenuLayer also shows and plays the event layer, and does nothing when
                    // there is no menu layer.
                    ShowMenuLayer();
                }
                Logger.finer("[LAYOUT]LayoutShows finished");
			
		        // The cursor is parked at the top-right corner this time, with the same
		        // show_cursor rules as SetLayoutSize.
		        Point p = new Point(Screen.PrimaryScreen.Bounds.Width , 0);
		        Cursor.Position = p;
                string show_cursor = XMLSettings.readString("show_cursor");
                if(show_cursor == null || show_cursor == "")
                {
                    if(XMLSettings.readBool("interactive"))
                    {
                        Cursor.Show();
                        Logger.info("[PLAYER]Interactive, show cursor: " + p.X + "," + p.Y);
                    }
                    else
                    {
                        Cursor.Hide();
                        Logger.info("[PLAYER]Non-Interactive, hide cursor");
                    }
                }
                else if (show_cursor.Equals("true"))
                {
                    Cursor.Show();
                    Logger.info("[PLAYER]Interactive, show cursor: " + p.X + "," + p.Y);
                }
                else
                {
                    Cursor.Hide();
                    Logger.info("[PLAYER]Non-Interactive, hide cursor");
                }
                
                // The init flag becomes true only after the 2-second timerInit tick that follows
                // the layout.
                timerInit.Enabled = true;
                // Started last, so the checker sees the finished zone lists.
                startCheckRecurringTime();
			}
			catch(Exception e)
			{
				// Any failure in the steps above ends the pass here. The timers are only started
				// when every step before them succeeded.
				Logger.throwing(e);
			}
		}

        //side to side
		private void orbit(Object stateInfo)
		{
		    int y = this.Location.Y;
		    int x = this.Location.X + orbitXDir;
			// Once x would pass the radius, x reverses direction and the step moves along y
			// instead. In the same way, y reverses once it would pass the radius.
			if(Math.Abs(x)>orbitRadius)
			{
			    orbitXDir=-orbitXDir;
			    x = this.Location.X;
			    y = this.Location.Y + orbitYDir;
			    if(Math.Abs(y)>orbitRadius)
			    {
		        	orbitYDir = -orbitYDir;
		        	y = this.Location.Y + orbitYDir;
			    }
			}
			this.Location = new Point(x, y);
		}
        /// <summary>
        /// One-shot handler. It disables its timer first so that initCompleted is set only once per
        /// start.
        /// </summary>
        private void timerInit_Tick(object sender, EventArgs e)
        {
            timerInit.Enabled = false;
            initCompleted = true;
        }
        /// <summary>
        /// Runs on the UI thread through the WinForms timer, whose interval is 1200000 ms, that is
        /// 20 minutes.
        /// </summary>
        private void timerOrbit_Tick(object sender, EventArgs e)
        {
            try
            {
                int y = this.Location.Y;
                int x = this.Location.X + orbitXDir;
                // Example: with radius 10, an X step of 2 and location (9,0), x becomes 11, which
                // is more than 10. The X step turns to -2, x stays 9, and y moves by the Y step.
                if (Math.Abs(x) > orbitRadius)
                {
                    orbitXDir = -orbitXDir;
                    x = this.Location.X;
                    y = this.Location.Y + orbitYDir;
                    if (Math.Abs(y) > orbitRadius)
                    {
                        orbitYDir = -orbitYDir;
                        y = this.Location.Y + orbitYDir;
                    }
                }
                this.Location = new Point(x, y);
            }
            catch (Exception ex)
            {
                Logger.severe("[LAYOUT]orbit error:" + ex.Message);
            }
        }

		/// <summary>
		/// Turns one layout zone into a SlideShow placed in control pixels. It returns null for a
		/// zone without a name or with bad coordinates.
		/// </summary>
		private SlideShow getSlideShow(LayoutZoneInfor layoutZoneInfor)
		{
		    try
		    {
                // A null zone or an empty name skips creation, and the method returns null.
                if (layoutZoneInfor != null && !string.IsNullOrEmpty(layoutZoneInfor.ZoneName))
                {
                    // CheckMarquee may rename the playlist file on disk and change the path that
                    // is used.
                    String newPlaylistPath = settings_path + layoutZoneInfor.ZoneName + ".xml";
                    newPlaylistPath = CheckMarquee(newPlaylistPath);
                    
                    int cornerradius = 0;
                    // A missing, unparsable or negative corner radius falls back to 0.
                    if(string.IsNullOrEmpty(layoutZoneInfor.ZoneCornerRadius))
                    {
                        cornerradius = 0;
                    }
                    else
                    {
                        try
                        {
                            // A parse failure is swallowed here and leaves the radius at 0.
                            cornerradius = int.Parse(layoutZoneInfor.ZoneCornerRadius);
                        }
                        catch{}
                    }
                    
                    if(cornerradius < 0)
                    {
                        cornerradius = 0;
                    }
                                      
                    // Zone coordinates are scaled into control pixels and truncated. A non-numeric
                    // coordinate throws, is logged, and drops the zone by returning null.
                    SlideShow show=new SlideShow(newPlaylistPath, layoutZoneInfor.ZoneName, layoutZoneInfor.ZoneType, (int)(int.Parse(layoutZoneInfor.ZoneX) * WidthScale), (int)(int.Parse(layoutZoneInfor.ZoneY) * HeightScale), 
                            (int)(int.Parse(layoutZoneInfor.ZoneWidth) * WidthScale), (int)(int.Parse(layoutZoneInfor.ZoneHeight) * HeightScale), cornerradius, layoutZoneInfor.ZoneDisplay, player);
                    // The new SlideShow is not yet added to Controls. layoutShows does that
                    // according to its flags.
                    return show;
                }
            }catch(Exception ex){
                Logger.severe("[LAYOUT]getSlideShow error:" + ex.Message);
            }
            return null;
		}
		
		
        /// <summary>
        /// This normalises the playlist file name between the "maruqee" and "marquee" spellings,
        /// keeping one file under "marquee". An existing destination file is never overwritten; the
        /// file under the other spelling is deleted in either case.
        /// </summary>
        public static string CheckMarquee(string playlistPath)
        {
            try
            {
                // An empty or null path returns an empty string, so getSlideShow would create the
                // show with an empty playlist path.
                if (string.IsNullOrEmpty(playlistPath))
                    return "";

                // A "maruqee" path always returns the "marquee" spelling, whether or not any file
                // exists.
                if (playlistPath.Contains("maruqee"))
                {
                    // Replace changes every occurrence in the full path, including any folder name
                    // that contains the misspelling.
                    string desName = playlistPath.Replace("maruqee", "marquee");
                    if (System.IO.File.Exists(playlistPath))
                    {
                        // The file is copied before the delete, so the content survives if the
                        // delete fails.
                        if (!System.IO.File.Exists(desName))
                            System.IO.File.Copy(playlistPath, desName);
                        FileUtil.DeleteFile(playlistPath);
                    }
                    return desName;
                }
                else if (playlistPath.Contains("marquee"))
                {
                    // This looks for a leftover file under the misspelled name next to the
                    // correctly spelled path.
                    string desName = playlistPath.Replace("marquee", "maruqee");
                    if (System.IO.File.Exists(desName))
                    {
                        if (!System.IO.File.Exists(playlistPath))
                            System.IO.File.Copy(desName, playlistPath);
                        // The leftover file is removed even when the correctly spelled file
                        // already existed and was kept.
                        FileUtil.DeleteFile(desName);
                    }
                    return playlistPath;
                }
                else
                    return playlistPath;
            }
            catch (Exception ex)
            {
                // On any file error the path is returned unchanged, so the caller still gets a
                // usable name.
                Logger.severe("[LayoutManager]CheckMarquee error: " + ex.Message);
                return playlistPath;
            }
        }
        /// <summary>
        /// Puts ss on top and stops and hides the other regular zones. It returns false without
        /// changing anything if a fullscreen alert is already playing, but only for a non-alert
        /// caller.
        /// </summary>
        public bool stopShows(SlideShow ss)
        {
            // Used when one zone goes fullscreen. Exceptions are logged and reported as false,
            // like the refusal case.
            try
            {
                // isFullscreen is set before the alert check, so an early return still leaves it
                // true.
                isFullscreen = true;
                
                // Zero means a regular caller. Any non-zero alert flag takes the alert branch
                // below.
                if(ss.AlertLayerFlag == 0)
                {
                    if(AlertFullscreenLayerIsPlaying())
                        return false;
                        
                    ss.BringToFront();
                    // The interactive event layer stays above the fullscreen zone, but only while
                    // it is visible and playing.
                    if(eventLayerShow != null && eventLayerShow != ss && eventLayerShow.isPlayingInteractive && eventLayerShow.Visible)
                        eventLayerShow.BringToFront();
                        
                    // The menu layer is raised after the event layer and so ends above it.
                    if(menuLayerShow != null && menuLayerShow != ss && menuLayerShow.Visible)
                        menuLayerShow.BringToFront();
                        
                    Logger.finer("[LAYOUT]stopShows beginning");
                    // stopSlide(false) is called on every other regular zone, including the slave
                    // zone, which is in showList.
                    foreach (SlideShow show in showList)
                    {                     
                        if(show != ss)
                        {
                           show.stopSlide(false);
                           // While the startup alert holds the screen, the stopped zones keep
                           // their visibility, and startShows shows them again later.
                           if(!justStartAlertLayer)
                           {
                               show.Visible = false;
                           }
                        }
                    }
                    
                    // Active trigger layers are raised above the fullscreen zone, menu and event
                    // layers. The alert layers raised next still go above them.
                    if (TriggerLayers != null && TriggerLayers.Count > 0)
                    {
                        foreach (SlideShow ssTrigger in TriggerLayers)
                        {
                            if(ssTrigger != null && ssTrigger != ss && ssTrigger.Visible && ssTrigger.currentTriggerInfo != null)
                            {
                                ssTrigger.BringToFront();
                            }
                        }
                    }
                    
                    // Alert layers that are playing, plus a timed text overlay, must end up above
                    // everything raised before this point.
                    BringAlertLayerTopMost();
                }
                else
                {
                    // When an alert takes the screen, the interactive and menu layers and any
                    // active triggers are stopped and hidden, not merely covered.
                    ss.BringToFront();
                    
                    // The player's event timeout is stopped before the event layer, so the timeout
                    // cannot fire for a layer that is already hidden.
                    if(eventLayerShow != null && eventLayerShow != ss && eventLayerShow.isPlayingInteractive)
                    {
                        player.StopEventTimeOutTimer();
                        eventLayerShow.stop();
                        eventLayerShow.isPlayingInteractive = false;
                        eventLayerShow.Visible = false;
                    }
                    
                    // The menu is stopped and hidden whenever an alert takes over, regardless of
                    // whether it was visible.
                    if(menuLayerShow != null && menuLayerShow != ss)
                    {
                        menuLayerShow.stop();
                        menuLayerShow.Visible = false;
                    }
                    
                    Logger.finer("[LAYOUT]stopShows beginning");
                    // Regular zones are stopped the same way as in the non-alert branch.
                    foreach (SlideShow show in showList)
                    {                     
                        if(show != ss)
                        {
                           show.stopSlide(false);
                           if(!justStartAlertLayer)
                           {
                               show.Visible = false;
                           }
                        }
                    }
                    
                    if (TriggerLayers != null && TriggerLayers.Count > 0)
                    {
                        foreach (SlideShow ssTrigger in TriggerLayers)
                        {
                            // Unlike the non-alert branch, this does not exclude ss, so an alert
                            // that is itself a visible trigger layer would be stopped too.
                            if(ssTrigger != null && ssTrigger.Visible && ssTrigger.currentTriggerInfo != null)
                            {
                                ssTrigger.stop();
                                ssTrigger.Visible = false;
                            }
                        }
                    }
                    
                }
                // True means the zones were rearranged for ss. Callers use false to know that a
                // fullscreen alert refused the request.
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutManager]stopShows error: " + ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Reverses stopShows. isFullscreen is cleared first, so the !isFullscreen checks in the
        /// loops below always pass.
        /// </summary>
        public void startShows(SlideShow ss)
        {
            // Any exception is logged and ends the restore partway, leaving the remaining layers
            // in their stopped state.
            try
            {
                isFullscreen = false;
                // This is the first exit from a fullscreen alert that ran at startup. Zones that
                // were never started get play instead of startSlide.
                if(justStartAlertLayer)
                {
                    justStartAlertLayer = false;
                    // Each regular zone is made visible and started fresh here, since layoutShows
                    // never played them.
                    foreach (SlideShow show in showList)
                    {
                        // The layer named by StopLayer stays stopped until StartLayer clears the
                        // name.
                        if(!isFullscreen && show.Name != triggerStopLayerName)
                        {
                            show.Visible = true;
                            show.play(false);
                        }
                    }
                    
                    // The event layer is restored only when a menu layer exists, matching the
                    // menu-driven setup in layoutShows.
                    if (menuLayerShow != null)
                    {
                             menuLayerShow.Visible = true;
                             menuLayerShow.BringToFront();
                             menuLayerShow.play(false);
                    
                             if (eventLayerShow != null)
                             {
                                 eventLayerShow.Visible = true;
                                 eventLayerShow.BringToFront();
                                 eventLayerShow.play(false);
                             }
                    }
                }
                else
                {          
                    Logger.finer("[LAYOUT]startShows beginning");
                    // Restores every regular zone except ss and the layer blocked by StopLayer.
                    // Each zone is raised in list order to rebuild the stacking.
                    foreach (SlideShow show in showList)
                    {
                        if(show != null && !isFullscreen && show.Name != triggerStopLayerName)
                        {
                            if(show != ss)
                            {
                               show.Visible = true;
                               show.BringToFront();
                               // startSlide receives the zone that was fullscreen, which tells the
                               // resumed zone what it is returning from.
                               show.startSlide(ss);
                            }
                            else
                            {
                               // ss is only raised and not restarted, because it kept playing
                               // while fullscreen.
                               show.BringToFront();
                            }
                               
                        }
                    }
                    
                    //MASK
                    if(isMask && !isFullscreen)
                    {
                        foreach (SlideShow show in showList)
                        {
                            // With a mask, the zone named "background" is raised above the other
                            // zones.
                            if(show.getName().Equals("background"))
                            {
                                show.BringToFront();
                                break;
                            }
                        }
                    }
                    
                    // The event layer goes back on top when it was the fullscreen zone or is still
                    // showing interactive content.
                    if(eventLayerShow == ss || (eventLayerShow != null && eventLayerShow.Visible && eventLayerShow.isPlayingInteractive))
                        eventLayerShow.BringToFront();
                        
                    // The menu is always made visible again here, even if it was hidden before the
                    // fullscreen started.
                    if (menuLayerShow != null)
                    {
                        menuLayerShow.Visible = true;
                        menuLayerShow.BringToFront();
                        
                        // The menu and event layers only restart when the caller was an alert
                        // layer, because only alerts stop them.
                        if(ss.AlertLayerFlag != 0)
                        {
                            menuLayerShow.startSlide(ss);
                        }
                        
                        if(eventLayerShow != null)
                        {
                             eventLayerShow.Visible = true;
                             eventLayerShow.BringToFront();
                             if(ss.AlertLayerFlag != 0)
                             {
                                 eventLayerShow.play(false);
                             }
                        }
                    }
                    
                    // Triggers are raised after the menu, and ss is raised even when it has no
                    // current trigger.
                    if (TriggerLayers != null && TriggerLayers.Count > 0)
                    {
                        foreach (SlideShow ssTrigger in TriggerLayers)
                        {
                            if(ssTrigger == ss || (ssTrigger != null && ssTrigger.Visible && ssTrigger.currentTriggerInfo != null))
                            {
                                ssTrigger.BringToFront();
                            }
                        }
                    }
                    
                    // Playing alerts and a timed text overlay are raised last, so nothing restored
                    // above can cover them.
                    BringAlertLayerTopMost();
                }
            }    
            catch (Exception ex)
            {
                Logger.severe("[LayoutManager]startShows error: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Configured extended-zone values are used first. If either dimension is zero, the zone
        /// falls back to the full width from the top down to the lowest footer position.
        /// </summary>
        private void getExtendedZone(XmlNodeList list)
		{
		    // Any exception clears all four values, which makes the extended rectangle empty at
		    // position 0,0.
		    try
		    {
		        // The config values are read first, and the footer fallback below only runs when
		        // one dimension is still zero.
		        getExtendedZoneFromConfig(list);
		        if(extended_zone_height == 0 || extended_zone_width == 0)
		            getExtendedZoneFromFooter();
		    }catch(Exception ex)
		    {
				Logger.severe("[LAYOUT]Setup Extended Zone error: "+ex.Message);	
				extended_zone_height = 0;
		        extended_zone_width = 0;
		        extended_zone_x = 0;
		        extended_zone_y = 0;
		    }
		}
		
		/// <summary>
		/// Reads the four extended-zone values from name-attributed elements of list.
		/// </summary>
		private void getExtendedZoneFromConfig(XmlNodeList list)
		{
		    try
		    {
		        // All four values are reset first, so a missing element leaves its value at 0.
		        extended_zone_height = 0;
		        extended_zone_width = 0;
		        extended_zone_x = 0;
		        extended_zone_y = 0;
		        XmlElement ele;
                // The element whose name attribute equals the key is looked up, and its inner text
                // must be a plain integer.
                ele = XMLUtil.getElementByAttribute("name", "extended_zone_width", list);
                if (ele != null)
                {
                    // A non-numeric value throws, and the catch below then clears all four values,
                    // including those already read.
                    extended_zone_width = int.Parse(ele.InnerText);
                }
                ele = XMLUtil.getElementByAttribute("name", "extended_zone_height", list);
                if (ele != null)
                {
                    extended_zone_height = int.Parse(ele.InnerText);
                }
                ele = XMLUtil.getElementByAttribute("name", "extended_zone_x", list);
                if (ele != null)
                {
                    extended_zone_x = int.Parse(ele.InnerText);
                }
                ele = XMLUtil.getElementByAttribute("name", "extended_zone_y", list);
                if (ele != null)
                {
                    extended_zone_y = int.Parse(ele.InnerText);
                }
                
                Logger.info("[LAYOUT]Setup Extended Zone:  width=" + extended_zone_width + " height=" + extended_zone_height + " x=" + extended_zone_x + " y=" + extended_zone_y); 
            }catch(Exception ex)
		    {
				Logger.severe("[LAYOUT]Setup Extended Zone error: "+ex.Message);	
				extended_zone_height = 0;
		        extended_zone_width = 0;
		        extended_zone_x = 0;
		        extended_zone_y = 0;
		    }
		}
		
		/// <summary>
		/// The fallback spans the full control width from the top edge.
		/// </summary>
		private void getExtendedZoneFromFooter()
		{
		    try
		    {
		        // minimum_footer_y equals the control height unless something lowered it after
		        // layoutShows, so by default the whole control is covered.
		        extended_zone_height = minimum_footer_y;
		        extended_zone_width = this.Width;
		        extended_zone_x = 0;
		        extended_zone_y = 0;
		    }catch(Exception ex)
		    {
				Logger.severe("[LAYOUT]Setup Extended Zone error: "+ex.Message);
				extended_zone_height = 0;
		        extended_zone_width = 0;
		        extended_zone_x = 0;
		        extended_zone_y = 0;	
		    }
		}
		
		/// <summary>
		/// Collects the regular zones, other than ss, whose rectangles lie within the extended
		/// rectangle.
		/// </summary>
		private void getExtendedOverShows(SlideShow ss)
		{
		    try
		    {
		        // A fresh list is made before the loop, so an exception partway leaves a partial
		        // list rather than the previous one.
		        ExtendedOverZones = new ArrayList();
		        foreach (SlideShow show in showList)
                {
                    // Only zones lying completely inside the extended rectangle are covered. A
                    // zone that only partly overlaps it keeps playing.
                    if(show != ss && (show.showHeight+show.showY) <= (extended_zone_height+extended_zone_y) && (show.showWidth+show.showX) <= (extended_zone_width+extended_zone_x) && show.showX >= extended_zone_x && show.showY >= extended_zone_y)
                    {
                        ExtendedOverZones.Add(show);
                    }
                }
		    }catch(Exception ex)
		    {
				Logger.severe("[LAYOUT]Get shows covered by Extended Zone error: "+ex.Message);	
		    }
		}
        
        /// <summary>
        /// Like stopShows, but it stops only the zones that the extended zone covers.
        /// </summary>
        public bool stopShowsByExtendedZone(SlideShow ss)
        {
            // The extended counterpart of stopShows. It has no separate alert branch, so the menu,
            // event and trigger layers are only raised, never stopped.
            try
            {
                isFullscreen = true;
                
                // The fullscreen-alert check applies to every caller here, alert layers included,
                // and the method returns false if it fails.
                if(AlertFullscreenLayerIsPlaying())
                    return false;
                    
                Logger.finer("[LAYOUT]stopShows by extended beginning");
                // The covered set is recomputed on every call from the current extended rectangle
                // and zone positions.
                getExtendedOverShows(ss);
                if(ExtendedOverZones != null)
                {
                    foreach (SlideShow show in ExtendedOverZones)
                    {                     
                        if(show != ss)
                        {
                           show.stopSlide(false);
                           if(!justStartAlertLayer)
                           {
                               show.Visible = false;
                           }
                        }
                    }
                }
                
                // ss is raised after the covered zones are hidden, and then the overlay layers are
                // raised above it.
                ss.BringToFront();

                if(eventLayerShow != null && eventLayerShow != ss && eventLayerShow.isPlayingInteractive && eventLayerShow.Visible)
                    eventLayerShow.BringToFront();
                    
                if(menuLayerShow != null && menuLayerShow != ss && menuLayerShow.Visible)
                    menuLayerShow.BringToFront();
                    
                if (TriggerLayers != null && TriggerLayers.Count > 0)
                {
                    foreach (SlideShow ssTrigger in TriggerLayers)
                    {
                        if(ssTrigger != null && ssTrigger != ss && ssTrigger.Visible && ssTrigger.currentTriggerInfo != null)
                        {
                            ssTrigger.BringToFront();
                        }
                    }
                }
                
                // As in stopShows, playing alerts end up above everything raised before.
                BringAlertLayerTopMost();
                return true;
            }
            catch(Exception ex)
            {
                Logger.severe("[LayoutManager]stopShows error: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Restores only the zones that the extended zone covers. Unlike startShows, it has no
        /// startup-alert branch and does not handle the mask background.
        /// </summary>
        public void startShowsByExtendedZone(SlideShow ss)
        {
            try
            {
                isFullscreen = false;
                Logger.finer("[LAYOUT]startShows beginning");
                // The set is recomputed, not taken from the stop call, so zones moved in between
                // are judged by their current bounds.
                getExtendedOverShows(ss);
                if(ExtendedOverZones != null)
                {
                    foreach (SlideShow show in ExtendedOverZones)
                    {
                        if(show != null && !isFullscreen && show.Name != triggerStopLayerName)
                        {
                            if(show != ss)
                            {
                               show.Visible = true;
                               show.BringToFront();
                               show.startSlide(ss);
                            }
                            else
                            {
                               show.BringToFront();
                            }
                               
                        }
                    }
                }
                
                if(eventLayerShow == ss || (eventLayerShow != null && eventLayerShow.Visible && eventLayerShow.isPlayingInteractive))
                    eventLayerShow.BringToFront();
                    
                if (menuLayerShow != null)
                {
                    menuLayerShow.Visible = true;
                    menuLayerShow.BringToFront();
                    
                    // As in startShows, the menu and event layers only restart when the caller is
                    // an alert layer.
                    if(ss.AlertLayerFlag != 0)
                    {
                        menuLayerShow.startSlide(ss);
                    }
                    
                    if(eventLayerShow != null)
                    {
                         eventLayerShow.Visible = true;
                         eventLayerShow.BringToFront();
                         if(ss.AlertLayerFlag != 0)
                         {
                             eventLayerShow.play(false);
                         }
                    }
                }
                
                if (TriggerLayers != null && TriggerLayers.Count > 0)
                {
                    foreach (SlideShow ssTrigger in TriggerLayers)
                    {
                        if(ssTrigger == ss || (ssTrigger != null && ssTrigger.Visible && ssTrigger.currentTriggerInfo != null))
                        {
                            ssTrigger.BringToFront();
                        }
                    }
                }
                
                BringAlertLayerTopMost();
            }    
            catch (Exception ex)
            {
                Logger.severe("[LayoutManager]startShows error: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Sends variables to the first regular zone whose name matches exactly, including case. No
        /// match does nothing.
        /// </summary>
        public void externalShows(string slideName, string variables)
        {
            try
            {
                foreach (SlideShow show in showList)
                {
                    if (show.Name == slideName)
                    {
                        show.FlashAs3Slide(variables);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutManager]externalShows error: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Looks for a regular zone flagged as a trigger-input template and stops at the first one
        /// found.
        /// </summary>
        public void triggerInput(string trigger_input)
        {
            try
            {
                foreach (SlideShow show in showList)
                {
                    if (show.TrggerInputTemplateFlag)
                    {
                        // trigger_input is inserted into the quoted pair without escaping. Only
                        // the first zone with the template flag receives it.
                        show.FlashAs3Slide("\"trigger_input\":\"" + trigger_input + "\"");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[LayoutManager]triggerInput error: " + ex.Message);
            }
        }
        /// <summary>
        /// A fullscreen alert is one whose flag is 2 or -2 and that is playing. The first such
        /// alert ends the search.
        /// </summary>
        public bool AlertFullscreenLayerIsPlaying()
        {
            try
            {
                if (AlertLayers != null)
                {
                    foreach (SlideShow ss in AlertLayers)
                    {
                        // Alert flags of 2 and -2 both count as fullscreen alerts.
                        if (ss != null && Math.Abs(ss.AlertLayerFlag) == 2 && ss.alertLayerIsPlaying)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            
            return false;
        }
        
        /// <summary>
        /// True if any alert layer is playing, whatever its flag.
        /// </summary>
        public bool AlertLayerIsPlaying()
        {
            try
            {
                if (AlertLayers != null)
                {
                    foreach (SlideShow ss in AlertLayers)
                    {
                        if (ss != null && ss.alertLayerIsPlaying)
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            
            return false;
        }
        
        /// <summary>
        /// When AlertLayers is null, the foreach throws, the catch ends the method, and the text
        /// overlay is not raised either.
        /// </summary>
        public void BringAlertLayerTopMost()
        {
            try
            {
                // Alerts are raised in list order, so the last playing alert in the layout ends on
                // top.
                foreach (SlideShow ss in AlertLayers)
                {
                    if (ss != null && ss.alertLayerIsPlaying)
                    {
                        ss.BringToFront();
                    }
                }
                    
                // The text overlay goes above alerts only while its timer is running.
                if(textLabel.Visible && timerTextOverlay.Enabled)
                    textLabel.BringToFront();
            }
            catch { }
        }
        
        /// <summary>
        /// Makes the event layer visible, raises and plays it, then puts any playing alert back
        /// above it.
        /// </summary>
        public void ShowEventLayer()
        {
            if(eventLayerShow != null)
            {
                 eventLayerShow.Visible = true;
                 eventLayerShow.BringToFront();
                 eventLayerShow.play(false);
                 BringAlertLayerTopMost();
            }
        }
        
        /// <summary>
        /// The content ID is passed to the event layer unchanged. Without an event layer, the call
        /// does nothing.
        /// </summary>
        public void PlayInteractiveContent(string content_id)
        {
            try
            {   
                if(eventLayerShow != null)
                {
                    eventLayerShow.PlayInteractiveSlide(content_id);
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Without a menu, the event layer is hidden, sent back, and taken out of fullscreen and
        /// extended mode before it stops.
        /// </summary>
        public void StopEventLayer()
        {
            if(eventLayerShow != null)
            {
                // With a menu present, the event layer moves on to the next slide instead of being
                // torn down.
                if(menuLayerShow == null)
                {
                    eventLayerShow.isPlayingInteractive = false;
                    eventLayerShow.Visible=false;
                    eventLayerShow.SendToBack();
                    eventLayerShow.exitFullscreen();
                    eventLayerShow.exitExtended();
                    eventLayerShow.stop();
                }
                else
                {
                    // Passing null to nextSlide advances the event layer without naming a source
                    // zone.
                    eventLayerShow.nextSlide(null);
                }
            }
        }
        
        /// <summary>
        /// The menu plays with true, where every other layer in this file is started with false.
        /// </summary>
        public void ShowMenuLayer()
        {
            if(menuLayerShow != null)
            {
                 menuLayerShow.Visible = true;
                 menuLayerShow.BringToFront();
                 menuLayerShow.play(true);
                 
                 ShowEventLayer();
            }
        }
        
        /// <summary>
        /// The menu is hidden and sent back before stopSlide(true), so it stops while out of view.
        /// </summary>
        public void StopMenuLayer()
        {
            if(menuLayerShow != null)
            {
                menuLayerShow.Visible=false;
                menuLayerShow.SendToBack();
                menuLayerShow.stopSlide(true);
            } 
        }
        
        /// <summary>
        /// A null or empty content ID is ignored, so the slave zone keeps its regular playlist.
        /// </summary>
        public void ShowSlaveLayer(string slave_content_id)
        {
            if(slaveLayerShow != null && !string.IsNullOrEmpty(slave_content_id))
            {
                slaveLayerShow.PlaySlaveSlide(slave_content_id);
            }
        }

        /// <summary>
        /// StopSlaveSlide ends the slave content, and start then resumes the zone's normal
        /// playback.
        /// </summary>
        public void StopSlaveLayer()
        {
            if(slaveLayerShow != null)
            {
                slaveLayerShow.StopSlaveSlide();
                slaveLayerShow.start();
            }
        }
        /// <summary>
        /// Plays the slave content, and falls back to the zone's regular playback when
        /// PlaySlaveSlide returns false.
        /// </summary>
        public void StopAndPlayerSlaveLayer(string slave_content_id)
        {
            if(slaveLayerShow != null && !slaveLayerShow.PlaySlaveSlide(slave_content_id))
            {
                slaveLayerShow.StopSlaveSlide();
                slaveLayerShow.start();
            }
        }
        /// <summary>
        /// This overload always targets the hidden layer. Its layer_name becomes the first
        /// TriggerInfo argument, and no close button or caller name is given.
        /// </summary>
        public void ShowTriggerLayer(string layer_name, string tag, int loop, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int trigger_override)
        {
            if (hiddenLayerShow != null)
            {
                hiddenLayerShow.PlayNewTrigger(new TriggerInfo(layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, ""), false, "", "");
            }
        }
        
        /// <summary>
        /// Picks the trigger layer by exact, case-sensitive name or defaults to index 0.
        /// stop_layer_name, not the trigger layer's name, goes into TriggerInfo.
        /// </summary>
        public void ShowTriggerLayer(string trigger_layer_name, string stop_layer_name, string tag, int loop, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int trigger_override, bool showCloseButton, string closeButtonPath, string callFromLayerName)
        {
            if (TriggerLayers != null && TriggerLayers.Count > 0)
            {
                // An empty layer name targets the first trigger layer, which is the hidden layer
                // when one exists.
                if (string.IsNullOrEmpty(trigger_layer_name))
                {
                    ((SlideShow)TriggerLayers[0]).PlayNewTrigger(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, ""), showCloseButton, closeButtonPath, callFromLayerName);
                }
                else
                {
                    foreach (SlideShow ss in TriggerLayers)
                    {
                        // Only the first layer with this exact name receives the trigger. If no
                        // name matches, nothing plays.
                        if (trigger_layer_name == ss.Name)
                        {
                            ss.PlayNewTrigger(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, ""), showCloseButton, closeButtonPath, callFromLayerName);
                            break;
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// Same selection as ShowTriggerLayer, with contentIDList passed into TriggerInfo as its
        /// last argument.
        /// </summary>
        public void ShowTriggerLayerByContentID(string trigger_layer_name, string stop_layer_name, string tag, int loop, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int trigger_override, string contentIDList, bool showCloseButton, string closeButtonPath, string callFromLayerName)
        {
            if (TriggerLayers != null && TriggerLayers.Count > 0)
            {
                if (string.IsNullOrEmpty(trigger_layer_name))
                {
                    ((SlideShow)TriggerLayers[0]).PlayNewTrigger(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, contentIDList), showCloseButton, closeButtonPath, callFromLayerName);
                }
                else
                {
                    foreach (SlideShow ss in TriggerLayers)
                    {
                        if (trigger_layer_name == ss.Name)
                        {
                            ss.PlayNewTrigger(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, contentIDList), showCloseButton, closeButtonPath, callFromLayerName);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same selection again, but it calls PlayNewTriggerWithCloseButton with the close button's
        /// size and position.
        /// </summary>
        public void ShowTriggerLayerByContentID(string trigger_layer_name, string stop_layer_name, string tag, int loop, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int trigger_override, string contentIDList, bool showCloseButton, string closeButtonPath, int width, int height, int x, int y, string callFromLayerName)
        {
            if (TriggerLayers != null && TriggerLayers.Count > 0)
            {
                if (string.IsNullOrEmpty(trigger_layer_name))
                {
                    ((SlideShow)TriggerLayers[0]).PlayNewTriggerWithCloseButton(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, contentIDList), showCloseButton, closeButtonPath, width, height, x, y, callFromLayerName);
                }
                else
                {
                    foreach (SlideShow ss in TriggerLayers)
                    {
                        if (trigger_layer_name == ss.Name)
                        {
                            ss.PlayNewTriggerWithCloseButton(new TriggerInfo(stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, contentIDList), showCloseButton, closeButtonPath, width, height, x, y, callFromLayerName);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Shorthand that plays without a close button, with an empty button path and an empty
        /// caller name.
        /// </summary>
        public void ShowTriggerLayer(string trigger_layer_name, string stop_layer_name, string tag, int loop, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int trigger_override)
        {
            ShowTriggerLayer(trigger_layer_name, stop_layer_name, tag, loop, text, vertical_alignment, alignment, font, font_color, background_color, trigger_override, false, "", "");
        }
        
        /// <summary>
        /// Ends a trigger on one layer. A layer without a current trigger is stopped outright
        /// whatever the option.
        /// </summary>
        public void StopTriggerLayer(SlideShow trigger_layer, int option)
        {
            if (trigger_layer != null)
            {
                if (trigger_layer.currentTriggerInfo != null)
                {
                    // Option 0 stops at once. Option 1 asks the layer to stop when the trigger
                    // next allows it. Any other value lets the trigger finish its current loop as
                    // the last one.
                    if (option == 0) trigger_layer.StopTrigger();
                    else if (option == 1)
                    {
                        // Clearing the queued last and next triggers ensures that nothing follows
                        // when the layer honours needStop.
                        trigger_layer.lastTiggerInfo = null;
                        trigger_layer.nextTiggerInfo = null;
                        trigger_layer.needStop = true;
                    }
                    else
                    {
                        // The queued triggers are cleared here too, so once the final loop
                        // finishes nothing else is queued.
                        trigger_layer.lastTiggerInfo = null;
                        trigger_layer.nextTiggerInfo = null;
                        // Example: with Loop 3, CurrentLoop is set to 2, so the current pass is
                        // the final one.
                        trigger_layer.currentTriggerInfo.CurrentLoop = trigger_layer.currentTriggerInfo.Loop - 1;
                    }
                }
                else trigger_layer.StopTrigger();
            }
        }
        
        /// <summary>
        /// Name of the regular zone that start methods must not restart. Empty means none is
        /// blocked.
        /// </summary>
        private string triggerStopLayerName = "";
        /// <summary>
        /// Stops the first regular zone whose name matches, ignoring case, after taking it out of
        /// fullscreen and extended mode.
        /// </summary>
        public void StopLayer(string layer_name)
        {
            try
            {
                if (!string.IsNullOrEmpty(layer_name))
                {
                    // The name is stored even if no zone matches, and startShows keeps skipping
                    // that name until StartLayer runs.
                    triggerStopLayerName = layer_name;
                    foreach (SlideShow ss in showList)
                    {
                        if (ss.getName().ToLower().Equals(layer_name.ToLower()))
                        {
                            ss.exitFullscreen();
                            ss.exitExtended();
                            ss.stop();
                            break;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Any non-null name, even an empty one, clears the block set by StopLayer. Only a matching
        /// zone, compared without case, is started.
        /// </summary>
        public void StartLayer(string layer_name)
        {
            try
            {
                if(layer_name != null)
                {
                    triggerStopLayerName = "";
                    foreach (SlideShow ss in showList)
                    {
                        if (ss.getName().ToLower().Equals(layer_name.ToLower()))
                        {
                            ss.start();
                            break;
                        }
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Concatenates the information string of each trigger layer in list order, and returns an
        /// empty string when there are none.
        /// </summary>
        public string GetTriggerLayers()
        {
            try
            {
                if (TriggerLayers == null || TriggerLayers.Count == 0)
                    return "";
                
                string informations = ""; 
                foreach (SlideShow layer in TriggerLayers)
                    informations += layer.getImformation();
                    
                return informations;   
            }
            catch(Exception ex)
            {
                Logger.severe("[LayoutManager]GetTriggerLayers error: " + ex.Message);
                // On failure the exception message itself is returned in place of the information
                // string.
                return ex.Message;
            }
        }
        
        /// <summary>
        /// Passes variables to a layer by exact name. The event layer is checked first, then the
        /// menu layer, then the regular zones.
        /// </summary>
        public void TriggerCallFromLayer(string layerName, string variables)
        {
            try
            {
                if (eventLayerShow != null && eventLayerShow.getName() == layerName)
                {
                    eventLayerShow.FlashCallFunction(variables);
                    return;
                }
                else if (menuLayerShow != null && menuLayerShow.getName() == layerName)
                {
                    menuLayerShow.FlashCallFunction(variables);
                    return;
                }
                else
                {
                    foreach (SlideShow ss in showList)
                    {
                        if (ss != null && ss.getName() == layerName)
                        {
                            ss.FlashCallFunction(variables);
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.severe("[LayoutManager]TriggerCallFromLayer error: " + ex.Message);
            }
        }
        
        /// <summary>
        /// One-shot: it disables its timer and hides the shared label when the overlay duration
        /// ends.
        /// </summary>
        private void timerTextOverlay_Tick(object sender, EventArgs e)
        {
            if (timerTextOverlay != null)
            {
                timerTextOverlay.Enabled = false;
            }
            if (textLabel != null)
            {
            	textLabel.Visible = false;
            }
        }

		/// <summary>
		/// Shows a timed text overlay, either on the shared label or inside the regular zone named
		/// by layer_name.
		/// </summary>
		public void ShowTextOverlay(string layer_name, string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color, int duration)
		{
		    try
		    {
		        // Any earlier overlay is hidden first, so a new overlay always replaces the old
		        // one.
		        HideTextOverlay();
		        // The timer is stopped again here, because HideTextOverlay only stops it when the
		        // previous overlay used the shared label.
		        timerTextOverlay.Enabled = false;
	    		textOverlayInfo = new TextOverlayInfo(layer_name, text, vertical_alignment, alignment, font, font_color, background_color, duration);
	    		
				// Text without a value or with a negative font size shows nothing. The old overlay
				// stays hidden in that case.
				if (textOverlayInfo != null && !string.IsNullOrEmpty(textOverlayInfo.CurrentTextInfo.Text) && textOverlayInfo.CurrentTextInfo.Font >= 0)
				{
		            // An overlay without a layer name goes on the shared label across the whole
		            // control.
		            if (string.IsNullOrEmpty(textOverlayInfo.LayerName))
	                {
				        textLabel.AutoSize = false;
	                    textLabel.Text = textOverlayInfo.CurrentTextInfo.Text;
				        textLabel.ForeColor = textOverlayInfo.CurrentTextInfo.FontColor;
				        textLabel.BackColor = textOverlayInfo.CurrentTextInfo.BackgroundColor;
	                    // Font here is the point size for Verdana, and it replaces the 36-point
	                    // default from the constructor.
	                    textLabel.Font = new Font("Verdana", textOverlayInfo.CurrentTextInfo.Font,FontStyle.Regular, GraphicsUnit.Point,((System.Byte)(0)));
	                    Size size = TextRenderer.MeasureText(textLabel.Text, textLabel.Font);
	                    // Five pixels are added to the measured height. SetTextLabelPosition
	                    // recalculates it, adding the same margin for each line.
	                    textLabel.Height = size.Height+5;
	                    textLabelAlignment=textOverlayInfo.CurrentTextInfo.Alignment;
	                    textLabelVerticalAlignment=textOverlayInfo.CurrentTextInfo.VerticalAlignment;
	                    // Positioning runs after the font and text are set, because it measures
	                    // the text with them.
	                    SetTextLabelPosition();
                        textLabel.Visible=true;
                        // Duration is in seconds. A duration of 0 or less makes the Interval
                        // assignment throw, and the catch below swallows it after the label has
                        // been shown.
                        timerTextOverlay.Interval = textOverlayInfo.Duration*1000;
                        timerTextOverlay.Enabled = true;
	                }
	                else
	                {
	                    // The shared label is hidden so that only the named zone shows the
	                    // overlay.
	                    textLabel.Visible = false;
	                    foreach (SlideShow show in showList)
	                    {
	                        // A named overlay goes to the first visible, non-hidden zone with that
	                        // name, ignoring case.
	                        if (show.getName().ToLower().Equals(layer_name.ToLower()) && show.Visible && !show.HiddenBasedFlag)
	                        {
	                            show.ShowTextOverlay(textOverlayInfo);
	                            break;
	                        }
	                    }
	                }
				}
            }catch{}
		}
		
		/// <summary>
		/// Undoes the last overlay where it was shown. Before any overlay has been shown, it does
		/// nothing.
		/// </summary>
		public void HideTextOverlay()
		{
            if (textOverlayInfo != null)
            {
                if (string.IsNullOrEmpty(textOverlayInfo.LayerName))
                {
                    if(timerTextOverlay != null)
                    {
                        timerTextOverlay.Enabled = false;
                    }
                    
                    if (textLabel != null)
                    {
                        textLabel.Visible = false;
                    }
                }
                else
                {
                    // The named zone is found by case-insensitive name, even if it is no longer
                    // visible.
                    foreach (SlideShow show in showList)
                    {
                        if (show.getName().ToLower().Equals(textOverlayInfo.LayerName.ToLower()))
                        {
                            show.HideTextOverlay();
                            break;
                        }
                    }
                }
            } 
		}
		
		/// <summary>
		/// Sizes and places the shared label from the alignment codes, then raises it above the
		/// zones.
		/// </summary>
		public void SetTextLabelPosition()
		{
		    Size size = TextRenderer.MeasureText(textLabel.Text, textLabel.Font);
		    
		    // When the measured text is wider than this control, the label is stretched to full
		    // width and grown by one text line per multiple of the width, capped at the control
		    // height. Example: text 2500 px wide on a 936 px control gives 2500/936 = 2, plus 1,
		    // so 3 lines of height+5 each.
		    if(size.Width > this.Width)
            {
                // Integer division truncates before the +1, so an exact multiple still gets an
                // extra line. A width of 1872 on a 936 control yields 3 lines, not 2.
                int lineNumber = size.Width/this.Width+1;
                int textHeight = size.Height+5;
                int height = textHeight*lineNumber;
                if(height>this.Height)
                {
                    height = this.Height;
                }
                textLabel.Height = height;
			    textLabel.Width=this.Width;

			    // Vertical code 1 centres the label and code 2 puts it at the bottom. Any other
			    // code puts it at the top.
			    if(textLabelVerticalAlignment==1)
			    {
				    textLabel.Location = new System.Drawing.Point(0, (this.Height-textLabel.Height)/2);
			    }
			    else if(textLabelVerticalAlignment==2)
			    {
				    textLabel.Location =  new System.Drawing.Point(0, this.Height-textLabel.Height);
			    }
			    else
			    {
				    textLabel.Location = new System.Drawing.Point(0, 0);
			    }

			    // In the multi-line case the label spans the full width, so horizontal alignment
			    // is applied through TextAlign rather than the label's position.
			    if (textLabelAlignment == 1)
			    {
				    textLabel.TextAlign = ContentAlignment.MiddleCenter;
			    }
			    else if (textLabelAlignment == 2)
			    {
				    textLabel.TextAlign = ContentAlignment.MiddleRight;
			    }
			    else
			    {
				    textLabel.TextAlign = ContentAlignment.MiddleLeft;
			    }

			}
			else
			{
			    // The text fits on one line, so the label takes its natural width and only its
			    // position carries the horizontal alignment. TextAlign is left unchanged from any
			    // earlier multi-line call.
			    textLabel.Width = size.Width;
			    textLabel.Height = size.Height+5;
			    if(textLabelVerticalAlignment==1)
			    {
				    textLabel.Location = new System.Drawing.Point(0, (this.Height-textLabel.Height)/2);
			    }
			    else if(textLabelVerticalAlignment==2)
			    {
				    textLabel.Location= new System.Drawing.Point(0, this.Height-textLabel.Height);
			    }
			    else
			    {
				    textLabel.Location = new System.Drawing.Point(0, 0);
			    }

			    if (textLabelAlignment == 1)
			    {
				    // Centre alignment places the label at half the spare width. A 300 px label on
				    // a 936 px control lands at x = 318.
				    textLabel.Location = new System.Drawing.Point((this.Width - textLabel.Width)/2,textLabel.Location.Y);
			    }
			    else if (textLabelAlignment == 2)
			    {
				    textLabel.Location = new System.Drawing.Point(this.Width - textLabel.Width, textLabel.Location.Y);
			    }
			}
			// The label is raised last. BringAlertLayerTopMost may later raise it again above the
			// alerts while its timer runs.
			textLabel.BringToFront();
		}
		
		/// <summary>
		/// Advances every zone in slideShows: the regular zones and the slave zone, but no alert,
		/// trigger, menu or event layer.
		/// </summary>
		public void forward()
		{
			IDictionaryEnumerator enumerator = slideShows.GetEnumerator();
		    while ( enumerator.MoveNext() )
			{
			    ((SlideShow)enumerator.Value).forward();
			}
		}
		
		/// <summary>
		/// Steps every zone in slideShows back, in the same unspecified table order as forward.
		/// </summary>
		public void back()
		{
		    IDictionaryEnumerator enumerator = slideShows.GetEnumerator();
		    while ( enumerator.MoveNext() )
			{
			    ((SlideShow)enumerator.Value).back();
			}
		}
		
		/// <summary>
		/// Steps one named layer forward or back. Any exception, for example while the lists are
		/// still null, is swallowed.
		/// </summary>
		public void controlPlaySlideShow(string showName,bool next)
		{
		    try
		    {
		        // Lookup order is regular zones, then visible trigger layers, then playing alert
		        // layers.
		        SlideShow show=(SlideShow)slideShows[showName];
		        
		        if(show == null)
                {
                    foreach(SlideShow ss in TriggerLayers)
                    {
                        if(ss != null && ss.Name.Equals(showName) && ss.Visible)
                        {
                            show = ss;
                            break;
                        }
                    }                
                }

                if(show == null)
                {
                    foreach(SlideShow ss in AlertLayers)
                    {
                        if(ss != null && ss.Name.Equals(showName) && ss.alertLayerIsPlaying)
                        {
                            show = ss;
                            break;
                        }
                    }                
                }

                if(show != null)
                {
                    if(next)
                    {
                        show.forward();
                    }
                    else
                    {
                        show.back();
                    }
                }
		    }catch{}
		}
		
		public void TriggerPlayerByContent(string showName,string contentID)
		{
		    try
		    {
		        // Same lookup order as controlPlaySlideShow, then a visible event layer and a
		        // visible menu layer, before TriggerContent is sent.
		        SlideShow show=(SlideShow)slideShows[showName];
		        
		        if(show == null)
                {
                    foreach(SlideShow ss in TriggerLayers)
                    {
                        if(ss != null && ss.Name.Equals(showName) && ss.Visible)
                        {
                            show = ss;
                            break;
                        }
                    }                
                }

                if(show == null)
                {
                    foreach(SlideShow ss in AlertLayers)
                    {
                        if(ss != null && ss.Name.Equals(showName) && ss.alertLayerIsPlaying)
                        {
                            show = ss;
                            break;
                        }
                    }                
                }
                
                if(show == null)
                {
                    if(eventLayerShow != null && eventLayerShow.Name.Equals(showName) && eventLayerShow.Visible)
                    {
                        show = eventLayerShow;
                    }
                }
                
                if(show == null)
                {
                    if(menuLayerShow != null && menuLayerShow.Name.Equals(showName) && menuLayerShow.Visible)
                    {
                        show = menuLayerShow;
                    }
                }

                if(show != null)
                {
                    show.TriggerContent(contentID);
                }
		    }catch{}
		}
		
		/// <summary>
		/// Steps the main zone: action 0 moves it forward, 1 moves it back, and any other value is
		/// ignored.
		/// </summary>
		public void TriggerMainZone(int action)
        {
            try
            {
                if(showList == null || showList.Count==0)
                    return;
                
                // The starting area of 1 means a zone must have an area of at least 2 pixels to be
                // chosen.
                int mainWidth = 1;
                int mainHeight = 1;
                SlideShow mainLayer = null;
                foreach (SlideShow show in showList)
                {
                    // The main zone is the largest non-background zone by area. Because the
                    // comparison is strict, the first of several equal-area zones wins.
                    if(show.Name != "background" && show.showWidth*show.showHeight>mainWidth*mainHeight)
                    {
                        mainLayer = show;
                        mainWidth = show.showWidth;
                        mainHeight = show.showHeight;
                    }
                }
                if(mainLayer != null)
                {
                    if(action == 0)
                    {
                        mainLayer.forward();
                    }else if(action == 1)
                    {
                        mainLayer.back();
                    }
                }
            }catch{}
        }
		
		/// <summary>
		/// Reloads one layer's playlist from the standard path. The first match in the order alert,
		/// event, menu, trigger, regular is updated.
		/// </summary>
		public void updateSlideShow(string showName)
		{   
		    String newPlaylistPath = settings_path+ showName + ".xml";
			if(AlertLayers != null)
			{
	            foreach(SlideShow show in AlertLayers)
	            {
		            if(show != null && show.Name.Equals(showName))
		            {
		                Logger.info("[LayoutManager]update alert layer received " + showName);
		                show.update(newPlaylistPath);
		                return;
		            }
			    }
			}
			
            if(eventLayerShow != null && eventLayerShow.Name.Equals(showName))
            {
                Logger.info("[LayoutManager]update event layer received " + showName);
                eventLayerShow.update(newPlaylistPath);
                return;
            }
            
            if(menuLayerShow != null && menuLayerShow.Name.Equals(showName))
            {
                Logger.info("[LayoutManager]update menu layer received " + showName);
                menuLayerShow.update(newPlaylistPath);
                return;
            }
            
			if(TriggerLayers != null && TriggerLayers.Count > 0)
			{
	            foreach(SlideShow show in TriggerLayers)
	            {
		            if(show != null && show.Name.Equals(showName))
		            {
		                Logger.info("[LayoutManager]update trigger layer received " + showName);
		                show.update(newPlaylistPath);
		                return;
		            }
			    }
			}
			
			{
			    // An unknown name reaches this point, finds nothing, and the method ends without
			    // logging.
			    SlideShow show=(SlideShow)slideShows[showName];
			    if(show != null)
			    {
			        Logger.info("[LayoutManager]update regular layer received " + showName);
			        show.update(newPlaylistPath);
			    }
			}
		}
		
		/// <summary>
		/// The channel buttons forward to one helper, with true for plus and false for minus.
		/// </summary>
		public void TVChannelPlus()
        {
            fowardTVChannel(true);
        }

        public void TVChannelMinus()
        {
            fowardTVChannel(false);
        }

        private void fowardTVChannel(bool plus)
        {
        }

        public void setTVChannel(int ch)
        {
        }
        
        /// <summary>
        /// Returns the remaining time of the slide that matters most on screen. A larger active
        /// trigger beats the main zone, and 0 means nothing qualifies.
        /// </summary>
        public int getAvtiveContentRemainingTime()
        {
            int remainingTime = 0;
            int mainWidth = 1;
            int mainHeight = 1;
            // A visible trigger's slide takes precedence, but only if its remaining time is
            // positive. Its area also raises the bar the main zone must beat.
            if (TriggerLayers != null && TriggerLayers.Count > 0)
            {
                //trigger layer
                foreach (SlideShow show in TriggerLayers)
                {
                    // Trigger layers compete by area, and the largest active trigger with a
                    // current slide sets the remaining time.
                    if(show != null && show.currentTriggerInfo != null && show.currentSlide != null && show.showWidth*show.showHeight>mainWidth*mainHeight)
                    {
                        mainWidth = show.showWidth;
                        mainHeight = show.showHeight;
                        remainingTime = show.currentSlide.getRemainingTime();
                    }
                }
                if(remainingTime > 0)
                {
                    return remainingTime;
                }
            }
            
            {
                SlideShow mainLayer = null;
                foreach (SlideShow show in showList)
                {
                    // A regular zone now has to be larger than the largest trigger seen above. If
                    // a trigger was found but had no time left, that bar stays raised.
                    if(show.Name != "background" && show.showWidth*show.showHeight>mainWidth*mainHeight)
                    {
                        mainLayer = show;
                        mainWidth = show.showWidth;
                        mainHeight = show.showHeight;
                    }
                }
                if(mainLayer != null && mainLayer.currentSlide != null)
                {
                    return mainLayer.currentSlide.getRemainingTime();
                }
                else
                {
                    return 0;  
                }
            }
        }

        /// <summary>
        /// Returns the name of the largest non-background regular zone, or an empty string when
        /// there is none.
        /// </summary>
        public string getMainZone()
        {
            if(showList == null || showList.Count==0)
                return "";
            
            int mainWidth = 1;
            int mainHeight = 1;
            SlideShow mainLayer = null;
            foreach (SlideShow show in showList)
            {
                if(show.Name != "background" && show.showWidth*show.showHeight>mainWidth*mainHeight)
                {
                    mainLayer = show;
                    mainWidth = show.showWidth;
                    mainHeight = show.showHeight;
                }
            }
            if(mainLayer != null)
            {
                return mainLayer.Name;
            }
            return "";
        }

        /// <summary>
        /// Builds an XML-like string of the control size followed by every layer's information
        /// string.
        /// </summary>
        public string getLayout()
        { 
            // The attribute name is written as "wdith", and readers of this string match on that
            // spelling.
            String layoutStr = "<screen wdith=\"" + this.Width + "\" height=\"" + this.Height + "\" >";
            string informations = "";
            
            try
            {
                // Order of the information strings: alerts, menu, event, triggers, then regular
                // zones.
                if (AlertLayers != null && AlertLayers.Count > 0)
                    foreach (SlideShow layer in AlertLayers)
                        informations += layer.getImformation();
                        
                if (menuLayerShow != null)
                    informations += menuLayerShow.getImformation();
                        
                if (eventLayerShow != null)
                    informations += eventLayerShow.getImformation();
                        
                if (TriggerLayers != null)
                    foreach (SlideShow layer in TriggerLayers)
                        informations += layer.getImformation();
                
                foreach (SlideShow layer in showList)
                    informations += layer.getImformation();
             
            }catch{
                // A failure replaces everything gathered so far with a fixed error text inside the
                // screen element.
                informations = "Get slideShows error";
            }
            layoutStr += informations;
            layoutStr += "</screen>";
            
            return layoutStr;
        }

        /// <summary>
        /// Example output for two zones: "main||12||ticker||transition", where "transition" marks a
        /// zone that has no current slide.
        /// </summary>
        public string getStatus()
        {
            System.Text.StringBuilder status = new System.Text.StringBuilder();
            if (slideShows != null)
            {
                IDictionaryEnumerator enumerator = slideShows.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    SlideShow show = (SlideShow)enumerator.Value;
                    status.Append(show.getName() + "||");
                    Slide slide = show.getCurrentSlide();
                    if (slide == null)
                    {
                        status.Append("transition");
                    }
                    else
                    {
                        status.Append(slide.getID());
                    }
                    status.Append("||");
                }
                // This removes the trailing "||" separator.
                if (status.Length > 2)
                {
                    status.Length = status.Length-2;
                }
            }
            return status.ToString();
        }

        /// <summary>
        /// Builds a comma-separated list of current slide IDs. The order is trigger layers, regular
        /// zones with the main zone first, then alerts, menu and event.
        /// </summary>
        public string getSlideShowCurrentSlotID()
        {
            string slotsID = "";
            try
            {
                if (TriggerLayers != null)
                {
                    foreach (SlideShow show in TriggerLayers)
                    {
                        Slide ss = show.getCurrentSlide();
                        if (ss != null)
                            slotsID += ss.getID() + ",";
                    }
                }

                // Example: zones B then A, with A the main zone and slides 7 and 5. B adds "7,",
                // then A is prepended, giving "5,7,".
                string mainZone = getMainZone();
                string layoutSlotsID = "";
                foreach (SlideShow show in showList)
                {
                    Slide ss = show.getCurrentSlide();
                    if (ss != null)
                    {
                        // The main zone's slide ID is moved to the front of the regular-zone IDs.
                        if (show.Name != mainZone)
                            layoutSlotsID += ss.getID() + ",";
                        else
                            layoutSlotsID = ss.getID() + "," + layoutSlotsID;
                    }
                }

                slotsID += layoutSlotsID;

                if (AlertLayers != null && AlertLayers.Count > 0)
                {
                    foreach (SlideShow show in AlertLayers)
                    {
                        Slide ss = show.getCurrentSlide();
                        if (ss != null)
                            slotsID += ss.getID() + ",";
                    }
                }

                if (menuLayerShow != null)
                {
                    Slide ss = menuLayerShow.getCurrentSlide();
                    if (ss != null)
                        slotsID += ss.getID() + ",";
                }

                if (eventLayerShow != null)
                {
                    Slide ss = eventLayerShow.getCurrentSlide();
                    if (ss != null)
                        slotsID += ss.getID() + ",";
                }

                // This removes the trailing comma. A lone one-character ID is also kept as is.
                if (slotsID.Length > 1)
                    slotsID = slotsID.Remove(slotsID.Length - 1);

            }
            catch (Exception ex)
            {
                Logger.severe("[Layout]Get active content ids error: " + ex.Message);
                slotsID = "";
            }
            return slotsID;
        }

        /// <summary>
        /// Wraps each regular zone's state string in one sstate element. On failure the element
        /// holds an error text instead.
        /// </summary>
        public string getSlideShowStates()
        {
            string infos = "<sstate>";
            string info = "";
            try
            {
                foreach (SlideShow layer in showList)
                    info += layer.getState();
            }
            catch
            {
                info = "Get slideShows states error";
            }
            infos += info;
            infos += "</sstate>";
            return infos;
        }
        
        /// <summary>
        /// Loads the image at bp into drawBitmap. A missing file leaves drawBitmap null after the
        /// old copy is disposed.
        /// </summary>
        private void DrawBitmap(string bp)
	    {
	        try
	        {
	            if (drawBitmap != null)
                {
                    drawBitmap.Dispose();
                    drawBitmap = null;
                }
                if(File.Exists(bp))
                {
                    // Image.FromFile keeps the file locked until img is disposed, so the image is
                    // copied into a separate bitmap.
                    Image img = Image.FromFile(bp);
                    // The target bitmap uses the default 32-bit ARGB format, so the transparent
                    // clear below keeps unpainted areas transparent.
                    drawBitmap = new Bitmap(img.Width, img.Height);
                    if (img != null)
                    {
                        Graphics canvas = Graphics.FromImage(drawBitmap);
                        canvas.Clear(System.Drawing.Color.Transparent);
                        Rectangle rect = new Rectangle(0, 0, img.Width, img.Height);
				        canvas.DrawImage(img, rect, rect, GraphicsUnit.Pixel);
				        canvas.Dispose();
				        img.Dispose();
                    }
                    else
                    {
                        drawBitmap.Dispose();
                    }
                }
            }catch{}
	    }
	    
	    /// <summary>
	    /// Builds a Region from the pixels of Picture, one row at a time. Any failure returns null.
	    /// TransparentColor is not read; the blue threshold alone decides.
	    /// </summary>
	    private Region BmpRgn(Bitmap Picture,Color TransparentColor)
        {
            try
            {
                int x,y;
		        int width = Picture.Width;
		        int height = Picture.Height;
		        Region returnRegion = new Region();
		        returnRegion.MakeEmpty();
		        Rectangle rectPart = new Rectangle();
				rectPart.Height = 1;
				int leftPoint = 0;
				int rightPoint = 0;
				// Builds a region row by row out of one-pixel-high runs whose blue channel is 50
				// or more. Pixels with blue below 50 are treated as outside the shape.
				for (y = 0; y < height; y++)
				{
					bool notInTheRegion = true;
					leftPoint = 0;
					//search right point of rectangle section and origin of new rectangle section  
					for (x = 0; x < width; x++)
					{
						Color transColor=Picture.GetPixel(x,y);
						// Only the blue channel is tested. A pixel with red or green but blue
						// below 50 counts as transparent.
						int transColorInt = int.Parse(transColor.B.ToString());
						// A run closes on the first excluded pixel or at the last column. Its
						// width ends before x, so the last column of a row that runs to the edge
						// is never included.
						if(transColorInt < 50 || x == (width-1))
						{
							// in the end of the current row lets do the last checkout
							if(!notInTheRegion)
							{
								rectPart.Width = x - rectPart.X;
								returnRegion.Union(rectPart);
							}
						}
						else
						{
							if (notInTheRegion)
							{
								rectPart.X = x;
								rectPart.Y = y;
							}	

						}
						// This records whether the current pixel is outside, so the next pixel
						// knows whether it starts a new run.
						notInTheRegion = transColorInt < 50;
					}
				}
				return returnRegion;
	        }catch
	        {
	            return null;
	        }
	    }
	    
	    /// <summary>
	    /// Replaces any running recurring-time checker with a new one bound to this manager.
	    /// </summary>
	    private void startCheckRecurringTime()
		{
		    try
            {
                // Any running checker is disposed before a new one starts, so each layout pass
                // runs only one.
                stopCheckRecurringTime();
                checkRecurringTime = new theads.CheckRecurringTime(this);
                checkRecurringTime.start();    
            }catch(Exception ex){
                Logger.severe("[LayoutManager]startCheckRecurringTime error: " + ex.Message);
		    }    
		}
		
		/// <summary>
		/// Disposes the checker and clears the field, so a second call does nothing.
		/// </summary>
		private void stopCheckRecurringTime()
		{
			try
		    {
		        if(checkRecurringTime != null)
		        {
		            checkRecurringTime.Dispose();
                    checkRecurringTime = null;
		        }
		    }catch(Exception ex){
                Logger.severe("[LayoutManager]stopCheckRecurringTime error: " + ex.Message);
		    }    
		}

		/// <summary>
		/// Regular zones, alerts, event, menu and trigger layers are removed and disposed
		/// separately. The slave zone sits in slideShows and is disposed with the regular zones.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
		    // The checker is stopped first so that it cannot act on layers that are being
		    // disposed.
		    stopCheckRecurringTime();
		    if (slideShows != null)
		    {
		        IDictionaryEnumerator enumerator = slideShows.GetEnumerator();

		        while ( enumerator.MoveNext() )
			    {
			        SlideShow show=(SlideShow) enumerator.Value;
			        if(show != null)
			        {
					    this.Controls.Remove(show);
					    Logger.finer("[LAYOUT]Dispose show: " + show.Name);
					    show.Dispose();
			        }
			    }
		    }
			
			if(AlertLayers != null)
			{
                foreach(SlideShow show in AlertLayers)
                {
                    if(show != null)
                    {
						this.Controls.Remove(show);
						Logger.finer("[LAYOUT]Dispose show: " + show.Name);
						show.Dispose();
                    }
                }
                // The alert and trigger lists are cleared and set to null, but slideShows and
                // showList keep references to zones that are already disposed.
                AlertLayers.Clear();
                AlertLayers = null;
			}
			
			if(eventLayerShow != null)
			{
				this.Controls.Remove(eventLayerShow);
				eventLayerShow.Dispose();
			}
			
			if(menuLayerShow != null)
			{
				this.Controls.Remove(menuLayerShow);
				menuLayerShow.Dispose();
			}
			
			if(TriggerLayers != null)
			{
                foreach(SlideShow show in TriggerLayers)
                {
                    if(show != null)
                    {
						this.Controls.Remove(show);
						Logger.finer("[LAYOUT]Dispose show: " + show.Name);
						show.Dispose();
                    }
                }
                TriggerLayers.Clear();
                TriggerLayers = null;
			}
            
            // The WinForms timers are disabled before components.Dispose releases them, so no tick
            // reaches a half-disposed control.
            if(timerOrbit != null)
            {
                timerOrbit.Enabled = false;
            }
            
            if(timerTextOverlay != null)
            {
                timerTextOverlay.Enabled = false;
            }
            
	        if(disposing && (components != null))
			{
				components.Dispose();
			}
			// The base dispose runs last, after every zone this class created has been removed and
			// disposed.
			base.Dispose(disposing);
		}
#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.timerTextOverlay = new System.Windows.Forms.Timer(this.components);
            this.timerOrbit = new System.Windows.Forms.Timer(this.components);
            this.timerInit = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerTextOverlay
            // 
            this.timerTextOverlay.Tick += new System.EventHandler(this.timerTextOverlay_Tick);
            // 
            // timerOrbit
            // 
            this.timerOrbit.Interval = 1200000;
            this.timerOrbit.Tick += new System.EventHandler(this.timerOrbit_Tick);
            // 
            // timerInit
            // 
            this.timerInit.Interval = 2000;
            this.timerInit.Tick += new System.EventHandler(this.timerInit_Tick);
            // 
            // LayoutManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "LayoutManager";
            this.Size = new System.Drawing.Size(175, 188);
            this.ResumeLayout(false);

		}
        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Duration timer for the shared text label. ShowTextOverlay sets its interval to seconds
        /// times 1000.
        /// </summary>
        private System.Windows.Forms.Timer timerTextOverlay;
        /// <summary>
        /// Orbit step timer with an interval of 20 minutes, set in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Timer timerOrbit;
        /// <summary>
        /// Two-second one-shot timer that sets initCompleted after each layout pass.
        /// </summary>
        private System.Windows.Forms.Timer timerInit;
    }
}
