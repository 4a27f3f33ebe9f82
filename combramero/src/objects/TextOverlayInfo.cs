/*
 * Bundles a layer name, a display duration and a TextInfo built from the text, alignment, font and
 * colour arguments. The constructor adjusts the duration, and the properties then read or replace
 * each part directly.
 */
using System.Drawing;

namespace com.bramero.objects
{
	public class TextOverlayInfo
	{
		private string layer_name;
		private int duration;
		private TextInfo text_info;
		
		public TextOverlayInfo(string layer_name,
			 						string text,
			 						int vertical_alignment,
			 						int alignment,
			 						int font,
			 						Color font_color,			
			 						Color background_color,
			 						int duration)
		{
			//Set attributes
			this.layer_name = layer_name;
			this.duration = duration;
			// A duration of zero, a negative one, or one of at least 100000 becomes 100000, so 0
			// gives 100000 and 250 stays 250. The Duration setter stores its value without this
			// adjustment.
			if(this.duration <=0 || this.duration >= 100000)
				this.duration = 100000;
			//info
			this.text_info = new TextInfo(text,
			 						vertical_alignment,
			 						alignment,
			 						font,
			 						font_color,			
			 						background_color);
		}
		
		/*
		 * 
		 * layer name
		 * 
		 * 
		 */
		 public string LayerName
		{
			get
			{
				return this.layer_name;
			}
			set
			{
				this.layer_name = value;
			}
		}
		 /*
		 * 
		 * text info
		 * 
		 * 
		 */
		public TextInfo CurrentTextInfo
		{
			get
			{
				return this.text_info;
			}
			set
			{
				this.text_info = value;
			}
		}
		/*
		 * 
		 * duration
		 * 
		 * 
		 */
		public int Duration
		{
			get
			{
				return this.duration;
			}
			set
			{
				this.duration = value;
			}
		}
	}
}
