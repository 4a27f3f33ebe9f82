using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    /// <summary>
    /// Managed events of _DMovieCenterActiveX_w32Events; the event provider connects them to the
    /// control's connection point.
    /// </summary>
    [ComEventInterface(typeof(_DMovieCenterActiveX_w32Events), typeof(_DMovieCenterActiveX_w32Events_EventProvider))]
    [TypeLibType(((short)(TypeLibTypeFlags.FHidden)))]
    [ComVisible(false)]
    public interface _DMovieCenterActiveX_w32Events_Event
    {
        event _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler PlayerComplete;

        event _DMovieCenterActiveX_w32Events_PlayerAbortEventHandler PlayerAbort;

        event _DMovieCenterActiveX_w32Events_PlayerExceptionEventHandler PlayerException;
    }
}
