namespace EVNEBEX.Utility.CF.Status
{
    using System;
    using System.Threading;
    using EVNEBEX.Utility.CF.Win32;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A standard registry notification.
    /// </summary>
    public class Notification : IDisposable
    {
        /// <summary>
        /// The notification window.
        /// </summary>
        private NotificationWindow _notificationWindow;

        /// <summary>
        /// THe handle to the notification
        /// </summary>
        private IntPtr _notifyHandle;

        /// <summary>
        /// root key.
        /// </summary>
        private uint _rootKey;

        /// <summary>
        /// Sub key.
        /// </summary>
        private string _subKey;

        /// <summary>
        /// value we are monitoring.
        /// </summary>
        private string _valueName;

        /// <summary>
        /// Mask to monitor.
        /// </summary>
        private uint _mask;

        /// <summary>
        /// Registration result
        /// </summary>
        enum RegistrationResult
        {
            /// <summary>
            ///  S_OK.
            /// </summary>
            S_OK = 0,

            /// <summary>
            /// E_INVALIDARG.
            /// </summary>
            E_INVALIDARG = unchecked((int)0x80070057),

            /// <summary>
            /// E_ALREADY_REGISTERED
            /// </summary>
            E_ALREADY_REGISTERED = 1242,
        }

        /// <summary>
        /// Event handler.
        /// </summary>
        private ChangeEventHandler _changed;

        /// <summary>
        /// Registry notification.
        /// </summary>
        /// <param name="hNotify">
        /// Notification handle
        /// </param>
        /// <returns>
        /// r-value.
        /// </returns>
        [DllImport("ossvcs.dll", EntryPoint = "#343", SetLastError = true)]
        public static extern int RegistryCloseNotification(IntPtr hNotify);

        /// <summary>
        /// Register the notification.
        /// </summary>
        /// <param name="hKey">
        /// Key to watch.
        /// </param>
        /// <param name="pszSubKey">
        /// Sub-key.
        /// </param>
        /// <param name="pszValueName">
        /// Value.
        /// </param>
        /// <param name="hWnd">
        /// Window handle.
        /// </param>
        /// <param name="msg">
        /// Message.
        /// </param>
        /// <param name="dwUserData">
        /// User defined data.
        /// </param>
        /// <param name="pCondition">
        /// Condition pointer.
        /// </param>
        /// <param name="phNotify">
        /// Notification handle.
        /// </param>
        /// <returns>
        /// r-value.
        /// </returns>
        [DllImport("ossvcs.dll", EntryPoint = "#341", SetLastError = true)]
        public static extern int RegistryNotifyWindow(
            uint hKey,
            string pszSubKey,
            string pszValueName,
            IntPtr hWnd,
            uint msg,
            int dwUserData,
            IntPtr pCondition,
            ref IntPtr phNotify);

        /// <summary>
        /// Registry change event handler
        /// </summary>
        public event ChangeEventHandler Changed
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._changed += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._changed -= value;
            }
        }

        /// <summary>
        /// Dispose of the object.
        /// </summary>
        public void Dispose()
        {
            // Clean up resources.
            this.Dispose(true);

            // The object no longer needs to be finalized, so remove it
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern switcheroo.
        /// </summary>
        /// <param name="disposing">
        /// Are we disposing or finalizing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // After the first call, later calls release nothing.
            if (!(this._disposed))
            {
                // The window is a managed object, so it is only touched when disposing.
                if ((disposing) && this._notificationWindow != null)
                {
                    this._notificationWindow.Dispose();
                    this._notificationWindow = null;
                }

                // The notify handle is released on both the disposing and the finalizing path,
                // then cleared so it is never closed twice.
                if (this._notifyHandle != IntPtr.Zero)
                {
                    RegistryCloseNotification(this._notifyHandle);
                    this._notifyHandle = IntPtr.Zero;
                }
            }

            this._disposed = true;
        }

        /// <summary>
        /// Already diposed flag.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Bit mask.
        /// </summary>
        private bool _useMask = false;

        /// <summary>
        /// Delay time
        /// </summary>
        private Int32 _delay = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootKey">
        /// Root key to monitor.
        /// </param>
        /// <param name="subKey">
        /// SubKey to watch.
        /// </param>
        /// <param name="valueName">
        /// Value to monitor.
        /// </param>
        public Notification(uint rootKey, string subKey, string valueName, Int32 delay)
        {
            // Construction does not register anything. No events arrive until StartMonitor is
            // called.
            this._notifyHandle = IntPtr.Zero;
            this._rootKey = rootKey;
            this._subKey = subKey;
            this._valueName = valueName;
            this._delay = delay;
            this._useMask = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rootKey">
        /// Root key to monitor.
        /// </param>
        /// <param name="subKey">
        /// SubKey to watch.
        /// </param>
        /// <param name="valueName">
        /// Value to monitor.
        /// </param>
        /// <param name="mask">
        /// Bit mask.
        /// </param>
        public Notification(uint rootKey, string subKey, string valueName, Int32 delay, uint mask)
        {
            this._notifyHandle = IntPtr.Zero;
            this._rootKey = rootKey;
            this._subKey = subKey;
            this._valueName = valueName;
            this._delay = delay;
            // A mask of 0 still sets _useMask, but ApplyBitMask then leaves the value untouched.
            this._useMask = true;
            this._mask = mask;
        }

        /// <summary>
        /// Handle the notifcation window changed event.
        /// </summary>
        /// <param name="sender">
        /// Sender object.
        /// </param>
        /// <param name="args">
        /// Change arguments.
        /// </param>
        private void notificationWindow_Changed(object sender, ChangeEventArgs args)
        {
            // With no subscriber the change is dropped, and neither the delay nor the registry
            // read happens.
            if (this._changed != null)
            {
                // If there is a delay required
                if (_delay > 0)
                {
                    // The delay is in seconds and blocks the thread raising the window's Changed
                    // event for its full length. A zero or negative delay means no wait.
                    Thread.Sleep(_delay * 1000);
                }

                // The value is read fresh after the delay. It is null when the root is not one of
                // the four handled handles or the sub key cannot be opened.
                object val = this.GetRegistryValue();

                if (_useMask)
                {
                    // Masking runs only for the masked constructor. A mask of 0 or a null value
                    // passes through unchanged.
                    val = Notification.ApplyBitMask(val, this._mask);
                }

                args.SetValue(val);
                this._changed(this, args);
            }
        }

        /// <summary>
        /// Apply the bitmask.
        /// </summary>
        /// <param name="val">
        /// Value to mask.
        /// </param>
        /// <param name="bitMask">
        /// Mask to apply.
        /// </param>
        /// <returns>
        /// Masked result.
        /// </returns>
        private static object ApplyBitMask(object val, uint bitMask)
        {
            // Mask off the value and shift the field down to bit zero.
            if ((val != null) && (bitMask != 0))
            {
                // The stored value must be a boxed int. Any other boxed type makes this unbox
                // throw InvalidCastException, and the exception reaches whoever raised the
                // window's Changed event.
                uint result = ((uint)(int)val) & bitMask;

                // Get the bit field
                int shift = 0;
                // This counts the mask's trailing zero bits. The bitMask != 0 guard above is what
                // keeps it from looping forever. Example: mask 0x0C with value 0x0E gives 0x0E &
                // 0x0C = 0x0C, shift 2, result 3.
                while ((bitMask & 0x01) == 0)
                {
                    bitMask >>= 1;
                    shift++;
                }

                result >>= shift;

                val = (int)result;
            }

            return val;
        }

        /// <summary>
        /// Get the value from the registry/
        /// </summary>
        /// <returns>
        /// Value from the registry.
        /// </returns>
        protected virtual object GetRegistryValue()
        {
            RegistryKey regKey = null;

            // Only these four root handles can be read back. Registration still accepts any root,
            // so another root gives change events whose value is null.
            switch (this._rootKey)
            {
                case 0x80000000u:
                    regKey = EVNEBEX.Utility.CF.Win32.Registry.ClassesRoot;
                    break;
                case 0x80000001u:
                    regKey = EVNEBEX.Utility.CF.Win32.Registry.CurrentUser;
                    break;
                case 0x80000002u:
                    regKey = EVNEBEX.Utility.CF.Win32.Registry.LocalMachine;
                    break;
                case 0x80000003u:
                    regKey = EVNEBEX.Utility.CF.Win32.Registry.Users;
                    break;
            }

            if (regKey != null)
            {
                RegistryKey key = regKey.OpenSubKey(this._subKey);

                if (key != null)
                {
                    object value = key.GetValue(this._valueName);
                    key.Close();
                    return value;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Start monitoring for events.
        /// </summary>
        public void StartMonitor()
        {
            this.RegisterTransient();
        }

        /// <summary>
        /// Register transient. 
        /// </summary>
        private void RegisterTransient()
        {
            // The window is created and hooked only once. Calling StartMonitor again reuses it
            // instead of adding a second Changed handler.
            if (this._notificationWindow == null)
            {
                this._notificationWindow = NotificationWindow.Create();

                // Hook up onto the notification window's changed event. 
                this._notificationWindow.Changed += new ChangeEventHandler(this.notificationWindow_Changed);
            }

            // The registration handle is written into _notifyHandle, which Dispose later closes.
            int result = Notification.RegistryNotifyWindow(
                this._rootKey,
                this._subKey,
                this._valueName,
                this._notificationWindow.Hwnd,
                NotificationWindow.WM_CHANGED,
                0,
                IntPtr.Zero,
                ref this._notifyHandle);

            // Any result other than S_OK throws. The window stays created and hooked, so Dispose
            // must still be called to release it.
            switch (result)
            {
                case ((int)RegistrationResult.E_INVALIDARG):
                    throw new Exception("RegisterTransient:RegistryNotifyWindow InvalidArgs");

                case ((int)RegistrationResult.E_ALREADY_REGISTERED):
                    throw new Exception("RegisterTransient:RegistryNotifyWindow Already Registered");

                case ((int)RegistrationResult.S_OK):
                    break;

                default:
                    throw new Exception(String.Format("RegisterTransient:RegistryNotifyWindow Unknown retval: {0}", result));
            }
        }
    }
}
