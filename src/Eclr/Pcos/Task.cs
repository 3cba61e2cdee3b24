/*
 * A PLC task plus the static list at Anchor, which the constructor keeps sorted by descending Prio
 * and Resource walks every tick. Resource.Schedule lowers periodRemain and watchdogRemain and
 * calls Invoke. Invoke either signals the task's thread, whose taskBody runs Process, or runs
 * Process directly. Process records start delay and run time in the TInfo block, calls Proc, and
 * for the default task computes the next period.
 */
using System;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Iec61131Lib;

namespace Eclr.Pcos
{
	public class Task: DcgNonGeneric
	{
		public string		  Name;
		public Thread         Thread;
		public ThreadStart	  Proc;
		public TaskType		  Type;
		public uint           Period;
		public uint           Watchdog;
		public ushort		  EventId;
		public ushort		  Prio;
		public Task           Next;
		public ThreadStart	  CBEndOfTask;
		public bool			  Active;
		public AutoResetEvent Are;
		public unsafe TInfo*  pTinfo;

		unsafe public Task(string tName, TaskType tType, ushort tPrio, TInfo* tInfo)
		{
			Name = tName;
			Type = tType;
			Prio = tPrio;
			pTinfo = tInfo;

			// Int32.MaxValue keeps the int casts of watchdogRemain positive until SetWatchdog sets
			// another value.
			Watchdog = (uint)Int32.MaxValue;
			watchdogRemain = (int)Watchdog;

			if (Type == TaskType.TaskEvent)
			{
				Period = (uint)Int32.MaxValue;
				periodRemain = (int)Period;
			}

			// Cyclic and default tasks keep Period 0, so periodRemain starts at 0 and the first
			// Schedule tick invokes them.
			if (Type == TaskType.ServiceTask)
			{
				Period = 100000;
				periodRemain = (int)Period;
			}

			if (Resource.thrdSupp)
			{
				// Prio is clamped only when threads are used. pTinfo->Prio stores 18 - Prio, so
				// Prio 18 shows as 0 and Prio 2 as 16.
				if (Prio > 18)
					Prio = 18;

				Are = new AutoResetEvent(false);

				Thread = new Thread(taskBody);
				Thread.Priority = (ThreadPriority)Prio;
			}

			if (pTinfo != null)
			{
				pTinfo->NameStr.maximumLength = 35;
				pTinfo->NameStr.Init(Name);
				pTinfo->Prio = (ushort)(18 - Prio);

				pTinfo->usCurDel = 0;
				pTinfo->usMinDel = uint.MaxValue;
				pTinfo->usMaxDel = 0;
				pTinfo->msCurDel = 0;
				pTinfo->msMinDel = ushort.MaxValue;
				pTinfo->msMaxDel = 0;

				pTinfo->usCurDur = 0;
				pTinfo->usMinDur = uint.MaxValue;
				pTinfo->usMaxDur = 0;
				pTinfo->msCurDur = 0;
				pTinfo->msMinDur = ushort.MaxValue;
				pTinfo->msMaxDur = 0;
			}

			insertTask(this);
		}

		public void Invoke()
		{
			Active = true;
			watchdogRemain = (int)Watchdog;
			periodRemain = (int)Period;
			
			if (Are != null)
			{
				// Process then runs on the task's own thread. Several Set calls made before it
				// waits count as one.
				Are.Set();
				return;
			}

			// Stack based Task without thread support
			Process();
		}

		// hard realtime part
		public unsafe void Process()
		{
			uint sTime = Environment.GetMicroTickCount();
			// The flag is cleared on entry, so only a Halt that arrives while this run is in
			// progress reaches the default-task check below.
			haltRequested = false;

			// In TaskEvent objects, Invoke is called and the Process() method is called each time
			// in the scheduler
			if (Type == TaskType.TaskEvent)		
			{
				// An event task started by the period countdown alone, without RaiseTaskEvent,
				// goes inactive without running Proc.
				if (startRequested == false)
				{
					Active = false;
					return;
				}
				startRequested = false;
			}

			// statistic
			if (pTinfo != null)
			{
				// Invoke set periodRemain to Period, and later ticks lowered it before the thread
				// ran. For example, Period 10000 with periodRemain 9000 gives a delay of 1000 µs.
				uint delay = Period - (uint)periodRemain;
				if (delay < pTinfo->usMinDel)
				{
					pTinfo->usMinDel = delay;
				}

				if (delay > pTinfo->usMaxDel)
				{
					pTinfo->usMaxDel = delay;
				}

				pTinfo->usCurDel = delay;

                // Millisecond copies update only while DisMsCalc is 0, and they truncate: 1999 µs
                // becomes 1 ms.
                if (M2_1.m2_1.DisMsCalc == 0)
                {
                    pTinfo->msMinDel = (ushort)(pTinfo->usMinDel / 1000);
                    pTinfo->msMaxDel = (ushort)(pTinfo->usMaxDel / 1000);
                    pTinfo->msCurDel = (ushort)(pTinfo->usCurDel / 1000);
                }
			}
			
			Proc();		// Aufruf der Task im Programm

			// statistic
			uint dt = Environment.GetMicroTickCount() - sTime;
			if (pTinfo != null)
			{
				if (dt < pTinfo->usMinDur)
				{
					pTinfo->usMinDur = dt;
				}

				if (dt > pTinfo->usMaxDur)
				{
					pTinfo->usMaxDur = dt;
				}

				pTinfo->usCurDur = dt;

                if (M2_1.m2_1.DisMsCalc == 0)
                {
                    pTinfo->msMinDur = (ushort)(pTinfo->usMinDur / 1000);
                    pTinfo->msMaxDur = (ushort)(pTinfo->usMaxDur / 1000);
                    pTinfo->msCurDur = (ushort)(pTinfo->usCurDur / 1000);
                }
			}

			if (this.Type == TaskType.DefaultTask)
			{
				// CycleTime calculation
				uint NextCycTm = dt * (Resource.fullCycFakt - Resource.usedFakt) / Resource.usedFakt;

				// Take care of minimum Free Tick
				if (NextCycTm < Resource.MinFreeTick)
					NextCycTm = Resource.MinFreeTick;

				periodRemain = (int)NextCycTm;
				Period = dt + NextCycTm;
				Resource.DefaultCycle = this.Period;

				if (haltRequested == true)
				{
					periodRemain = 1;
					Period = 1;
				}
			}

			Active = false;

			if (CBEndOfTask != null)
			{
				// call end of task callback
				CBEndOfTask();
			}
		}
		
		public void Start()
		{
			if (Thread != null)
				Thread.Start();
		}

		public void Abort()
		{
			if(Thread != null)
				Thread.Abort();
		}

		public void Halt()
		{
			watchdogRemain = (int)Watchdog;
			haltRequested = true;
		}

		public unsafe void SetWatchdog(uint wdTimeMicroSeconds)
		{
			// Zero keeps the current watchdog but still restarts the countdown and refreshes
			// TInfo.
			if(wdTimeMicroSeconds != 0)
				Watchdog = wdTimeMicroSeconds;

			watchdogRemain = (int)Watchdog;
			
			if (pTinfo != null)
			{
				pTinfo->msWd = (ushort)(Watchdog / 1000);
				pTinfo->usWd = Watchdog;
			}
		}

		public unsafe void SetTaskPeriod(uint tPeriodMicroSeconds)
		{
			// periodRemain is left untouched, so the new period counts from the next Invoke.
			Period = tPeriodMicroSeconds;

			if (pTinfo != null)
			{
				pTinfo->msPeriod = (ushort)(Period / 1000);
				pTinfo->usPeriod = Period;
			}
		}

		public void SetEventTaskIdentifier(ushort eventTaskId)
		{
			EventId = eventTaskId;
		}

		[Export]
		public void SetEndOfTaskCB(ThreadStart callback)
		{
			CBEndOfTask = callback;
		}

		private void taskBody()
		{
			while(true)
			{
				Are.WaitOne();

				Process();
			}
		}

		private static void insertTask(Task task)
		{
			Task run = Anchor;
			Task lag = run;

			// sort tasks by priority
			while (run != null)
			{
				// The walk stops at the first lower priority, so equal priorities keep creation
				// order. Inserting 4 into 5,3 gives 5,4,3, and inserting 3 appends after the
				// existing 3.
				if (task.Prio > run.Prio)
				{
					break;
				}
				lag = run;
				run = run.Next;
			}

			task.Next = run;
			// lag starts equal to run, so run is still Anchor only for an empty list or a break at
			// the first node.
			if (run == Anchor)
				Anchor = task;
			else
				lag.Next = task;
		}

		static public Task Anchor;

		static public void printTaskList()
		{
			Console.WriteLine("Task list:");
			for(Task tp = Anchor; tp != null; tp = tp.Next)
			{
				Console.WriteLine(tp.Name);
				Console.WriteLine("Priority={0}", tp.Prio);
			}
		}

		public int  watchdogRemain;
		public int  periodRemain;
		public bool startRequested;
		public bool haltRequested;

		/// <summary>
		/// Copies the countdowns, the callback, the pending start and the min/max statistics from
		/// another task. Period, Watchdog and Active stay as they are.
		/// </summary>
		public override void Change(object o)
		{
			Task info = (Task)o;
			
			periodRemain = info.periodRemain;
			watchdogRemain = info.watchdogRemain;
			CBEndOfTask = info.CBEndOfTask;
			startRequested = info.startRequested;

			unsafe
			{
				if (pTinfo != null && info.pTinfo != null)
				{
					// Retain statistic informations
					pTinfo->usMinDel = info.pTinfo->usMinDel;
					pTinfo->usMaxDel = info.pTinfo->usMaxDel;
					pTinfo->usMinDur = info.pTinfo->usMinDur;
					pTinfo->usMaxDur = info.pTinfo->usMaxDur;
				}
			}
		}

		unsafe public void WatchdogElapsed()
		{
			// -> ErrorLog
			IecString80 str = new IecString80();
			IecStringEx.Copy(this.Name, ref str.s);

			ErrorLog.SetError((ushort)ErrorCodes.WatchdogErrorQualifier,
						      (ushort)ErrorCodes.WatchdogErrorIdentifier,
					          PcosDomain.GetHandle(),
							  0x00101,
						      str.s.GetIecString(),
							  (ushort)(str.s.currentLength + 1));

			periodRemain = 0;	// force period is set to zero (default task is executed immediatly)
		}
	}
}
