using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using com.bramero.logging;
using com.bramero.objects;
using com.bramero.playControls;
using com.bramero.slides;

namespace com.bramero
{
	/// <summary>
	/// One zone of the layout. It reads the zone's playlist, makes each content into a slide
	/// through SlideFactory, and plays the valid ones in turn, each for its duration, showing
	/// their files through FormControls (image, flash, browser, ppt, external_exe) or
	/// VideoControl (video, vlc). The zone type marks alert, event, menu, hidden, trigger and slave
	/// layers.
	/// </summary>
	public class SlideShow : UserControl
	{
		private Player player;
		private string playlistPath;
		private string zoneType;
		private string display;
		private int corner;

		public int showX;
		public int showY;
		public int showWidth;
		public int showHeight;

		/// <summary>Content ids in playlist order.</summary>
		public ArrayList SlideList = new ArrayList();
		/// <summary>Content id to Slide.</summary>
		public Hashtable AllSlides = new Hashtable();
		public Slide currentSlide;
		private int currentIndex = -1;
		public bool justOneSlide;

		public int AlertLayerFlag;
		public bool EventBasedFlag;
		public bool MenuBasedFlag;
		public bool HiddenBasedFlag;
		public bool TriggerBasedFlag;
		public bool SlaveBasedFlag;
		public bool TrggerInputTemplateFlag;
		public bool isPlayingInteractive;
		public bool alertLayerIsPlaying;

		public TriggerInfo currentTriggerInfo;
		public TriggerInfo lastTiggerInfo;
		public TriggerInfo nextTiggerInfo;
		public bool needStop;

		private FormControls formControls;
		private VideoControl videoControl;
		private Timer slideTimer;
		private Label textLabel;
		private Timer textTimer;
		private bool isFullscreen;
		private bool stopped = true;

		private DelegateSingleThreadedCheckRecurringTime delegateCheckRecurringTime;

		public SlideShow(string playlistPath, string name, string zoneType, int x, int y, int w, int h, int corner, string display, Player player)
		{
			this.player = player;
			this.playlistPath = playlistPath;
			this.Name = name;
			this.zoneType = zoneType == null ? "" : zoneType.ToLower();
			this.display = display;
			this.corner = corner;
			showX = x;
			showY = y;
			showWidth = w;
			showHeight = h;
			Location = new Point(x, y);
			Size = new Size(w, h);
			BackColor = Color.Transparent;

			switch (this.zoneType)
			{
				case "alert": case "alert_footer": AlertLayerFlag = 1; break;
				case "alert_fullscreen": AlertLayerFlag = 2; break;
				case "alert_remote_footer": AlertLayerFlag = -1; break;
				case "alert_remote": case "alert_remote_fullscreen": AlertLayerFlag = -2; break;
				case "event": EventBasedFlag = true; break;
				case "menu": MenuBasedFlag = true; break;
				case "hidden": HiddenBasedFlag = true; break;
				case "trigger": TriggerBasedFlag = true; break;
				case "slave": SlaveBasedFlag = true; break;
			}
			if (corner > 0)
			{
				System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
				int d = corner * 2;
				path.AddArc(0, 0, d, d, 180, 90);
				path.AddArc(w - d, 0, d, d, 270, 90);
				path.AddArc(w - d, h - d, d, d, 0, 90);
				path.AddArc(0, h - d, d, d, 90, 90);
				path.CloseFigure();
				Region = new Region(path);
			}

			delegateCheckRecurringTime = new DelegateSingleThreadedCheckRecurringTime(singleThreadedCheckRecurringTime);
			slideTimer = new Timer();
			slideTimer.Tick += new EventHandler(slideTimer_Tick);
			textTimer = new Timer();
			textTimer.Tick += new EventHandler(textTimer_Tick);

			formControls = new FormControls(player);
			formControls.Dock = DockStyle.Fill;
			Controls.Add(formControls);

			textLabel = new Label();
			textLabel.Visible = false;
			Controls.Add(textLabel);

			loadPlaylist(playlistPath);
		}

		public string getName()
		{
			return Name;
		}

		/// <summary>
		/// Makes a slide of each content of the playlist. Contents that SlideFactory can't make
		/// are skipped and logged; a missing or unreadable playlist leaves the zone empty.
		/// </summary>
		private void loadPlaylist(string path)
		{
			SlideList = new ArrayList();
			AllSlides = new Hashtable();
			TrggerInputTemplateFlag = false;
			try
			{
				if (!File.Exists(path))
				{
					Logger.warning("[SlideShow]" + Name + ": playlist not found: " + path);
					return;
				}
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Load(path);
				int n = 0;
				foreach (XmlNode node in xml.GetElementsByTagName("content"))
				{
					XmlElement content = (XmlElement)node;
					n++;
					string status = content.GetAttribute("status");
					if (status == "draft" || status == "pending")
						continue;
					Slide slide = SlideFactory.createSlide(content, showWidth, showHeight, player, this);
					string id = content.GetAttribute("id");
					if (slide == null)
					{
						Logger.warning("[SlideShow]" + Name + ": content " + id + " skipped, no slide for template_type=" + content.GetAttribute("template_type"));
						continue;
					}
					if (string.IsNullOrEmpty(id) || AllSlides.ContainsKey(id))
					{
						id = id + "#" + n;
					}
					SlideList.Add(id);
					AllSlides[id] = slide;
					if (slide.BadSlide || slide.getDuration() <= 0)
					{
						Logger.warning("[SlideShow]" + Name + ": content " + id + " (" + slide.GetType().Name + ") has no file to play or no duration, it is skipped");
					}
					if (content.GetAttribute("template").Contains("trigger_input"))
					{
						TrggerInputTemplateFlag = true;
					}
				}
				Logger.info("[SlideShow]" + Name + ": " + SlideList.Count + " slides from " + path);
			}
			catch (Exception e)
			{
				Logger.severe("[SlideShow]" + Name + " load playlist error: " + e.Message);
			}
			justOneSlide = SlideList.Count == 1;
		}

		#region Playing

		/// <summary>
		/// Starts the zone at its first valid slide; LayoutManager passes true for the menu
		/// layer, which starts the same way. Trigger and hidden layers wait for a trigger.
		/// </summary>
		public void play(bool menuLayer)
		{
			stopped = false;
			currentIndex = -1;
			if (TriggerBasedFlag || HiddenBasedFlag)
			{
				if (currentTriggerInfo == null)
					return;
			}
			nextSlide(null);
		}

		public void start()
		{
			Visible = true;
			play(false);
		}

		/// <summary>
		/// Stops the current slide and the timer; the zone stays where it is.
		/// </summary>
		public void stopSlide(bool hide)
		{
			slideTimer.Enabled = false;
			stopCurrentSlide();
			stopped = true;
			if (hide)
			{
				Visible = false;
			}
		}

		/// <summary>
		/// Goes on after a stopSlide, from the slide after the one that was stopped.
		/// </summary>
		public void startSlide(SlideShow caller)
		{
			stopped = false;
			nextSlide(null);
		}

		public void stop()
		{
			slideTimer.Enabled = false;
			stopCurrentSlide();
			currentSlide = null;
			currentIndex = -1;
			stopped = true;
			alertLayerIsPlaying = false;
		}

		public void forward()
		{
			if (!stopped)
				nextSlide(null);
		}

		public void back()
		{
			if (stopped || SlideList.Count == 0)
				return;
			int count = SlideList.Count;
			for (int i = 1; i <= count; i++)
			{
				int index = ((currentIndex - i) % count + count) % count;
				Slide slide = (Slide)AllSlides[SlideList[index]];
				if (isValidSlide(slide, 0, "", ""))
				{
					playSlideAt(index);
					return;
				}
			}
		}

		private void slideTimer_Tick(object sender, EventArgs e)
		{
			slideTimer.Enabled = false;
			nextSlide(currentSlide);
		}

		/// <summary>
		/// Plays the next valid slide after the current one, round the playlist. With none, the
		/// zone stays empty and looks again a second later.
		/// </summary>
		public void nextSlide(Slide from)
		{
			slideTimer.Enabled = false;
			if (stopped)
				return;
			if (currentTriggerInfo != null && needStop)
			{
				StopTrigger();
				return;
			}
			int count = SlideList.Count;
			int start = currentIndex;
			for (int i = 1; i <= count; i++)
			{
				int index = start < 0 ? i - 1 : (start + i) % count;
				Slide slide = (Slide)AllSlides[SlideList[index]];
				if (currentTriggerInfo == null ? isValidSlide(slide, 0, "", "") : isValidSlide(slide, 0, currentTriggerInfo.Tag, currentTriggerInfo.ContentIDList))
				{
					if (currentTriggerInfo != null && !countTriggerLoop(index))
						return;
					if (playSlideAt(index))
						return;
				}
			}
			stopCurrentSlide();
			currentSlide = null;
			if (AlertLayerFlag != 0 && alertLayerIsPlaying)
			{
				alertLayerIsPlaying = false;
				SendToBack();
				if (isFullscreen)
					exitFullscreen();
				else if (Math.Abs(AlertLayerFlag) == 2 && getLayoutManager() != null)
					getLayoutManager().startShows(this);
			}
			if (currentTriggerInfo != null)
			{
				StopTrigger();
				return;
			}
			slideTimer.Interval = 1000;
			slideTimer.Enabled = true;
		}

		/// <summary>
		/// Counts the trigger's passes: a pass ends when the first slide it played comes round
		/// again. Returns false when the last pass has ended and the trigger stops.
		/// </summary>
		private bool countTriggerLoop(int index)
		{
			if (currentTriggerInfo.FirstSlotIndex == -2)
			{
				currentTriggerInfo.FirstSlotIndex = index;
			}
			else if (index == currentTriggerInfo.FirstSlotIndex)
			{
				currentTriggerInfo.CurrentLoop++;
				if (currentTriggerInfo.Loop > 0 && currentTriggerInfo.CurrentLoop >= currentTriggerInfo.Loop)
				{
					StopTrigger();
					return false;
				}
			}
			currentTriggerInfo.CurrentSlotIndex = index;
			return true;
		}

		private bool playSlideAt(int index)
		{
			Slide slide = (Slide)AllSlides[SlideList[index]];
			stopCurrentSlide();
			currentIndex = index;
			currentSlide = slide;
			// A slide picks its file in init, which may find it gone: it is checked again after.
			slide.initSlide();
			if (!isValidSlide(slide, 0, "", ""))
			{
				Logger.warning("[SlideShow]" + Name + ": content " + SlideList[index] + " has nothing to play now, skipped");
				currentSlide = null;
				return false;
			}
			int slideDuration = slide.getDuration();

			if (slide.FullscreenFlag)
				enterFullscreen();
			else if (isFullscreen)
				exitFullscreen();

			bool ok = slide.playSlide(slideDuration);
			if (!ok)
			{
				Logger.warning("[SlideShow]" + Name + ": content " + SlideList[index] + " could not play, skipped");
				currentSlide = null;
				return false;
			}
			Logger.playback("[SlideShow]" + Name + ": play content " + SlideList[index] + " (" + slide.GetType().Name + ") for " + slideDuration + " ms");
			if (AlertLayerFlag != 0 && !alertLayerIsPlaying)
			{
				alertLayerIsPlaying = true;
				Visible = true;
				BringToFront();
				if (Math.Abs(AlertLayerFlag) == 2 && !slide.FullscreenFlag && getLayoutManager() != null)
					getLayoutManager().stopShows(this);
			}
			if (!justOneSlide || currentTriggerInfo != null || AlertLayerFlag != 0)
			{
				slideTimer.Interval = Math.Max(slideDuration, 1);
				slideTimer.Enabled = true;
			}
			return true;
		}

		private void stopCurrentSlide()
		{
			if (currentSlide != null)
			{
				try
				{
					currentSlide.stopSlide();
				}
				catch (Exception e)
				{
					Logger.severe("[SlideShow]" + Name + " stop slide error: " + e.Message);
				}
			}
		}

		/// <summary>
		/// A slide is valid when it has a duration, is not bad, and now (plus offset ms) lies
		/// in its start/end window and its recurrence rule; with a content id list, or else a
		/// tag (matched against the content's desc), it must also match them.
		/// </summary>
		public bool isValidSlide(Slide slide, int offset, string tag, string contentIDList)
		{
			if (slide == null || slide.BadSlide || slide.getDuration() <= 0)
				return false;
			DateTime now = DateTime.Now.AddMilliseconds(offset);
			if (now < slide.getStartTime() || now >= slide.getEndTime())
				return false;
			if (new theads.CheckRecurringTime(null).checkRrule(slide, now) < 0)
				return false;
			if (!string.IsNullOrEmpty(contentIDList))
			{
				if (Array.IndexOf(contentIDList.Split(','), slide.getID()) < 0)
					return false;
			}
			else if (!string.IsNullOrEmpty(tag) && slide.Name != tag)
			{
				return false;
			}
			return true;
		}

		public Slide getNextValidSlide(int from)
		{
			for (int i = from; i < SlideList.Count; i++)
			{
				Slide slide = (Slide)AllSlides[SlideList[i]];
				if (isValidSlide(slide, 0, "", ""))
					return slide;
			}
			return null;
		}

		public Slide getCurrentSlide()
		{
			return currentSlide;
		}

		/// <summary>
		/// Reloads the playlist and plays it from the start.
		/// </summary>
		public void update(string newPlaylistPath)
		{
			bool wasStopped = stopped;
			stop();
			playlistPath = newPlaylistPath;
			loadPlaylist(playlistPath);
			if (!wasStopped)
				play(false);
		}

		/// <summary>
		/// Called from CheckRecurringTime's timer thread; the work runs on the UI thread.
		/// Update plays the slide whose window starts now; Delete moves on from the current
		/// slide, whose window has closed.
		/// </summary>
		public void CheckRecurringTime(CheckRecurring_TimeNeedToUpdate type, string slideID)
		{
			try
			{
				if (InvokeRequired)
					BeginInvoke(delegateCheckRecurringTime, new object[] { (int)type, slideID });
				else
					singleThreadedCheckRecurringTime((int)type, slideID);
			}
			catch (Exception e)
			{
				Logger.severe("[SlideShow]CheckRecurringTime error: " + e.Message);
			}
		}

		private void singleThreadedCheckRecurringTime(int type, string slideID)
		{
			if (stopped)
				return;
			if (type == (int)CheckRecurring_TimeNeedToUpdate.Update)
			{
				int index = SlideList.IndexOf(slideID);
				if (index >= 0 && AllSlides[slideID] != currentSlide)
				{
					Logger.info("[SlideShow]" + Name + ": scheduled content " + slideID + " starts");
					playSlideAt(index);
				}
			}
			else
			{
				Logger.info("[SlideShow]" + Name + ": current content is out of its schedule");
				nextSlide(currentSlide);
			}
		}

		#endregion

		#region Files

		public bool playFile(string type, ArrayList args)
		{
			// VLC contents play through the video control, as videos do.
			if (type == "video" || type == "vlc")
			{
				formControls.Visible = false;
				return getVideoControl().playVideo(args);
			}
			if (videoControl != null)
				videoControl.Visible = false;
			return formControls.play(type, args);
		}

		public void stopFile(string type)
		{
			if (type == "video" || type == "vlc")
			{
				if (videoControl != null)
				{
					videoControl.stopVideoControl();
					videoControl.Visible = false;
				}
				return;
			}
			formControls.stop(type);
		}

		public bool loadNextFile(string type, ArrayList args)
		{
			if (type == "video")
				return getVideoControl().loadVideo(args);
			return formControls.load(type, args);
		}

		/// <summary>
		/// The video's own length replaces the rest of the slot.
		/// </summary>
		public void setVideoDurationAsSlideDuration(int videoDuration)
		{
			if (videoDuration <= 0 || currentSlide == null)
				return;
			currentSlide.setPlayDuration(videoDuration);
			slideTimer.Enabled = false;
			slideTimer.Interval = videoDuration;
			slideTimer.Enabled = true;
		}

		/// <summary>
		/// Made on first use, so a zone without video never creates a video player.
		/// </summary>
		private VideoControl getVideoControl()
		{
			if (videoControl == null)
			{
				videoControl = new VideoControl();
				videoControl.Dock = DockStyle.Fill;
				Controls.Add(videoControl);
			}
			return videoControl;
		}

		public void FlashAs3Slide(string variables)
		{
			formControls.FlashAs3Slide(variables);
		}

		public void FlashCallFunction(string variables)
		{
			formControls.FlashCallFunction(variables);
		}

		#endregion

		#region Fullscreen

		private LayoutManager getLayoutManager()
		{
			return Parent as LayoutManager;
		}

		private void enterFullscreen()
		{
			LayoutManager lm = getLayoutManager();
			if (lm == null || isFullscreen)
				return;
			if (lm.stopShows(this))
			{
				isFullscreen = true;
				Bounds = new Rectangle(0, 0, lm.Width, lm.Height);
			}
		}

		public void exitFullscreen()
		{
			if (!isFullscreen)
				return;
			isFullscreen = false;
			Bounds = new Rectangle(showX, showY, showWidth, showHeight);
			LayoutManager lm = getLayoutManager();
			if (lm != null)
				lm.startShows(this);
		}

		/// <summary>
		/// No slide takes the extended zone: LayoutManager never fills its bounds (nothing calls
		/// getExtendedZone), so there is nothing to leave.
		/// </summary>
		public void exitExtended()
		{
		}

		#endregion

		#region Triggers, slave and interactive slides

		public void PlayNewTrigger(TriggerInfo triggerInfo, bool showCloseButton, string closeButtonPath, string callFromLayerName)
		{
			if (currentTriggerInfo != null && triggerInfo.Override == 0)
			{
				nextTiggerInfo = triggerInfo;
				return;
			}
			lastTiggerInfo = currentTriggerInfo;
			currentTriggerInfo = triggerInfo;
			currentTriggerInfo.IsPlaying = true;
			needStop = false;
			LayoutManager lm = getLayoutManager();
			if (lm != null && !string.IsNullOrEmpty(triggerInfo.StopLayerName))
				lm.StopLayer(triggerInfo.StopLayerName);
			Visible = true;
			BringToFront();
			stopped = false;
			slideTimer.Enabled = false;
			stopCurrentSlide();
			currentSlide = null;
			currentIndex = -1;
			nextSlide(null);
			if (currentTriggerInfo != null)
				ShowText(currentTriggerInfo.CurrentTextInfo, 0);
		}

		public void PlayNewTriggerWithCloseButton(TriggerInfo triggerInfo, bool showCloseButton, string closeButtonPath, int width, int height, int x, int y, string callFromLayerName)
		{
			PlayNewTrigger(triggerInfo, showCloseButton, closeButtonPath, callFromLayerName);
		}

		/// <summary>
		/// Ends the trigger, hides the layer, gives back the layer it stopped, and plays a
		/// trigger that was waiting.
		/// </summary>
		public void StopTrigger()
		{
			TriggerInfo ended = currentTriggerInfo;
			currentTriggerInfo = null;
			needStop = false;
			stop();
			HideTextOverlay();
			Visible = false;
			SendToBack();
			LayoutManager lm = getLayoutManager();
			if (ended != null && lm != null && !string.IsNullOrEmpty(ended.StopLayerName))
				lm.StartLayer(ended.StopLayerName);
			if (nextTiggerInfo != null)
			{
				TriggerInfo next = nextTiggerInfo;
				nextTiggerInfo = null;
				PlayNewTrigger(next, false, "", "");
			}
		}

		/// <summary>
		/// Plays the content with this id now, then goes on in turn from it.
		/// </summary>
		public void TriggerContent(string contentID)
		{
			int index = SlideList.IndexOf(contentID);
			if (index < 0)
				return;
			stopped = false;
			playSlideAt(index);
		}

		public bool PlaySlaveSlide(string contentID)
		{
			int index = SlideList.IndexOf(contentID);
			if (index < 0 || !isValidSlide((Slide)AllSlides[contentID], 0, "", ""))
				return false;
			stopped = false;
			return playSlideAt(index);
		}

		public void StopSlaveSlide()
		{
			stop();
		}

		public void PlayInteractiveSlide(string contentID)
		{
			isPlayingInteractive = true;
			Visible = true;
			BringToFront();
			TriggerContent(contentID);
		}

		/// <summary>
		/// The event layer waits for the menu: PlayInteractiveSlide plays an event content by
		/// its id.
		/// </summary>
		public void SetInteractiveMenuItems()
		{
			isPlayingInteractive = false;
		}

		#endregion

		#region Text overlay

		public void ShowTextOverlay(TextOverlayInfo info)
		{
			if (info == null)
				return;
			ShowText(info.CurrentTextInfo, info.Duration);
		}

		private void ShowText(TextInfo info, int durationSeconds)
		{
			textTimer.Enabled = false;
			if (info == null || string.IsNullOrEmpty(info.Text) || info.Font < 0)
			{
				textLabel.Visible = false;
				return;
			}
			textLabel.AutoSize = false;
			textLabel.Text = info.Text;
			textLabel.ForeColor = info.FontColor;
			textLabel.BackColor = info.BackgroundColor;
			textLabel.Font = new Font("Verdana", info.Font, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
			textLabel.Width = Width;
			textLabel.Height = Math.Min(TextRenderer.MeasureText(info.Text, textLabel.Font, new Size(Width, 0), TextFormatFlags.WordBreak).Height + 5, Height);
			int top = 0;
			if (info.VerticalAlignment == 1)
				top = (Height - textLabel.Height) / 2;
			else if (info.VerticalAlignment == 2)
				top = Height - textLabel.Height;
			textLabel.Location = new Point(0, top);
			textLabel.TextAlign = info.Alignment == 1 ? ContentAlignment.MiddleCenter : (info.Alignment == 2 ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft);
			textLabel.Visible = true;
			textLabel.BringToFront();
			if (durationSeconds > 0)
			{
				textTimer.Interval = durationSeconds * 1000;
				textTimer.Enabled = true;
			}
		}

		private void textTimer_Tick(object sender, EventArgs e)
		{
			HideTextOverlay();
		}

		public void HideTextOverlay()
		{
			textTimer.Enabled = false;
			textLabel.Visible = false;
		}

		#endregion

		#region Information

		public string getImformation()
		{
			return "<layer name=\"" + Name + "\" type=\"" + zoneType + "\" x=\"" + showX + "\" y=\"" + showY + "\" width=\"" + showWidth + "\" height=\"" + showHeight + "\" visible=\"" + Visible + "\" />";
		}

		public string getState()
		{
			string content = currentSlide == null ? "" : currentSlide.getID();
			return "<state name=\"" + Name + "\" content=\"" + content + "\" playing=\"" + (!stopped && currentSlide != null) + "\" />";
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				stop();
				slideTimer.Dispose();
				textTimer.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// What CheckRecurringTime asks of a slide show: play a slide whose window starts now, or
	/// leave the current one, whose window has closed.
	/// </summary>
	public enum CheckRecurring_TimeNeedToUpdate
	{
		Update,
		Delete
	}
}
