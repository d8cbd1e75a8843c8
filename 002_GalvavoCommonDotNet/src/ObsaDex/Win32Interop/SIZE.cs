/*
 * Width and height pair with sequential layout for P/Invoke calls, compared by value on both
 * fields, with a hash that XORs them.
 */
using System;
using System.Runtime.InteropServices;

namespace ObsaDex.Win32Interop
{
	/// <summary>
	/// The SIZE structure specifies the width and height of a rectangle.
	/// (http://msdn.microsoft.com/en-us/library/windows/desktop/dd145106(v=vs.85).aspx)
	/// </summary>
	/// <remarks>Use with PInvoke.</remarks>
	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public SIZE(Int32 x, Int32 y)
		{
			this.cx = x;
			this.cy = y;
		}

		public override bool Equals(object obj)
		{
			// Null or any object that is not a SIZE compares unequal.
			if (!(obj is SIZE))
				return false;

			var size = (SIZE)obj;
			return size.cx == this.cx && size.cy == this.cy;
		}

		public override string ToString()
		{
			return $"{{cx={this.cx}, cy={this.cy}}}";
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// XOR lets swapped sizes collide: (3,5) and (5,3) both hash to 6, but Equals still
				// tells them apart.
				return cx ^ cy;
			}
		}

		public static bool operator ==(SIZE Size1, SIZE Size2)
		{
			return Size1.Equals(Size2);
		}

		public static bool operator !=(SIZE Size1, SIZE Size2)
		{
			return !Size1.Equals(Size2);
		}

		public Int32 cx;
		public Int32 cy;
	}
}
