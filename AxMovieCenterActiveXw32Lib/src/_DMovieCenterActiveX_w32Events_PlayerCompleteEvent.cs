/*
 * Holds the single integer argument of a player-complete callback so it can be passed on as an
 * event object.
 */
namespace AxMovieCenterActiveX_w32Lib
{
	/// <summary>
	///_DMovieCenterActiveX_w32Events_PlayerCompleteEvent
	/// </summary>
	public class _DMovieCenterActiveX_w32Events_PlayerCompleteEvent
	{

		private int lParamField;

		public _DMovieCenterActiveX_w32Events_PlayerCompleteEvent(int lParam)
		{
			// Goes through the property setter, which simply stores the value in lParamField.
			this.lParam = lParam;
		}

		/// <summary>
		///lParam
		/// </summary>
		public int lParam
		{
			set
			{
				this.lParamField = value;
			}
			get
			{
				return this.lParamField;
			}
		}
	}
}
