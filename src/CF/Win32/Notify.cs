/*
 * Asks Windows CE to run the named application when the given notification event occurs, and
 * throws WinAPIException if the call reports failure.
 */
using System.Runtime.InteropServices;

namespace EVNEBEX.Utility.CF.Win32
{
    public class Notify
    {
        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CeRunAppAtEvent(string pwszAppName, int lWhichEvent);

        public static void RunAppAtEvent(string appName, NotificationEvent whichEvent)
        {
            if (!CeRunAppAtEvent(appName, (int)whichEvent))
            {
                throw new WinAPIException("Cannot Set Notification Handler");
            }
        }
    }
}
