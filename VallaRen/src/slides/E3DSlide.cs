using System;
using System.Collections;
using System.Xml;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// The e3d_slide template: FormControls' "e3d" player, which is not yet implemented there and
	/// takes the slot as played.
	/// </summary>
	public class E3DSlide : Slide
	{
		public E3DSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
		}

		protected override void init()
		{
		}

		protected override bool play()
		{
			ArrayList args = new ArrayList();
			args.Add((string)fields["file"]);
			return slideShow.playFile("e3d", args);
		}

		protected override void stop()
		{
			slideShow.stopFile("e3d");
		}

		protected override string pause()
		{
			return null;
		}
	}
}
