using System;
using NativeLayouts;

/// <summary>
/// The native side of the bridge: keeps the licensed state, reports the hard-coded expiry and
/// copies records.
/// </summary>
internal static class NativeMethods
{
	/// <summary>
	/// The hard-coded expiry instant (UTC) whose parts the getters report. Nothing here compares
	/// it with the clock.
	/// </summary>
	internal static readonly DateTime HardCodedExpiryUtc = new DateTime(2027, 12, 31, 23, 0, 0, DateTimeKind.Utc);

	/// <summary>True while the licence is checked out.</summary>
	internal static bool LicenseCheckedOut { get; private set; }

	internal static void setDorsaViaLicenseCheckedOut(bool ok) => LicenseCheckedOut = ok;

	internal static int gethardCodedExpiryYear() => HardCodedExpiryUtc.Year;

	internal static int gethardCodedExpiryMonth() => HardCodedExpiryUtc.Month;

	internal static int gethardCodedExpiryDayOfMonth() => HardCodedExpiryUtc.Day;

	internal static int gethardCodedExpiryHour() => HardCodedExpiryUtc.Hour;

	/// <summary>Copies the whole 32-byte record, not only its 8-byte field.</summary>
	internal static unsafe void AssignLongRecord32(LongRecord32* target, LongRecord32* source)
		=> Buffer.MemoryCopy(source, target, sizeof(LongRecord32), sizeof(LongRecord32));
}
