using System;
using System.Text;
using System.Runtime.InteropServices;

namespace EVNEBEX.Utility.CF.Win32
{
    /// <summary>
    /// A registry key, read through the device's HKEY handle it holds.
    /// </summary>
    public class RegistryKey
    {
        private const int ERROR_SUCCESS = 0;
        private const int REG_SZ = 1;
        private const int REG_DWORD = 4;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(uint hKey, string lpSubKey, int ulOptions, int samDesired, out uint phkResult);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(uint hKey, string lpValueName, IntPtr lpReserved, ref int lpType, byte[] lpData, ref int lpcbData);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCloseKey(uint hKey);

        private uint _hKey;
        private string _name;
        /// <summary>
        /// A root handle belongs to the system and is never closed.
        /// </summary>
        private bool _isRoot;

        /// <summary>
        /// Keys are only read here, so writable is not kept.
        /// </summary>
        public RegistryKey(uint hKey, string name, bool writable, bool isRoot)
        {
            _hKey = hKey;
            _name = name;
            _isRoot = isRoot;
        }

        ~RegistryKey()
        {
            Close();
        }

        /// <summary>
        /// Closes the key's handle now rather than when the key is collected.
        /// </summary>
        public void Close()
        {
            if (!_isRoot)
                RegCloseKey(_hKey);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Opens the sub key name ('\' between levels) for reading; null when there is no such key.
        /// </summary>
        public RegistryKey OpenSubKey(string name)
        {
            uint hKey;
            if (RegOpenKeyEx(_hKey, name, 0, 0, out hKey) != ERROR_SUCCESS)
                return null;
            return new RegistryKey(hKey, _name + "\\" + name, false, false);
        }

        /// <summary>
        /// The value name: a REG_DWORD as an int, a REG_SZ as a string, any other type as its
        /// bytes; null when there is no such value.
        /// </summary>
        public object GetValue(string name)
        {
            int type = 0;
            int size = 0;
            if (RegQueryValueEx(_hKey, name, IntPtr.Zero, ref type, null, ref size) != ERROR_SUCCESS)
                return null;

            byte[] data = new byte[size];
            if (RegQueryValueEx(_hKey, name, IntPtr.Zero, ref type, data, ref size) != ERROR_SUCCESS)
                return null;

            switch (type)
            {
                case REG_DWORD:
                    return BitConverter.ToInt32(data, 0);
                case REG_SZ:
                    // The data ends in its closing NUL.
                    return Encoding.Unicode.GetString(data, 0, size).TrimEnd('\0');
                default:
                    return data;
            }
        }
    }
}
