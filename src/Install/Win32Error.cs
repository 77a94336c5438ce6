/*
 * Turns a Win32 error code into the system's message text through FormatMessage, returning null
 * when the system has no text for it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Bramezo.Trip.TripSystem.Install
{
	#region Win32Error
	class Win32Error
	{
		private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
		private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
		private const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
		private const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
		private const uint FORMAT_MESSAGE_FROM_STRING = 0x00000400;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint FormatMessage( uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId, ref IntPtr lpBuffer, uint nSize, IntPtr pArguments );

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr LocalFree(IntPtr hMem);

		/// <summary>
		/// Must be called right after a P/Invoke declared with SetLastError = true, because
		/// GetLastWin32Error only records errors from such calls.
		/// </summary>
		public static string GetLastMessage()
		{
			return GetLastMessage( Marshal.GetLastWin32Error() );
		}

		public static string GetLastMessage( int nLastError )
		{
			IntPtr lpMessageBuffer = IntPtr.Zero;
			// ALLOCATE_BUFFER makes FormatMessage allocate the buffer itself, so it is freed with
			// LocalFree after copying. The ANSI read matches the ANSI entry point chosen by the
			// default DllImport character set.
			uint dwFormatResult = FormatMessage(
				FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS,
				IntPtr.Zero, (uint)nLastError, 0, ref lpMessageBuffer, 0,
				IntPtr.Zero );

			if( dwFormatResult == 0 )
			{
				return null;
			}

			string sMessage = Marshal.PtrToStringAnsi(lpMessageBuffer);
			LocalFree(lpMessageBuffer);

			return sMessage;
		}
	}
	#endregion Win32Error
}
