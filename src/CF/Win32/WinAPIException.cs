using System;
using System.Runtime.InteropServices;

namespace EVNEBEX.Utility.CF.Win32
{
    /// <summary>
    /// Error type for failed native calls, derived from ApplicationException. The message carries
    /// the native error code of the failed call.
    /// </summary>
    public class WinAPIException : ApplicationException
    {
        public WinAPIException(string message)
            : base(message + " (error " + Marshal.GetLastWin32Error() + ")") { }
    }
}
