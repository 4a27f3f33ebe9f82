/*
 * Defines the outgoing event interface the control fires, plus one delegate type per event for
 * managed handlers. PlayerComplete carries a single int, while PlayerAbort and PlayerException
 * carry none. The sink helper implements this interface and forwards each call to the matching
 * delegate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    /// <summary>
    /// ComVisible(false) keeps these delegate types out of COM, so they are used only on the
    /// managed side.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler(int lParam);

    [ComVisible(false)]
    public delegate void _DMovieCenterActiveX_w32Events_PlayerAbortEventHandler();

    [ComVisible(false)]
    public delegate void _DMovieCenterActiveX_w32Events_PlayerExceptionEventHandler();

    [ComImport()]
    [Guid("06CA51C8-74A3-4753-A352-5CC62A77662A")]
    [TypeLibType(((short)(TypeLibTypeFlags.FDispatchable)))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DMovieCenterActiveX_w32Events
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void PlayerComplete(int lParam);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void PlayerAbort();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void PlayerException();
    }
}
