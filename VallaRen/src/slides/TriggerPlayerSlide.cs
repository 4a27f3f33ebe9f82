using System;
using System.IO;
using System.Xml;
using System.Collections;
using com.bramero.logging;
using com.bramero.util;
using com.bramero;

namespace com.bramero.slides
{
	/// <summary>
	/// Shows a Flash movie with up to 12 buttons; pressing one sends a trigger message naming other
	/// players and a tag.
	/// </summary>
	public class TriggerPlayerSlide : Slide
	{
        public string FlashCallBackMessage
        {
            get
            {
                return flashCallBackMsg;
            }
            set
            {
                flashCallBackMsg = value;
            }
        }

        private string Base = "";
        private string flashCallBackMsg = "";
        public const string DELIM = "|||";
        public const string SUCCESS = "1";
        public const string ERROR = "0";

        private string moviePath;
        private bool badFile;
        private ArrayList buttonList;
        private string bgColor;

		public TriggerPlayerSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
			moviePath = (string)fields["file"];
			if(moviePath==null || moviePath=="") 
            {
				badFile = true;
			}	
			// A drive letter at index 1 or a leading backslash counts as absolute. Otherwise the
			// path is joined to the resource path: "a.swf" becomes resource\a.swf, and "C:\a.swf"
			// is kept.
			if(moviePath!=null && moviePath.IndexOf(":")!=1 && moviePath.IndexOf("\\")!=0)
			{
				moviePath = Path.Combine(getResourcePath(), moviePath);
			}
			// A null path also fails File.Exists, so an empty "file" field always marks the slide
			// bad.
			if(!File.Exists(moviePath))
			{
				badFile = true;
			}
			else
			{
                buttonList = new ArrayList();
                // Buttons are named button1..button12. A missing button_players or button_tags
                // field leaves that key or tag null.
                for (int i = 1; i<13; i++)
                {
                    string baseName = "button" + i;
                    string player_name = (string)fields[baseName + "_players"];
                    string tag = (string)fields[baseName + "_tags"];

                    buttonList.Add(new TriggerButtonInfo(baseName, player_name, tag));
                }
                bgColor = (string)fields["bg_color"];
			}
			BadSlide = badFile;
		}

		protected override void init()
		{
			try
			{
                Base = getResourcePath();
			}
			catch(Exception e)
			{
				Logger.severe("[TriggerPlayerSlide]Init error:"+e.Message);
			}
		}

		protected override string pause()
		{
			return null;
		}

		protected override bool play()
		{
			try 
			{			
                ArrayList args = new ArrayList();
                args.Add(moviePath);
                args.Add(Base);
                // No FlashVars are passed to this movie.
                args.Add("");
                args.Add(template);

                return slideShow.playFile("flash", args);
			}
			catch(Exception e)
			{
				Logger.severe("[TriggerPlayerSlide]Play error:"+e.Message);
                return false;
			}
		}

		public override int getDuration()
		{
			if(badFile)
			{
				return 0;
			}
			else
			{
				return duration; 
			}
		}

		protected override void stop()
		{
			try 
			{		
                slideShow.stopFile("flash");
			}
			catch(Exception e)
			{
				Logger.severe("[TriggerPlayerSlide]Stop error:"+e.Message);
			}
		}


        public void TriggerPlayer(string button_name)
        {
            // A bad slide has no buttonList, so presses are ignored.
            if (string.IsNullOrEmpty(button_name) ||buttonList == null || buttonList.Count == 0)
            {
                return;
            }

            foreach (TriggerButtonInfo info in buttonList)
            {
                if (info != null && info.ButtonName == button_name)
                {
                    // Sends "player|trigger_player|key|tag"; a null key or tag becomes an empty
                    // segment.
                    util.AppUtil.sendFormMessage("sBramero", "player|trigger_player|"+info.PlayerKey+"|"+info.Tag);
                }
            }
        }		
	}

    /// <summary>
    /// One trigger button: its name, the player key it targets and the tag it sends.
    /// </summary>
    public class TriggerButtonInfo
    {
        private string _button_name;
        private string _player_key;
        private string _tag;

        public TriggerButtonInfo(string button_name, string player_key, string tag)
        {
            _button_name = button_name;
            _player_key = player_key;
            _tag = tag;
        }

        public string ButtonName
        {
            get
            {
                return _button_name;
            }
            set
            {
                _button_name = value;
            }
        }

        public string PlayerKey
        {
            get
            {
                return _player_key;
            }
            set
            {
                _player_key = value;
            }
        }

        public string Tag
        {
            get
            {
                return _tag; 
            }
            set
            {
                _tag = value;
            }
        }
    }
}
