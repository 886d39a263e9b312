/*
 * Declares opaque value types that reserve a fixed number of bytes for native code to fill. Each
 * struct names a single long or int field, and the Size argument pads it out to the stated total,
 * so C# sees only that first field. Only LongRecord32 has behaviour: a pointer-based assignment
 * that hands the copy to a native routine.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
	/// <summary>
	/// With Size = 32, the struct occupies 32 bytes even though the long field covers only the
	/// first 8. The other 24 bytes are reachable only through native code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct LongRecord32
	{
		private long data;

		[SpecialName]
		public unsafe static void AssignFrom(LongRecord32* target, LongRecord32* source)
		{
			// A null target skips the native copy without any error, and source is passed on
			// unchecked.
			if (target != null)
			{
				NativeMethods.AssignLongRecord32(target, source);
			}
		}
	}
}

[StructLayout(LayoutKind.Sequential, Size = 35)]
[UnsafeValueType]
[NativeCppClass]
internal struct LongRecord35
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct LongRecord36
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
[UnsafeValueType]
internal struct LongRecord38
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[UnsafeValueType]
[NativeCppClass]
internal struct LongRecord39
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct LongRecord40
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 45)]
[NativeCppClass]
[UnsafeValueType]
internal struct LongRecord45
{
	private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[UnsafeValueType]
[NativeCppClass]
internal struct LongRecord47
{
	private long data;
}

/// <summary>
/// IntRecord28 and IntRecord28B have the same size and field but are distinct types, so a pointer
/// to one does not implicitly convert to the other.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct IntRecord28
{
	private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct IntRecord20
{
	private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct IntRecord28B
{
	private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct IntRecord36
{
	private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct IntRecord12
{
	private int data;
}
