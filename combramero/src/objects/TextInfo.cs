using System.Drawing;

namespace com.bramero.objects
{
	/// <summary>
	/// The text, alignments, font size and colours of a text overlay or trigger label.
	/// </summary>
	public class TextInfo
	{
		public TextInfo(string text, int vertical_alignment, int alignment, int font, Color font_color, Color background_color)
		{
			this.Text = text;
			this.VerticalAlignment = vertical_alignment;
			this.Alignment = alignment;
			this.Font = font;
			this.FontColor = font_color;
			this.BackgroundColor = background_color;
		}

		public string Text { get; set; }
		public int VerticalAlignment { get; set; }
		public int Alignment { get; set; }
		public int Font { get; set; }
		public Color FontColor { get; set; }
		public Color BackgroundColor { get; set; }
	}
}
