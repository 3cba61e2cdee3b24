/*
 * Static scheduler state for the PLC runtime. Init must run first: it allocates the system-event
 * table, reads timing limits from the SysMem2 block and sets thrdSupp, which every Task
 * constructor reads. The engine calls Schedule each tick; it lowers every task's periodRemain by
 * the elapsed time, invokes due idle tasks, counts down the watchdogs of running tasks, and sums
 * busy time over a load window. Run, Stop, Halt and AbortProcess write the mode bytes in M1_1, and
 * SubscribeEvent fills the SysEvtLst slots that CallSystemEventCB invokes.
 */
using System;
using System.Iec61131Lib;
using System.Threading;

namespace Eclr.Pcos
{
	public enum ResourceState: ushort
	{
		Unloaded,
		Stopped,
		Loaded,
		Running
	}

	public static class Resource
	{
		public static bool thrdSupp = false;

		public static ResourceState state = ResourceState.Stopped;

		public static Event[] SysEvtLst;
		public static ushort maxSysEvts;

		public static uint Tm2MaxLoadCalc = 0;
		public static uint LoadCount = 0; 
		public static uint MaxLoadCount = 0;
		public static uint DefaultCycle = 0;
		/// <summary>
		/// Both start at zero, so the first Schedule call closes a load window at once, holding
		/// only that tick's dt.
		/// </summary>
		private static uint cpuLoadCounter = 0;
		private static int currentCpuLoadTm = 0;

		public static uint MinFreeTick = 0;
		public static uint MinLdTm = 0;
		public static uint MaxLoadTm = 0;

		/// <summary>
		/// Load factors in 10 ms units. With the defaults, 1000000/10000 = 100 and 300000/10000 =
		/// 30, leaving 70. Task.Process sizes the default task's free time from the first two.
		/// </summary>
		public static uint fullCycFakt = 0;
		public static uint usedFakt = 0;
		public static uint nextFreeCycFakt = 0;

		public static uint LastTime = 0;
		public static ushort SchedPeriod = 0;

		unsafe public static void Init(ushort maxSysEvNum) 
		{
			maxSysEvts = (ushort)(maxSysEvNum + 1);
			SysEvtLst = new Event[maxSysEvts];

			SysMem2* s2_addr = (SysMem2*)M1_2.GetMemPtr();
			if (s2_addr != null)
			{
				// If any one of the four limits is zero, all four get defaults. ScheduleInterval
				// is never defaulted.
				if (s2_addr->MinFrTm == 0 || s2_addr->MinLdTm == 0 || s2_addr->MaxLdTm == 0 || s2_addr->LdCalcTm == 0)
				{
					s2_addr->MinFrTm = 4000; // 4ms Min Free Tick time
					s2_addr->MinLdTm = 300000; // in micro seconds
					s2_addr->MaxLdTm = 800000; // in micro seconds
					s2_addr->LdCalcTm = 1000000; // in micro seconds
				}

				MinFreeTick = s2_addr->MinFrTm;
				MinLdTm = s2_addr->MinLdTm;
				Tm2MaxLoadCalc = s2_addr->LdCalcTm;
				MaxLoadCount = Tm2MaxLoadCalc;
				MaxLoadTm = s2_addr->MaxLdTm;
				// Only the low 16 bits are kept. A value of zero makes Schedule measure the real
				// elapsed time instead.
				SchedPeriod = (ushort)s2_addr->ScheduleInterval;
			}

			fullCycFakt = Tm2MaxLoadCalc / 10000;
			usedFakt = MinLdTm / 10000;
			nextFreeCycFakt = fullCycFakt - usedFakt;

			thrdSupp = Environment.IsThreading();
		}

		public static void PreCycle() 
		{
			PcosDomain.PreCycle();
		}

		public static void PostCycle() 
		{
			PcosDomain.PostCycle();
		}


		public static void OnTimedEvent(object o)
		{
			Schedule();
		}


		unsafe public static Task CreateTask(string threadName, TaskType threadType, ushort priority, ThreadStart threadDelegate, TInfo* pTinfo)
		{
			Task ret = null;

			// A null delegate yields null and leaves usedTasks unchanged. Otherwise the Task
			// constructor links the new task into the list at Task.Anchor.
			if (threadDelegate != null)
			{
				// statistic
				M1_1.m1_1.usedTasks++;

				ret = new Task(threadName, threadType, priority, pTinfo);
				ret.Proc = threadDelegate;
			}
			return ret;
		}

		public static Event SubscribeEvent(string eventName, ushort sysEvent, ThreadStart eventDelegate)
		{
			Event ret = new Event();
			ret.Name = eventName;
			ret.EventProcess = eventDelegate;

			// Overwrites any earlier subscription in that slot. Unlike CallSystemEventCB, there is
			// no range check here.
			SysEvtLst[sysEvent] = ret;

			return ret;
		}

		public static void StartProcess()
		{
			for(Task tp = Task.Anchor; tp != null; tp = tp.Next)
			{
				tp.Start();
			}
			PcosDomain.Start();
		}

		public static void StopProcess()
		{
			PcosDomain.Stop();
		}

		public static void RestartProcess(ProgramStartMode mode)
		{
			PcosDomain.Restart((ushort)mode);
		}

		static void AbortProcess(SystemEvents ev)
		{
			state = ResourceState.Stopped;
			M1_1.m1_1.modeRUN = 0;
			M1_1.m1_1.modeSTOP = 1;
			PcosDomain.Abort((ushort)ev);
		}

		// stop from the engine
		[Export]
		static private void Stop()
		{
			state = ResourceState.Stopped;
			M1_1.m1_1.modeRUN = 0;
			M1_1.m1_1.modeSTOP = 1;
			LoadCount = 0;
			DefaultCycle = 0;
		}

		// halt from the engine
		[Export]
		static private void Halt()
		{
			// Each task's Halt refreshes its watchdog and sets haltRequested; Task.Process decides
			// what that flag does to the default task.
			M1_1.m1_1.modeRUN  = 0;
			M1_1.m1_1.modeSTOP = 0;
			M1_1.m1_1.modeHALT = 1;
			LoadCount = 0;
			DefaultCycle = 0;
			for(Task tp = Task.Anchor; tp != null; tp = tp.Next)
			{
				tp.Halt();
			}
		}

		[Export]
		static public void Run()
		{
			LastTime = Environment.GetMicroTickCount();
			LoadCount = 0;
			DefaultCycle = 0;
			M1_1.m1_1.modeRUN  = 1;
			M1_1.m1_1.modeSTOP = 0;
			M1_1.m1_1.modeHALT = 0;
			state = ResourceState.Running;
		}

		static public uint GetTimeStamp()
		{
			return Environment.GetMicroTickCount();
		}


		// called from Engine
		[Export]
		static public void Schedule()
		{
			// statistic
			M1_1.m1_1.plcTick++;

			uint dt = Resource.SchedPeriod;
			if (dt == 0)
			{
				uint newTime = Environment.GetMicroTickCount();
				// Unsigned subtraction survives tick wraparound: LastTime 0xFFFFFF00 and newTime
				// 0x100 give dt = 0x200 = 512.
				dt = newTime - LastTime;
				LastTime = newTime;
			}

			// rly time resource handling
			bool bTmResCalc = false;
			for (Task tp = Task.Anchor; tp != null; tp = tp.Next)
			{
				tp.periodRemain -= (int)dt;
				// Without threading, Invoke runs the task's Process synchronously inside this
				// loop, before any later task is checked.
				if (tp.Active == false)
				{
					// It's not running...
					if(tp.periodRemain <= 0)
					{
						// ... but time elapsed to invoke it
						tp.Invoke();
					}
				}
				else
				{
					// It's running...
					if(tp.Prio >= 2)    // not for DefaultTask and SystemEventTask
						bTmResCalc = true; 

					tp.watchdogRemain -= (int)dt;
					if (tp.watchdogRemain < 0)
					{
						// Watchdog elapsed
						tp.WatchdogElapsed();
						AbortProcess(SystemEvents.WatchDogExceeded);
						// Lower-priority tasks get no countdown this tick, but the load check
						// below still runs.
						break;
					}
				}
			}

			// CPU load calculation
			if (bTmResCalc)
			{
				// The whole dt counts once per tick whenever any qualifying task is active, so
				// load is measured at tick granularity.
				cpuLoadCounter += dt;
			}

			currentCpuLoadTm -= (int)dt;
			if (currentCpuLoadTm < 0)
			{
				LoadCount = cpuLoadCounter;
				// With the defaults the window is 1000000 µs and the limit is 800000 µs. Being
				// busy in more than 80% of the window therefore aborts.
				if(cpuLoadCounter > MaxLoadTm)
				{
					// Maximum CPU load exceeded
					ErrorLog.SetError((ushort)ErrorCodes.MaximumCpuLoadExceededQualifier, 
									  (ushort)ErrorCodes.MaximumCpuLoadExceededIdentifier,
									  PcosDomain.GetHandle());
				
					AbortProcess(SystemEvents.MaximumCpuLoadExceeded);
				}

				cpuLoadCounter = 0;
				currentCpuLoadTm = (int)Tm2MaxLoadCalc;
			}
		}

		[Export]
		static public void RaiseTaskEvent(ushort eventId)
		{
			Task tp = GetTaskEvent(eventId);
			if (tp != null)
			{
				// Without startRequested set, Process would return at once for an event task.
				tp.startRequested = true;
				tp.Invoke();
			}
		}

		[Export]
		static public void ProcessTaskEvent(ushort eventId)
		{
			Task tp = GetTaskEvent(eventId);
			if (tp != null)
			{
				tp.startRequested = true;
				// Resetting periodRemain to Period makes the delay statistic 0. Process then runs
				// on the caller's thread.
				tp.watchdogRemain = (int)tp.Watchdog;
				tp.periodRemain = (int)tp.Period;
				tp.Process();
			}
		}

		[Export]
		static public Task GetTaskEvent(ushort eventId)
		{
			Task tp, ret = null;
			for(tp = Task.Anchor; tp != null; tp = tp.Next)
			{
				if(tp.Type == TaskType.TaskEvent && tp.EventId == eventId)
				{
					ret = tp;
					break;
				}		
			}
			return ret;
		}

		[Export]
		static void CallSystemEventCB(ushort sysEvent)
		{
			// Out-of-range numbers and empty slots are ignored.
			if (sysEvent < maxSysEvts)
			{
				Event ev = SysEvtLst[sysEvent];
				if (ev != null)
				{
					ev.Invoke();
				}
			}
		}

		public static void InvokeSystemEvent(SystemEvents ev)
		{
			CallSystemEventCB((ushort)ev);
		}
	}
}
