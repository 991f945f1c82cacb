/*
 * Defines an ApplicationException subtype that carries only a message.
 */
using System;

namespace EVNEBEX.Utility.CF.Windows.Forms
{
    public class WindowException : ApplicationException
    {
        public WindowException(string message)
            : base(message) { }
    }
}
