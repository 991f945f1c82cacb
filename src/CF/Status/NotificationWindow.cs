namespace EVNEBEX.Utility.CF.Status
{
    using System;
    using EVNEBEX.Utility.CF.Windows.Forms;
    using Microsoft.WindowsCE.Forms;

    /// <summary>
    /// Change event handler.
    /// </summary>
    /// <param name="sender">
    /// Sender object.
    /// </param>
    /// <param name="args">
    /// Change arguments.
    /// </param>
    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    /// <summary>
    /// Arguments of a change: the new value, set before subscribers are told.
    /// </summary>
    public class ChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The new value.
        /// </summary>
        private object _value;

        /// <summary>
        /// Set the new value.
        /// </summary>
        /// <param name="value">
        /// New value.
        /// </param>
        public void SetValue(object value)
        {
            this._value = value;
        }

        /// <summary>
        /// The new value.
        /// </summary>
        public object Value
        {
            get { return this._value; }
        }
    }

    /// <summary>
    /// Message window that raises Changed when it receives the registry notification message.
    /// </summary>
    public class NotificationWindow : MessageWindow
    {
        /// <summary>
        /// The message Notification registers.
        /// </summary>
        internal const int WM_CHANGED = 0x8001;

        /// <summary>
        /// Registry change event handler.
        /// </summary>
        public event ChangeEventHandler Changed;

        /// <summary>
        /// Create the window.
        /// </summary>
        /// <returns>
        /// The window.
        /// </returns>
        public static NotificationWindow Create()
        {
            NotificationWindow window = new NotificationWindow();

            if (window.Hwnd == IntPtr.Zero)
            {
                throw new WindowException("NotificationWindow: Cannot create window");
            }

            return window;
        }

        /// <summary>
        /// Raise Changed for the registry notification message.
        /// </summary>
        /// <param name="m">
        /// Message.
        /// </param>
        protected override void WndProc(ref Message m)
        {
            ChangeEventHandler changed = this.Changed;

            if (m.Msg == WM_CHANGED && changed != null)
            {
                changed(this, new ChangeEventArgs());
            }

            base.WndProc(ref m);
        }
    }
}
