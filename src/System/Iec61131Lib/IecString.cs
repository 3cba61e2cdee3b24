using System;
using System.Runtime.InteropServices;

namespace System.Iec61131Lib
{
	/// <summary>
	/// Head of an IEC string: its maximum and current length as shorts. The characters follow the
	/// head, one byte each and zero-terminated, inside the struct that holds it, so an IecStringEx
	/// is only used in place.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct IecStringEx
	{
		public short maximumLength;
		public short currentLength;

		/// <summary>
		/// Stores s after the head; a longer string is cut at maximumLength.
		/// </summary>
		public void Init(string s)
		{
			byte* chars = GetIecString();
			int len = Math.Min(s.Length, maximumLength);
			for (int i = 0; i < len; i++)
			{
				chars[i] = (byte)s[i];
			}
			chars[len] = 0;
			currentLength = (short)len;
		}

		public static void Copy(string s, ref IecStringEx dest)
		{
			dest.Init(s);
		}

		/// <summary>
		/// The zero-terminated characters after the head.
		/// </summary>
		public byte* GetIecString()
		{
			fixed (IecStringEx* head = &this)
			{
				return (byte*)(head + 1);
			}
		}
	}

	/// <summary>
	/// An IEC STRING[80]: the head s, then room for 80 characters and the terminating zero.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4 + 80 + 1)]
	public struct IecString80
	{
		public IecStringEx s;

		public IecString80()
		{
			s.maximumLength = 80;
		}
	}
}
