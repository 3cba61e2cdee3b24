/*
 * Shared definitions for the runtime. They include PLC-visible callback interfaces, one per stop,
 * restart or runtime-error event, and native structs. They also include the enums that the
 * scheduler and error log use for start modes, error codes, task kinds and system event numbers.
 */
namespace Eclr.Pcos
{
	[PlcVisible(true)]
	public interface IStopEvent
	{
		void Stop();
	}

	[PlcVisible(true)]
	public interface IColdStartEvent
	{
		void ColdStart();
	}

	[PlcVisible(true)]
	public interface IHotStartEvent
	{
		void HotStart();
	}

	[PlcVisible(true)]
	public interface IWarmStartEvent
	{
		void WarmStart();
	}

	[PlcVisible(true)]
	public interface IWatchdogErrorEvent
	{
		void WatchdogError();
	}

	[PlcVisible(true)]
	public interface ICpuOverloadErrorEvent
	{
		void CpuOverloadError();
	}

	[PlcVisible(true)]
	public interface IDivisionByZeroErrorEvent
	{
		void DivisionByZeroError();
	}

	[PlcVisible(true)]
	public interface IStackOverflowErrorEvent
	{
		void StackOverflowError();
	}

	[PlcVisible(true)]
	public interface IArrayBoundaryErrorEvent
	{
		void ArrayBoundaryError();
	}
	
	[PlcVisible(true)]
	public interface IStringErrorEvent
	{
		void StringError();
	}

	[Native]
	public struct IOGroup
	{
		public ushort[] param;
		public uint addr;
		public uint size;
	}

	[Native]
	public struct IecStringHead
	{
		public short Capacity;
		public short Length;
	}

	/// <summary>
	/// These values match the first three SystemEvents, and RestartProcess passes them on as
	/// ushort.
	/// </summary>
	public enum ProgramStartMode : ushort
	{
		ColdStart = 0,
		WarmStart = 1,
		HotStart = 2
	}

	/// <summary>
	/// Members pair a qualifier and an identifier for ErrorLog.SetError. Many share a value: every
	/// qualifier is 0x8000, and FileErrorIdentifier and TestInfoError are both 3. A value therefore
	/// does not map back to one unique name.
	/// </summary>
	public enum ErrorCodes : ushort
	{
		WatchdogErrorQualifier = 0x8000,
		WatchdogErrorIdentifier = 1,

		MaximumCpuLoadExceededQualifier = 0x8000,
		MaximumCpuLoadExceededIdentifier = 2,

		FileErrorQualifier = 0x8000,
		FileErrorIdentifier = 3,
		TestInfoErrorQualifier = 0x8000,

		TestInfoError = 3,
		TestInfoSringError = 4,

		StrErrPlcStopQualifier = 0x8000,
		StrErrPlcStopIdentifier = 16,
		StrErrNoPlcStopQualifier = 0x8000,
		StrErrNoPlcStopIdentifier = 17,
		StrErrOutputTooShortQualifier = 0x8000,
		StrErrOutputTooShortIdentifier = 18,
		StrErrInputTooShortQualifier = 0x8000,
		StrErrInputTooShortIdentifier = 19,
		StrErrInvParQualifier = 0x8000,
		StrErrInvParIdentifier = 20,
		StrErrIdenticalQualifier = 0x8000,
		StrErrIdenticalIdentifier = 21,
		StrErrInvCmpQualifier = 0x8000,
		StrErrInvCmpIdentifier = 22,
		StrErrInvDTypeQualifier = 0x8000,
		StrErrInvDTypeIdentifier = 23,
		StrErrFormatStrQualifier = 0x8000,
		StrErrFormatStrIdentifier = 24,
		StrErrInvValQualifier = 0x8000,
		StrErrInvValIdentifier = 25,
		StrErrStrCnvQualifier = 0x8000,
		StrErrStrCnvIdentifier = 26,

		NoWarmStarQual = 0x8000,
		NoWarmStartID = 27,

		/// <summary>
		/// Takes the value 28, one past NoWarmStartID.
		/// </summary>
		MaxErrors
	}

	/// <summary>
	/// The Task constructor gives TaskEvent a period of Int32.MaxValue and ServiceTask a period of
	/// 100000 µs. Process recomputes the DefaultTask period after each run.
	/// </summary>
	public enum TaskType: ushort
	{
		Cyclic = 1,
		TaskEvent = 2,
		DefaultTask = 3,
		ServiceTask = 4
	}

	/// <summary>
	/// These values are used as indexes into Resource.SysEvtLst, which has only as many slots as
	/// Init was given. Numbers 13 to 31 and 60 have no member.
	/// </summary>
	public enum SystemEvents: ushort
	{
		ColdStart = 0,
		WarmStart = 1,
		HotStart = 2,
		Stop = 3,
		WatchDogExceeded = 4,
		MaximumCpuLoadExceeded = 5,
		ExcDiv0 = 6,
		ExcStack = 7,
		ExcBound = 8,
		ExcString = 9,
		ExcSystem = 10,
		RetainMasterInit = 11,
		ClrOut = 12,
		OEM32 = 32,
		OEM33 = 33,
		OEM34 = 34,
		OEM35 = 35,
		OEM36 = 36,
		OEM37 = 37,
		OEM38 = 38,
		OEM39 = 39,
		OEM40 = 40,
		OEM41 = 41,
		OEM42 = 42,
		OEM43 = 43,
		OEM44 = 44,
		OEM45 = 45,
		OEM46 = 46,
		OEM47 = 47,
		OEM48 = 48,
		OEM49 = 49,
		OEM50 = 50,
		OEM51 = 51,
		OEM52 = 52,
		OEM53 = 53,
		OEM54 = 54,
		OEM55 = 55,
		OEM56 = 56,
		OEM57 = 57,
		OEM58 = 58,
		OEM59 = 59,
		OEM61 = 61,
		OEM62 = 62,
		OEM63 = 63,
		OEM64 = 64,
		/// <summary>
		/// Implicitly 65, one past OEM64.
		/// </summary>
		MaxSystemEvents
	}
};
