/*
 * Exposes a COM ActiveX control to .NET as a creatable class whose members have no managed body,
 * so the runtime forwards each call to the native control named by the class Guid. Calls are bound
 * through dispatch ids that match the _DMovieCenterActiveX_w32 interface, and strings cross the
 * boundary as BSTRs. Events come from the _DMovieCenterActiveX_w32Events source interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    /// <summary>
    /// On a ComImport class the Guid is the control's class id; FCanCreate lets callers construct
    /// it with new, and FControl marks it as an ActiveX control.
    /// </summary>
    [ComImport()]
    [Guid("8A6FB66D-87A4-4DC0-A4AD-084BEC29BB62")]
    [TypeLibType(((short)(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("MovieCenterActiveX_w32Lib._DMovieCenterActiveX_w32Events\0\0")]
    public class MovieCenterActiveX_w32Class : _DMovieCenterActiveX_w32, MovieCenterActiveX_w32, _DMovieCenterActiveX_w32Events_Event
    {
        /// <summary>
        /// -552 is the standard OLE dispatch id for showing a control's About box.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void AboutBox();

        /// <summary>
        /// Each DispId here must equal the one on the same method in _DMovieCenterActiveX_w32,
        /// since the control binds calls by id rather than by name.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Init([MarshalAs(UnmanagedType.BStr)] string strInitParams);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Close();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Play([MarshalAs(UnmanagedType.BStr)] string strPlayParams);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Stop();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Pause();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte Resume();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern byte IsPlaying();

        /// <summary>
        /// The path goes out as a BSTR, and the BSTR the control returns is marshaled back as a
        /// managed string.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFileInfo([MarshalAs(UnmanagedType.BStr)] string strFilepath);

        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetLastErrorString();

        /// <summary>
        /// These extern events have no managed body; the runtime adds and removes handlers through
        /// the source interface named in ComSourceInterfaces.
        /// </summary>
        public virtual extern event _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler PlayerComplete;

        public virtual extern event _DMovieCenterActiveX_w32Events_PlayerAbortEventHandler PlayerAbort;

        public virtual extern event _DMovieCenterActiveX_w32Events_PlayerExceptionEventHandler PlayerException;
    }
}
