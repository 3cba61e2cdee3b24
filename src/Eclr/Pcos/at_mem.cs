/*
 * Fixed-layout system memory blocks placed in the M1 and M2 areas. M1_1 holds the tick, task-count
 * and mode bytes that Resource writes. M1_2 hands Resource.Init a pointer to the SysMem2 limits,
 * and M2_1 holds the flag that turns off millisecond statistics in Task.Process.
 */
using System.Runtime.InteropServices;
using System.Iec61131Lib; // Import AT_M1, AT_M2

namespace Eclr.Pcos
{
	[AT_M1(0, 16)]
	static public class M1_1 
	{ 
		static public SysMem1 m1_1; 
	}

	/// <summary>
	/// The SysMem2 block of the M1 area, right after M1_1's 16 bytes. It lies in unmanaged memory,
	/// so its address stays put and a host can write the limits there before Resource.Init.
	/// </summary>
	[AT_M1(16, 64)]
	unsafe static public class M1_2
	{
		/// <summary>
		/// The block is allocated zeroed, so unless a value is written first every limit is 0 and
		/// Resource.Init substitutes its defaults.
		/// </summary>
		static SysMem2* m1_2 = (SysMem2*)NativeMemory.AllocZeroed((nuint)sizeof(SysMem2));

		static public void* GetMemPtr()
		{
			return m1_2;
		}
	}

	[AT_M2(0, 4)]
	static public class M2_1
	{
		static public Sys2Mem2 m2_1;
	}

	[StructLayout(LayoutKind.Explicit, Size = 6)]
	public struct RedundancyDiag
	{
		[FieldOffset(0)]
		public short uRole;
		[FieldOffset(2)]
		public short uSyncLink;
		[FieldOffset(4)]
		public short uSwitchCount;
	}

	/// <summary>
	/// The size is 12 while the fields end with byte 8, so bytes 9 to 11 carry no field.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public struct SysMem1
	{
		[FieldOffset(0)]
		public uint plcTick;
		[FieldOffset(4)]
		public short usedTasks;
		[FieldOffset(6)]
		public byte modeSTOP;
		[FieldOffset(7)]
		public byte modeRUN;
		[FieldOffset(8)]
		public byte modeHALT;
	}

	[StructLayout(LayoutKind.Explicit, Size = 64)]
	public struct SysMem2
	{
		[FieldOffset(0)]
		public ushort usTickPerSec;
		[FieldOffset(2)]
		public ushort SchedCorrection;
		[FieldOffset(4)]
		public uint MaxErr;
		[FieldOffset(8)]
		public uint NumErr;
		[FieldOffset(12)]
		public short maxTask;
		[FieldOffset(14)]
		public short MaxSysTasks;
		[FieldOffset(16)]
		public byte On;
		[FieldOffset(17)]
		public byte Ld;
		[FieldOffset(18)]
		public byte Force;
		[FieldOffset(19)]
		public byte Bp;
		[FieldOffset(20)]
		public byte Pf;
		/// <summary>
		/// Offset 21 is skipped. As a ushort, MinFrTm holds at most 65535 µs.
		/// </summary>
		[FieldOffset(22)]
		public ushort MinFrTm;
		[FieldOffset(24)]
		public uint MinLdTm;
		[FieldOffset(28)]
		public uint MaxLdTm;
		[FieldOffset(32)]
		public uint LdCalcTm;
		[FieldOffset(36)]
		public uint ScheduleInterval;
	}

	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public struct Sys2Mem2
	{
		[FieldOffset(0)]
		public byte DisMsCalc;
	}
}

namespace System.Iec61131Lib
{
	/// <summary>
	/// AT_M1 and AT_M2 report M1 and M2 through their Area property.
	/// </summary>
	public enum LocationPrefix
	{
		I = 1,
		Q = 2,
		M0 = 3,
		M1 = 4,
		M2 = 5,
		M3 = 6
	}
}
