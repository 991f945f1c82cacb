using System;
using System.Runtime.InteropServices;
using EVNEBEX.Utility.CF.Win32;

namespace EVNEBEX.Utility.CF.IO
{
	/// <summary>
	/// Retrieve ObjectStore size and free space.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ObjectStoreInformation
	{
		/// <summary>
		/// Field order and int width must match the native structure exactly, since the struct is
		/// filled by copying its layout from native code.
		/// </summary>
		public int StoreSize;
		public int FreeSize;

		/// <summary>
		/// SetLastError keeps the native error code readable through Marshal.GetLastWin32Error
		/// after a failed call.
		/// </summary>
		[DllImport("coredll", EntryPoint="GetStoreInformation", SetLastError=true)]
		private static extern int GetStoreInformationCE(out ObjectStoreInformation lpsi);

		/// <summary>
		/// Retrieve store information.
		/// </summary>
		/// <returns>ObjectStoreInformation structure.</returns>
		public static ObjectStoreInformation GetStoreInformation()
		{
			// Tell the store we want information.
			try
			{
				ObjectStoreInformation si;

				// Retrieve store information; zero means the call failed.
                if( GetStoreInformationCE(out si) == 0 )
					throw new WinAPIException( "Error retrieving ObjectStoreInformation.");

				// Done....
				return si;
			}
			catch( Exception )
			{
				throw new WinAPIException( "Error retrieving ObjectStoreInformation.");
			}
		}
	}
}
