/*
 * Declares delegate signatures with no return value, for starting, stopping, advancing, updating
 * by show name and checking a recurring time by type and slide ID.
 */
using System;

namespace com.bramero
{
	/// <summary>
	/// Summary description for DelegateStart.
	/// </summary>
	public delegate void DelegateSingleThreadedStart();
	public delegate void DelegateSingleThreadedCheckRecurringTime(int type, String slideID);
	public delegate void DelegateSingleThreadedNextSlide();
	public delegate void DelegateSingleThreadedStop();
	public delegate void DelegateSingleThreadedUpdate(String showName);
}
