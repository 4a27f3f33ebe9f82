/*
 * Declares the control's dispatch interface, which MovieCenterActiveX_w32Class implements with the
 * same dispatch ids. Because it is IDispatch-only, each call is routed by its DispId through
 * IDispatch::Invoke, so the ids, not the method names, bind a call to the native control, and
 * changing one breaks that call. Every string parameter and string result is marshaled as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    /// <summary>
    /// FDispatchable with InterfaceIsIDispatch means no vtable layout is assumed, so only the
    /// dispatch ids matter and method order does not.
    /// </summary>
    [ComImport()]
    [Guid("EDAC4A3E-8455-4334-BA41-F7306DC6E7C9")]
    [TypeLibType(((short)(TypeLibTypeFlags.FDispatchable)))]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DMovieCenterActiveX_w32
    {
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();

        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Init([MarshalAs(UnmanagedType.BStr)] string strInitParams);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Close();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Play([MarshalAs(UnmanagedType.BStr)] string strPlayParams);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Stop();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Pause();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte Resume();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        byte IsPlaying();

        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileInfo([MarshalAs(UnmanagedType.BStr)] string strFilepath);

        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLastErrorString();
    }
}
