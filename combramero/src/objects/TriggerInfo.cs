using com.bramero.logging;
using System.Drawing;

namespace com.bramero.objects
{
	/// <summary>
	/// Holds one trigger's settings (stop layer, tag, loop count, override, content ID list, text
	/// styling) together with its playback state. The playback fields start idle: not playing, loop
	/// 0, first slot -2 and current slot -1, so the two slot markers never begin equal.
	/// </summary>
	public class TriggerInfo
	{
		private string stop_layer_name = null;
		private string tag = null;
		private string contentIDList = null;
		private int loop = 0;
		private int trigger_override = 0;
		private int first_slot_index = -2;
		private int current_slot_index = -1;
		private int current_loop = 0;
		private bool is_playing = false;
		private TextInfo text_info;

		public TriggerInfo( string layer_name, string tag, int loop,
			string text, int vertical_alignment, int alignment, int font,
			Color font_color, Color background_color, int trigger_override, string contentIDList)
		{
			this.stop_layer_name = layer_name;
			this.tag = tag;
			this.loop = loop;
			// The text parameters are kept only inside this TextInfo. Setting CurrentTextInfo
			// later replaces the whole object.
			this.text_info = new TextInfo( text, vertical_alignment, alignment,
				font, font_color, background_color);
			this.trigger_override = trigger_override;
			this.is_playing = false;
			this.current_loop = 0;
			this.first_slot_index = -2;
			this.current_slot_index = -1;
			this.contentIDList = contentIDList;
		}


		public string StopLayerName
		{
			get{ return this.stop_layer_name;}
			set{ this.stop_layer_name = value;}
		}

		public string Tag
		{
			get{ return this.tag;}
			set{ this.tag = value;}
		}

		public string ContentIDList
		{
			get{return this.contentIDList;}
			set{this.contentIDList = value;}
		}

		public int Loop
		{
			get{ return this.loop;}
			set{ this.loop = value;}
		}

		public int Override
		{
			get{ return this.trigger_override;}
			set{this.trigger_override = value;}
		}

		public TextInfo CurrentTextInfo
		{
			get{ return this.text_info;}
			set{this.text_info = value;}
		}

		public bool IsPlaying
		{
			get{return this.is_playing;}
			set{this.is_playing = value;}
		}

		public int CurrentLoop
		{
			get{ return this.current_loop;}
			set{this.current_loop = value;}
		}

		public int FirstSlotIndex
		{
			get{return this.first_slot_index;}
			set {this.first_slot_index = value;}
		}

		public int CurrentSlotIndex
		{
			get{ return this.current_slot_index;}
			set{this.current_slot_index = value; }
		}
	}
}
