namespace AxMovieCenterActiveX_w32Lib
{
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// PlayerComplete is the event the forms designer wires up on double-click.
/// </summary>
[System.ComponentModel.DefaultEvent("PlayerComplete")]
[AxHost.Clsid("{8a6fb66d-87a4-4dc0-a4ad-084bec29bb62}")]
[System.ComponentModel.DesignTimeVisible(true)]
public class AxMovieCenterActiveX_w32 : AxHost
{
    private MovieCenterActiveX_w32Lib._DMovieCenterActiveX_w32 ocx;
    private AxMovieCenterActiveX_w32EventMulticaster eventMulticaster;
    private AxHost.ConnectionPointCookie cookie;
    /// <summary>
    /// The GUID passed to the base must match the Clsid attribute above, since AxHost uses it to
    /// create the native control.
    /// </summary>
    public AxMovieCenterActiveX_w32() : 
            base("8a6fb66d-87a4-4dc0-a4ad-084bec29bb62")
    {
        // Lets the designer and AxHost's about-box verb route to the control's own AboutBox.
        SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(this.AboutBox));
    }
    
    // _DMovieCenterActiveX_w32Events Event
    _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler _DMovieCenterActiveX_w32Events_PlayerCompleteEvent;
    public event _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler PlayerComplete
    {
        // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
        // cannot lose a handler from the combined delegate.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { _DMovieCenterActiveX_w32Events_PlayerCompleteEvent = (_DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler)Delegate.Combine(_DMovieCenterActiveX_w32Events_PlayerCompleteEvent, value); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { _DMovieCenterActiveX_w32Events_PlayerCompleteEvent = (_DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler)Delegate.Remove(_DMovieCenterActiveX_w32Events_PlayerCompleteEvent, value); }
    }
    
    // _DMovieCenterActiveX_w32Events Event
    System.EventHandler _DMovieCenterActiveX_w32Events_PlayerAbortEvent;
    public event System.EventHandler PlayerAbort
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { _DMovieCenterActiveX_w32Events_PlayerAbortEvent = (System.EventHandler)Delegate.Combine(_DMovieCenterActiveX_w32Events_PlayerAbortEvent, value); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { _DMovieCenterActiveX_w32Events_PlayerAbortEvent = (System.EventHandler)Delegate.Remove(_DMovieCenterActiveX_w32Events_PlayerAbortEvent, value); }
    }
    
    // _DMovieCenterActiveX_w32Events Event
    System.EventHandler _DMovieCenterActiveX_w32Events_PlayerExceptionEvent;
    public event System.EventHandler PlayerException
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { _DMovieCenterActiveX_w32Events_PlayerExceptionEvent = (System.EventHandler)Delegate.Combine(_DMovieCenterActiveX_w32Events_PlayerExceptionEvent, value); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { _DMovieCenterActiveX_w32Events_PlayerExceptionEvent = (System.EventHandler)Delegate.Remove(_DMovieCenterActiveX_w32Events_PlayerExceptionEvent, value); }
    }
    
    public virtual void  AboutBox()
    {
        // ocx is only set once AttachInterfaces has run, i.e. after the control's handle and
        // native object exist; calling before that, or after the control is torn down, throws.
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        ocx.AboutBox();
    }
    public virtual byte Init(string strInitParams)
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Init", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        // The byte result is returned as-is from the native control; this wrapper assigns no
        // meaning to its values, and GetLastErrorString is the only detail this class exposes on
        // failure.
        byte retVal = ocx.Init(strInitParams);
        return retVal;
    }
    public virtual byte Close()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Close", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        byte retVal = ocx.Close();
        return retVal;
    }
    public virtual byte Play(string strPlayParams)
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Play", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        byte retVal = ocx.Play(strPlayParams);
        return retVal;
    }
    public virtual byte Stop()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Stop", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        byte retVal = ocx.Stop();
        return retVal;
    }
    public virtual byte Pause()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Pause", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        byte retVal = ocx.Pause();
        return retVal;
    }
    public virtual byte Resume()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("Resume", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        byte retVal = ocx.Resume();
        return retVal;
    }
    public virtual byte IsPlaying()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("IsPlaying", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        // Returns the native byte unchanged; callers decide which values mean playing.
        byte retVal = ocx.IsPlaying();
        return retVal;
    }
    public virtual string GetFileInfo(string strFilepath)
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("GetFileInfo", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        string retVal = ocx.GetFileInfo( strFilepath);
        return retVal;
    }
    public virtual string GetLastErrorString()
    {
        if (ocx == null)
        {
            throw new AxHost.InvalidActiveXStateException("GetLastErrorString", AxHost.ActiveXInvokeKind.MethodInvoke);
        }
        string retVal = ocx.GetLastErrorString();
        return retVal;
    }
    
    // Create/Attach Sink 
    protected override void CreateSink()
    {
        // Failures here are swallowed, so if the native control exposes no event connection point
        // the host still loads but PlayerComplete, PlayerAbort and PlayerException are simply
        // never raised.
        try
        {
            // The multicaster is created per sink attach and receives the native callbacks; it
            // forwards them to the RaiseOn methods of this host.
            eventMulticaster = new AxMovieCenterActiveX_w32EventMulticaster(this);
            cookie = new AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(MovieCenterActiveX_w32Lib._DMovieCenterActiveX_w32Events));
        }
        catch
        {
        }
    }
    protected override void DetachSink()
    {
        try
        {
            // cookie is null when CreateSink failed; the resulting exception is swallowed, so
            // detaching is a no-op in that case.
            cookie.Disconnect();
        }
        catch
        {
        }
    }
    // Attach interface to native ocx class 
    protected override void AttachInterfaces()
    {
        // Get the interface type of the ocx 
        try
        {
            // If the cast fails the exception is swallowed and ocx stays null, so every wrapper
            // method below throws InvalidActiveXStateException instead of reaching the control.
            ocx = (MovieCenterActiveX_w32Lib._DMovieCenterActiveX_w32)GetOcx();
        }
        catch
        {
        }
    }
    
    /// <summary>
    /// Raises the event.
    /// </summary>
    internal void  RaiseOnPlayerComplete(object sender, _DMovieCenterActiveX_w32Events_PlayerCompleteEvent e)
    {
        // Event Generation 
        if (_DMovieCenterActiveX_w32Events_PlayerCompleteEvent != null)
        {
            // sender is whatever the multicaster passes, not necessarily this host.
            _DMovieCenterActiveX_w32Events_PlayerCompleteEvent(sender, e);
        }
    }
    /// <summary>
    /// Raises the event.
    /// </summary>
    internal void  RaiseOnPlayerAbort(object sender, System.EventArgs e)
    {
        // Event Generation 
        if (_DMovieCenterActiveX_w32Events_PlayerAbortEvent != null)
        {
            _DMovieCenterActiveX_w32Events_PlayerAbortEvent(sender, e);
        }
    }
    /// <summary>
    /// Raises the event.
    /// </summary>
    internal void RaiseOnPlayerException(object sender, System.EventArgs e)
    {
        // Event Generation 
        if (_DMovieCenterActiveX_w32Events_PlayerExceptionEvent != null)
        {
            _DMovieCenterActiveX_w32Events_PlayerExceptionEvent(sender, e);
        }
    }
}

// This copy stays out of the build: the fuller one stands in its own file.
#if false
public class _DMovieCenterActiveX_w32Events_PlayerCompleteEvent
{
    /// <summary>
    /// lParam is carried over unchanged from the native completion notification; this class gives
    /// it no further meaning.
    /// </summary>
    public System.Int32 lParam;

    public _DMovieCenterActiveX_w32Events_PlayerCompleteEvent([System.Runtime.InteropServices.InAttribute()] System.Int32 lParam)
    {
        this.lParam = lParam;
    }
}
#endif
public delegate void _DMovieCenterActiveX_w32Events_PlayerCompleteEventHandler(object sender, _DMovieCenterActiveX_w32Events_PlayerCompleteEvent e);
}
