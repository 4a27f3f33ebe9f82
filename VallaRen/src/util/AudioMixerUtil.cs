using System;
using System.Runtime.InteropServices;
using com.bramero.logging;

namespace com.bramero.util
{
	/// <summary>
	/// Sets the wave output volume through the Windows multimedia API; elsewhere it only logs.
	/// </summary>
	public class AudioMixerUtil
	{
		[DllImport("winmm.dll")]
		private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

		/// <summary>
		/// volume is 0..100, set on both channels.
		/// </summary>
		public static void SetWaveVolume(int volume)
		{
			try
			{
				uint level = (uint)(Math.Max(0, Math.Min(100, volume)) * 0xFFFF / 100);
				waveOutSetVolume(IntPtr.Zero, (level << 16) | level);
			}
			catch (Exception e)
			{
				Logger.info("[AudioMixerUtil]SetWaveVolume " + volume + ": " + e.Message);
			}
		}
	}
}
