/*
 * Connects a COM object's connection-point events to .NET handlers for PlayerComplete, PlayerAbort
 * and PlayerException. The constructor only stores the container, and the first add on any event
 * runs Init to find the connection point and create the helper list. Each add advises its own sink
 * helper and keeps that helper's cookie. Remove unadvises the matching helper, and after the last
 * one it releases the connection point so a later add starts over through Init. All accessors lock
 * on the instance because the three events share the list and the connection point.
 */
using System;
using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
	#pragma warning disable 1591
	
	internal sealed partial class _DMovieCenterActiveX_w32Events_EventProvider : _DMovieCenterActiveX_w32Events_Event, IDisposable
	{
		/// <summary>
		/// Needs m_ConnectionPointContainer from the constructor. FindConnectionPoint takes the
		/// interface id by ref.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
			System.Guid connectionPointGuid = new System.Guid(new byte[]{200, 81, 202, 6, 163, 116, 83, 71, 163, 82, 92, 198, 42, 119, 102, 42});
			this.m_ConnectionPointContainer.FindConnectionPoint(ref connectionPointGuid, out tempConnectionPoint);
			this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)tempConnectionPoint;
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink helper for each subscribed handler across all three events. It is null
		/// before the first add and again after the last remove.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers = null;
		/// <summary>
		/// When this is null, Init has not run or the last handler was removed, so the next add
		/// calls Init.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
		
		/// <summary>
		/// The cast throws if pContainer does not implement IConnectionPointContainer. No
		/// connection is made here.
		/// </summary>
		public _DMovieCenterActiveX_w32Events_EventProvider (object pContainer)
		{
			this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)pContainer;
		}

		public event _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler PlayerComplete
		{
			add
			{
				// Every accessor takes the same lock, so Init and list changes never overlap
				// between events.
				System.Threading.Monitor.Enter(this);
				try
				{
					if (this.m_ConnectionPoint == null)
						this.Init();

					// Each handler gets its own helper, Advise call and cookie, so removing one
					// handler unadvises only that helper.
					_DMovieCenterActiveX_w32Events_SinkHelper helper = new _DMovieCenterActiveX_w32Events_SinkHelper();
					this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
					helper.m_PlayerCompleteDelegate = value;
					this.m_aEventSinkHelpers.Add(helper);
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter(this);
				try
				{
					// The list is null when nothing was added or everything was removed, and then
					// remove does nothing.
					if (this.m_aEventSinkHelpers != null)
					{
						int eventSinkCount = this.m_aEventSinkHelpers.Count;
						for (int index = 0; index < eventSinkCount; index++)
						{
							_DMovieCenterActiveX_w32Events_SinkHelper helper = (_DMovieCenterActiveX_w32Events_SinkHelper)this.m_aEventSinkHelpers[index];
							// Only the first helper whose delegate equals value is removed, so a
							// handler added twice needs two removes. Helpers created for other
							// events have null here and are skipped.
							if (helper.m_PlayerCompleteDelegate != null && helper.m_PlayerCompleteDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								// The count was read before RemoveAt, so 1 means the list is now
								// empty. For example, adding one handler and then removing it
								// gives a count of 1, the connection point is released and both
								// fields go null.
								if (eventSinkCount == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								// Leaving right after RemoveAt keeps the loop from indexing past
								// the shortened list.
								break;
							}
						}
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		public event _DMovieCenterActiveX_w32Events_PlayerAbortEventHandler PlayerAbort
		{
			add
			{
				System.Threading.Monitor.Enter(this);
				try
				{
					if (this.m_ConnectionPoint == null)
						this.Init();

					_DMovieCenterActiveX_w32Events_SinkHelper helper = new _DMovieCenterActiveX_w32Events_SinkHelper();
					this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
					helper.m_PlayerAbortDelegate = value;
					this.m_aEventSinkHelpers.Add(helper);
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter(this);
				try
				{
					// This works like the PlayerComplete remove but matches on the PlayerAbort
					// delegate.
					if (this.m_aEventSinkHelpers != null)
					{
						int eventSinkCount = this.m_aEventSinkHelpers.Count;
						for (int index = 0; index < eventSinkCount; index++)
						{
							_DMovieCenterActiveX_w32Events_SinkHelper helper = (_DMovieCenterActiveX_w32Events_SinkHelper)this.m_aEventSinkHelpers[index];
							if (helper.m_PlayerAbortDelegate != null && helper.m_PlayerAbortDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								if (eventSinkCount == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		public event _DMovieCenterActiveX_w32Events_PlayerExceptionEventHandler PlayerException
		{
			add
			{
				System.Threading.Monitor.Enter(this);
				try
				{
					if (this.m_ConnectionPoint == null)
						this.Init();

					_DMovieCenterActiveX_w32Events_SinkHelper helper = new _DMovieCenterActiveX_w32Events_SinkHelper();
					this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
					helper.m_PlayerExceptionDelegate = value;
					this.m_aEventSinkHelpers.Add(helper);
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter(this);
				try
				{
					// The same pattern again, matching on the PlayerException delegate.
					if (this.m_aEventSinkHelpers != null)
					{
						int eventSinkCount = this.m_aEventSinkHelpers.Count;
						for (int index = 0; index < eventSinkCount; index++)
						{
							_DMovieCenterActiveX_w32Events_SinkHelper helper = (_DMovieCenterActiveX_w32Events_SinkHelper)this.m_aEventSinkHelpers[index];
							if (helper.m_PlayerExceptionDelegate != null && helper.m_PlayerExceptionDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(index);
								this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								if (eventSinkCount == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Calls Finalize directly, then SuppressFinalize keeps the garbage collector from running
		/// this object's finalizer later.
		/// </summary>
		public void Dispose()
		{
			this.Finalize();
			System.GC.SuppressFinalize(this);
		}
		
	}
	
	#pragma warning restore 1591
}
