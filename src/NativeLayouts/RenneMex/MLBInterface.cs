/*
 * Exposes static pass-through calls into native code that set a license-checkout flag and read
 * four expiry components. It also provides an IDisposable shell whose Dispose(bool) does no
 * cleanup.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneMex
{
	public class MLBInterface : IDisposable
	{
		public MLBInterface()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public static void setDorsaViaLicenseCheckedOut([MarshalAs(UnmanagedType.U1)] bool ok)
		{
			NativeMethods.setDorsaViaLicenseCheckedOut(ok);
		}

		/// <summary>
		/// Each expiry getter returns the native int unchanged. Year, month, day and hour are
		/// fetched in separate calls, and nothing here combines or validates them.
		/// </summary>
		public static int gethardCodedExpiryYear()
		{
			return NativeMethods.gethardCodedExpiryYear();
		}

		public static int gethardCodedExpiryMonth()
		{
			return NativeMethods.gethardCodedExpiryMonth();
		}

		public static int gethardCodedExpiryDayOfMonth()
		{
			return NativeMethods.gethardCodedExpiryDayOfMonth();
		}

		public static int gethardCodedExpiryHour()
		{
			return NativeMethods.gethardCodedExpiryHour();
		}
	}
}
