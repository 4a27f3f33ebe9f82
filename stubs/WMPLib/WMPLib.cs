// Stand-in for the Windows Media Player type library (Interop.WMPLib), which these machines
// lack: the play states that 002 WMPControl reads.
namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8,
        wmppsReady = 10
    }
}
