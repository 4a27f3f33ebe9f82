/*
 * Hosts one video player, chosen from the video_mode setting, and forwards load, play, pause,
 * continue and stop calls to it. Before loading, the source file is copied beside itself under a
 * randomised name, and the player opens that copy. The copy is deleted on the next load, on stop
 * and on dispose. loadVideo rewrites the first argument to the copy path, so a caller that reuses
 * the same list for playVideo plays the copy. IsPlaying and IsLoading hold the results of those
 * calls.
 */
using System; 
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
 


using com.bramero.util; 
using com.bramero.logging;

namespace com.bramero.playControls
{
	/// <summary>
	/// Summary description for VideoControl.
	/// </summary>
	public class VideoControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Only the field matching playMethod is created by initVideoControl; the other two stay
		/// null.
		/// </summary>
		private com.bramero.playControls.VideoControls.WPFVideoControl wpfVideoControl;
		private com.bramero.playControls.VideoControls.WMPControl wmpControl;
		private com.bramero.playControls.VideoControls.DirectXVideoControl directXVideoControl;
 
		private int playMethod;//0:wpf, 1:windows media player, 2:directx

		// Required designer variable.
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Path of the current working copy of the video. It is empty until the first load, and
		/// each later load, stop or dispose deletes the file it names.
		/// </summary>
		private string copyVideoPath = "";
		 
		public VideoControl()
		{ 
			InitializeComponent();

		    // Any value other than empty, "wpf" or "wmp" (compared case-insensitively) selects the
		    // DirectX player, so an unknown mode such as "vlc" gives playMethod 2.
		    string video_mode = XMLSettings.readString("video_mode");
			if(string.IsNullOrEmpty(video_mode) || video_mode.ToLower().Equals("wpf"))
				playMethod = 0;
			else if(video_mode.ToLower().Equals("wmp"))
				playMethod = 1;  
			else
				playMethod = 2;  

			// Must run after playMethod is set, because initVideoControl builds only the player
			// that playMethod names.
			initVideoControl();
		}
		 
		#region properties

		private bool is_playing;
		public bool IsPlaying
		{
			get { return is_playing;  }
			set {  is_playing = value; }
		}
		 
		private bool is_loading;
		public bool IsLoading
		{
			get { return is_loading;  }
			set {  is_loading = value; }
		}
		 
		private bool need_stopping;
		public bool NeedStopping
		{
			get { return need_stopping;  }
			set {  need_stopping = value; }
		}
		
		#endregion
		
		#region player video

		/// <summary>
		/// create video(wpf or windows media player control) and set size, set visible off
		/// </summary>
		public  void initVideoControl()
		{ 
			try
			{
			    if(playMethod == 0)
			    {
				    wpfVideoControl = new VideoControls.WPFVideoControl();
				    wpfVideoControl.Location = new Point(0,0);
				    // Width and Height take the current size, but Dock Fill then keeps the player
				    // sized to this control as it changes.
				    wpfVideoControl.Width = this.Width;
				    wpfVideoControl.Height = this.Height;
					wpfVideoControl.Dock = System.Windows.Forms.DockStyle.Fill;
				    this.Controls.Add(wpfVideoControl);
				    wpfVideoControl.BringToFront();
			    }
			    else if(playMethod == 1)
			    {
				    wmpControl = new VideoControls.WMPControl();
				    wmpControl.Location = new Point(0,0);
				    wmpControl.Width = this.Width;
				    wmpControl.Height = this.Height;
				    wmpControl.Dock = System.Windows.Forms.DockStyle.Fill;
				    this.Controls.Add(wmpControl);
				    wmpControl.BringToFront();

			    }
			    else  if(playMethod == 2)
			    {
					directXVideoControl = new VideoControls.DirectXVideoControl();
				    directXVideoControl.Location = new Point(0,0);
				    directXVideoControl.Width = this.Width;
				    directXVideoControl.Height = this.Height;
				    directXVideoControl.Dock = System.Windows.Forms.DockStyle.Fill;
				    this.Controls.Add(directXVideoControl);
				    directXVideoControl.BringToFront();
			    }
			}
			catch(Exception ex)
			{
				// A failure is only logged and leaves the player field null. Load and play check
				// for null and then return false.
				Logger.severe("[VideoControl]initVideoControl:" + ex.Message);
			}
		}
	
		/// <summary>
		///  load video to play,not display
		/// </summary>
		/// <param name="args">video_filename,scale,loop,sound,volume,balance,w,h</param>
		/// <returns></returns>
		public bool loadVideo(ArrayList args)
		{ 
            // Removes the copy left by a previous load before a new one is made.
            FileUtil.DeleteFile(copyVideoPath);

			is_loading = loadVideoControl(args);
			return  is_loading;
		}
 
		/// <summary>
		/// play video
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool loadVideoControl(ArrayList args)
		{
			try
			{ 
				// A null or empty list carries no file name, so nothing is loaded.
				if(args == null || args.Count <1)
					return false;
				
				 
				string video_filename = args[0].ToString();
				if(System.IO.File.Exists(video_filename))
				{
					int video_type = FileUtil.GetFileType(video_filename);
					// Files whose type FileUtil cannot tell are tried as video as well.
					if( video_type == FileUtil.VIDEO_FILE || video_type == FileUtil.UNKNOWN_FILE )
					{
						//copy file 
						FileUtil.DeleteFile(copyVideoPath);
						// Example: "C:\media\clip.mp4" becomes "C:\media\clip_<code>_copy.mp4".
						// For a name without a dot, LastIndexOf returns -1, Insert throws, and the
						// catch returns false.
						int lastDot = video_filename.LastIndexOf(".");
						string copyAppendString = "_"+AppUtil.getRandomCode(6)+"_copy";
						
						copyVideoPath = video_filename.Insert(lastDot, copyAppendString);
						FileUtil.DeleteFile(copyVideoPath);

						System.IO.File.Copy(video_filename, copyVideoPath);
						// The caller's list is changed in place. The chosen player, and any later
						// playVideo given this list, therefore see the copy path.
						args[0] = copyVideoPath;
						
						if(playMethod == 0)
						{ 
							if(wpfVideoControl != null)
								return wpfVideoControl.loadVideo(args);
						}
						else if(playMethod == 1)
						{ 
							if(wmpControl != null)
								return wmpControl.loadVideo(args);
						}
						else if(playMethod == 2)
						{ 
							if(directXVideoControl != null)
								return directXVideoControl.loadVideo(args);
						}
							
					}
				}
			 
				// Reached when the file is missing, has another type, or the selected player was
				// never created.
				return false;
			}
			catch(Exception ex)
			{
				Logger.severe("[VideoControl]loadVideoControl:" + ex.Message);
				return false;
			}
		}
 
		/// <summary>
		///  play video, show video
		/// </summary>
		/// <param name="args">video_filename, scale,loop, sound,volume,balance,w,h</param>
		/// <returns></returns>
		public bool playVideo(ArrayList args)
		{ 
		    is_playing = playVideoControl(args);
			// The control is shown only when the player reports success and is hidden otherwise.
			this.Visible = is_playing;
			if(is_playing)
				this.BringToFront();

			return is_playing;
		}
 
		/// <summary>
		/// play video
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		private bool playVideoControl(ArrayList args)
		{
			try
			{ 
				if(args == null || args.Count <1)
					return false;
				 
				string video_filename = args[0].ToString();
				if(System.IO.File.Exists(video_filename))
				{
					int video_type = FileUtil.GetFileType(video_filename);
					if( video_type == FileUtil.VIDEO_FILE || video_type == FileUtil.UNKNOWN_FILE )
					{
						if(playMethod == 0)
						{
							if(wpfVideoControl != null)
								return wpfVideoControl.playVideo(args);
						}
						else if(playMethod == 1)
						{
							//video size unknown, so apply video size
							Size videoSize = VideoInformation.getVideoSize(args[0].ToString());

							if(videoSize.Width<2 || videoSize.Height <2)
								videoSize = new Size(1,1);

							args.Add(videoSize.Width.ToString());
							args.Add(videoSize.Height.ToString());

							if(wmpControl != null)
								return wmpControl.playVideo(args);
						}
						else if(playMethod == 2)
						{ 
							if(directXVideoControl != null)
								return directXVideoControl.playVideo(args);
						}
							
					}
				}
			 
				return false;
			}
			catch(Exception ex)
			{
				Logger.severe("[VideoControl]playVideoControl:" + ex.Message);
				return false;
			}
		}
 
		/// <summary>
		/// pause video player
		/// </summary>
		/// <returns>pause video position</returns>
		public double pauseVideoControl()
		{  
			// Neither this method nor continueVideoPlayer checks for null, so both need the player
			// created by initVideoControl. The result is the position the player reports, or 0
			// when playMethod matches no player.
			if(playMethod == 0)
			{
				return wpfVideoControl.pauseVideoPosition();
			}
			else if(playMethod == 1)
			{ 
				return wmpControl.pauseWindowsMediaPlayer();
			}
		    else if(playMethod == 2)
		    {
				return directXVideoControl.pauseDirectXPlayer();
		    }
			
			return 0;
		}
 
		/// <summary>
		/// play from last pause video position
		/// </summary>
		public void continueVideoPlayer()
		{ 
			if(playMethod == 0)
			{
				wpfVideoControl.continueToPlayVideo();
			}
			else if(playMethod == 1)
			{ 
				wmpControl.continueWindowsMediaPlayer();
			}
		    else if(playMethod == 2)
		    {
				directXVideoControl.continueDirectXPlayer();
		    }
		}
 
		/// <summary>
		///  stop playing video
		/// </summary>
		public void stopVideoControl()
		{  
		    try
		    {
				if(playMethod == 0)
				{
					wpfVideoControl.stopVideo();
				}
			    else if(playMethod == 1)
			    {
				    wmpControl.stopVideo();
			    }
		    else if(playMethod == 2)
		    {
					directXVideoControl.stopVideo();
		    }
			 
				// The working copy is deleted only after the player has been told to stop.
				FileUtil.DeleteFile(copyVideoPath);

			}
		    catch(Exception ex)
		    {
			    Logger.severe("[VideoControl]stopVideoControl:" + ex.Message);
		    } 
		    // Both flags are cleared even when stopping throws.
		    is_playing = false;	
			is_loading = false;
		}
		
		/// <summary>
		/// Tears down every player that exists, not only the one playMethod names, and deletes the
		/// working copy.
		/// </summary>
		private void disposeVideoControl()
		{
			try
			{
				if(wpfVideoControl != null)
				{
					wpfVideoControl.stopVideo();
					Controls.Remove(wpfVideoControl); 
					wpfVideoControl.Dispose();
					wpfVideoControl = null;
				} 
				if(wmpControl != null)
				{
					Controls.Remove(wmpControl);
					wmpControl.Dispose();
					wmpControl = null;
				} 
				if(directXVideoControl != null)
				{
					directXVideoControl.stopVideo();
					Controls.Remove(directXVideoControl); 
					directXVideoControl.Dispose();
					directXVideoControl = null;
				} 
				
				FileUtil.DeleteFile(copyVideoPath);
			}
			catch(Exception ex)
			{
				Logger.severe("[VideoControl]disposeVideoControl:" + ex.Message);
			} 
		}
		 
		#endregion


		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Runs whether disposing is true or false, so the players are removed and the copy
			// deleted however Dispose is reached.
			disposeVideoControl();
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// VideoControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "VideoControl";
			this.Size = new System.Drawing.Size(397, 309);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
