// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms MessageWindow and Message.
// There is no window system behind it: Hwnd is the native function pointer of a window procedure
// delegate, and a native caller (the ossvcs stand-in) delivers a message by calling it.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// A window message as WndProc receives it.
    /// </summary>
    public struct Message
    {
        private int _msg;

        internal Message(int msg)
        {
            _msg = msg;
        }

        /// <summary>
        /// The message number.
        /// </summary>
        public int Msg
        {
            get { return _msg; }
        }
    }

    /// <summary>
    /// A window that only receives messages.
    /// </summary>
    public class MessageWindow : IDisposable
    {
        private delegate IntPtr WindowProcedure(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Kept in a field so the delegate lives as long as the window and its pointer stays valid.
        /// </summary>
        private WindowProcedure _windowProcedure;
        private IntPtr _hwnd;

        public MessageWindow()
        {
            _windowProcedure = new WindowProcedure(__WindowProcedure);
            _hwnd = Marshal.GetFunctionPointerForDelegate(_windowProcedure);
        }

        /// <summary>
        /// The window handle: IntPtr.Zero once disposed.
        /// </summary>
        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        private IntPtr __WindowProcedure(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Message m = new Message(msg);
            WndProc(ref m);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Receives each message sent to Hwnd.
        /// </summary>
        protected virtual void WndProc(ref Message m)
        {
        }

        public void Dispose()
        {
            _hwnd = IntPtr.Zero;
        }
    }
}
