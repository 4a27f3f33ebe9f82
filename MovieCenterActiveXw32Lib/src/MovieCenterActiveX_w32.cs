using System.Runtime.InteropServices;

namespace MovieCenterActiveX_w32Lib
{
    /// <summary>
    /// The coclass interface: the control's dispatch interface and its events, created as
    /// MovieCenterActiveX_w32Class.
    /// </summary>
    [ComImport()]
    [Guid("EDAC4A3E-8455-4334-BA41-F7306DC6E7C9")]
    [CoClass(typeof(MovieCenterActiveX_w32Class))]
    public interface MovieCenterActiveX_w32 : _DMovieCenterActiveX_w32, _DMovieCenterActiveX_w32Events_Event
    {
    }
}
