using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
	internal sealed partial class _DMovieCenterActiveX_w32Events_EventProvider
	{
		// Called by Dispose: disconnects every sink still advised and releases the connection point.
#pragma warning disable 465
		private void Finalize()
#pragma warning restore 465
		{
			// Locks on this instance so the sink list and connection point are read and cleared as
			// one step.
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint != null)
				{
					foreach (_DMovieCenterActiveX_w32Events_SinkHelper helper in this.m_aEventSinkHelpers)
					{
						this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
					}
					Marshal.ReleaseComObject(this.m_ConnectionPoint);
					// With both fields nulled, a second call finds m_ConnectionPoint null and
					// skips the whole block.
					this.m_ConnectionPoint = null;
					this.m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}
	}
}
