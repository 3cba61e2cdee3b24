using System.Runtime.InteropServices;
using System.Iec61131Lib;

namespace Eclr.Pcos
{
	/// <summary>
	/// Fixed 128-byte image holding the statistics of one task; the hex offsets in the comments
	/// must match FieldOffset.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 128)]
	public struct TInfo: IDcgNonGeneric
	{
		[FieldOffset(0)]
		public ushort Stacks;				// 0x00
		[FieldOffset(2)]
		public ushort Prio;					// 0x02
		/// <summary>
		/// Cycle time in microseconds.
		/// </summary>
		[FieldOffset(4)]
		public uint usPeriod; 			    // 0x04	RT info zyklus in us
		[FieldOffset(8)]
		public uint usWd;				    // 0x08 RT info Watchdog in us
		[FieldOffset(12)]
		public ushort msPeriod;				// 0x0C	RT info Period ms
		[FieldOffset(14)]
		public ushort msWd;                 // 0x0E RT info Watchdog ms
		/// <summary>
		/// Run-time and delay statistics, each as minimum, maximum and current value.
		/// </summary>
		[FieldOffset(16)]
		public uint usMinDur;               // 0x10	Task Ablauf Zeit in us min
		[FieldOffset(20)]
		public uint usMaxDur;               // 0x14	Task Ablauf Zeit in us max
		[FieldOffset(24)]
		public uint usCurDur;               // 0x18	Task Ablauf Zeit in us akt
		[FieldOffset(28)]
		public uint usMinDel;               // 0x1C	Task Ablauf Verzugs Zeit in us min
		[FieldOffset(32)]
		public uint usMaxDel;               // 0x20	Task Ablauf Verzugs Zeit in us max
		[FieldOffset(36)]
		public uint usCurDel;               // 0x24	Task Ablauf Verzugs Zeit in us akt
		[FieldOffset(40)]
		public ushort msMinDur;				// 0x28	Task Ablauf Zeit in ms min		
		[FieldOffset(42)]
		public ushort msMaxDur;				// 0x2A	Task Ablauf Zeit in ms max
		[FieldOffset(44)]
		public ushort msCurDur;				// 0x2C Task Ablauf Zeit in ms akt
		[FieldOffset(46)]
		public ushort msMinDel;				// 0x2E Task Ablauf Verzugs Zeit in ms min
		[FieldOffset(48)]
		public ushort msMaxDel;				// 0x30	Task Ablauf Verzugs Zeit in ms max
		[FieldOffset(50)]
		public ushort msCurDel;				// 0x32 Task Ablauf Verzugs Zeit in ms akt

		/// <summary>
		/// Bytes 52 to 87 are not used.
		/// </summary>
		[FieldOffset(88)]
		public IecStringEx NameStr;			// 0x58	Task Name
	}
};
