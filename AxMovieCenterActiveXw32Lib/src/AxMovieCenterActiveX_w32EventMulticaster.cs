/*
 * Receives the player control's event callbacks through the _DMovieCenterActiveX_w32Events
 * interface and forwards each one to a Raise method on the parent wrapper, with the parent as
 * sender.
 */
namespace AxMovieCenterActiveX_w32Lib
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	///AxMovieCenterActiveX_w32EventMulticaster
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class AxMovieCenterActiveX_w32EventMulticaster : MovieCenterActiveX_w32Lib._DMovieCenterActiveX_w32Events
	{

		/// <summary>
		/// Wrapper that every callback forwards to, set once by the constructor.
		/// </summary>
		private AxMovieCenterActiveX_w32 parent;

		public AxMovieCenterActiveX_w32EventMulticaster(AxMovieCenterActiveX_w32 parent)
		{
			this.parent = parent;
		}

		public virtual void PlayerComplete(int lParam)
		{
			_DMovieCenterActiveX_w32Events_PlayerCompleteEvent completeEvent = new _DMovieCenterActiveX_w32Events_PlayerCompleteEvent(lParam);
			this.parent.RaiseOnPlayerComplete(this.parent, completeEvent);
		}

		public virtual void PlayerAbort()
		{
			// Abort and exception callbacks carry no data, so an empty EventArgs is passed.
			EventArgs abortEvent = new EventArgs();
			this.parent.RaiseOnPlayerAbort(this.parent, abortEvent);
		}

		public virtual void PlayerException()
		{
			EventArgs exceptionEvent = new EventArgs();
			this.parent.RaiseOnPlayerException(this.parent, exceptionEvent);
		}
	}
}
