/*
 * Receives the control's events by implementing _DMovieCenterActiveX_w32Events and hands each one
 * to a stored delegate. The delegates are public fields that start null, so an event that arrives
 * before its handler is assigned is dropped without error. m_dwCookie starts at zero and is only
 * stored here; no member of this class reads it.
 */
using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    [TypeLibType(((short)(TypeLibTypeFlags.FHidden)))]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DMovieCenterActiveX_w32Events_SinkHelper : _DMovieCenterActiveX_w32Events
    {
        public _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler m_PlayerCompleteDelegate;

        public _DMovieCenterActiveX_w32Events_PlayerAbortEventHandler m_PlayerAbortDelegate;

        public _DMovieCenterActiveX_w32Events_PlayerExceptionEventHandler m_PlayerExceptionDelegate;

        public int m_dwCookie;

        public void PlayerComplete(int a)
        {
            if ((m_PlayerCompleteDelegate != null))
            {
                m_PlayerCompleteDelegate(a);
                return;
            }
        }

        public void PlayerAbort()
        {
            if ((m_PlayerAbortDelegate != null))
            {
                m_PlayerAbortDelegate();
                return;
            }
        }

        public void PlayerException()
        {
            if ((m_PlayerExceptionDelegate != null))
            {
                m_PlayerExceptionDelegate();
                return;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create a sink.
        /// </summary>
        internal _DMovieCenterActiveX_w32Events_SinkHelper()
        {
            m_dwCookie = 0;
            m_PlayerCompleteDelegate = null;
            m_PlayerAbortDelegate = null;
            m_PlayerExceptionDelegate = null;
        }
    }
}
