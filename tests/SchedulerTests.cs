/*
 * Tests that drive the scheduler by hand, with each call to Resource.Schedule taken as one tick.
 * The constructor resets the shared static state before every test: console output, task list,
 * located memory and limits, then Init. Each test creates tasks with small callbacks, ticks, and
 * checks run counts, TInfo blocks, mode bytes, Resource.state and the error-log and domain lines
 * printed to the captured console. Some callbacks call Schedule or Halt themselves, so that ticks
 * or a halt happen while a task is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Eclr;
using Eclr.Pcos;
using Xunit;
using Task = Eclr.Pcos.Task;

// Resource and Task keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public unsafe class SchedulerTests
	{
		/// <summary>
		/// Receives everything written to the console, so tests can search it for ErrorLog and
		/// PcosDomain lines; xUnit builds a new instance for each test, so each test starts with an
		/// empty writer.
		/// </summary>
		readonly StringWriter output = new StringWriter();

		/// <summary>
		/// Writing through this pointer changes the limits that the next Resource.Init reads.
		/// </summary>
		static SysMem2* Limits { get { return (SysMem2*)M1_2.GetMemPtr(); } }

		/// <summary>
		/// The order matters: output is captured before anything prints, and the limits are written
		/// before Init takes them. ScheduleInterval 1000 gives the fixed 1000 µs tick that the
		/// timing tests count on.
		/// </summary>
		public SchedulerTests()
		{
			Console.SetOut(output);
			Task.Anchor = null;
			M1_1.m1_1 = new SysMem1();
			M2_1.m2_1 = new Sys2Mem2();
			*Limits = new SysMem2 { MinFrTm = 4000, MinLdTm = 300000, MaxLdTm = 800000, LdCalcTm = 1000000, ScheduleInterval = 1000 };
			Resource.Init((ushort)SystemEvents.MaxSystemEvents);
		}

		// The engine finds its entry points by their [Export] attribute.
		static void CallExported(string name, params object[] args)
		{
			// Single throws unless exactly one static method of that name carries Export; args
			// become that method's parameters.
			typeof(Resource).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Single(m => m.Name == name && m.IsDefined(typeof(Export))).Invoke(null, args);
		}

		static TInfo* NewTInfo()
		{
			// Zeroed, so every field a test reads was written by the scheduler or is its starting
			// zero.
			return (TInfo*)NativeMemory.AllocZeroed((nuint)sizeof(TInfo));
		}

		static string Modes()
		{
			// Puts the three mode bytes in one string, so that one assert checks all three.
			return $"RUN={M1_1.m1_1.modeRUN} STOP={M1_1.m1_1.modeSTOP} HALT={M1_1.m1_1.modeHALT}";
		}

		[Fact]
		public void InitTakesTheLimitsFromLocatedMemoryOrTheDefaultsWhereOneIsZero()
		{
			*Limits = new SysMem2 { MinFrTm = 2000, MinLdTm = 200000, MaxLdTm = 600000, LdCalcTm = 500000, ScheduleInterval = 500 };
			Resource.Init(4);
			Assert.Equal((2000u, 200000u, 600000u, 500000u, (ushort)500),
				(Resource.MinFreeTick, Resource.MinLdTm, Resource.MaxLoadTm, Resource.Tm2MaxLoadCalc, Resource.SchedPeriod));
			// The factors fit LdCalcTm/10000 and MinLdTm/10000 and their difference: 500000 gives
			// 50, 200000 gives 20, and 50 - 20 leaves 30.
			Assert.Equal((50u, 20u, 30u), (Resource.fullCycFakt, Resource.usedFakt, Resource.nextFreeCycFakt));

			*Limits = new SysMem2 { MinFrTm = 4000, MinLdTm = 300000, MaxLdTm = 800000, LdCalcTm = 0 };
			Resource.Init(4);
			// A zero LdCalcTm is replaced by 1000000, and the replacement is written back to
			// located memory; the factors become 100, 30 and 70.
			Assert.Equal(1000000u, Limits->LdCalcTm);
			Assert.Equal(1000000u, Resource.Tm2MaxLoadCalc);
			Assert.Equal((100u, 30u, 70u), (Resource.fullCycFakt, Resource.usedFakt, Resource.nextFreeCycFakt));
		}

		[Fact]
		public void CreateTaskListsTasksByPriorityAndFillsTheirTInfo()
		{
			TInfo* info = NewTInfo();
			TInfo* longInfo = NewTInfo();
			Task dflt = Resource.CreateTask("Default", TaskType.DefaultTask, 0, () => { }, null);
			Task cyclic = Resource.CreateTask("Cyclic", TaskType.Cyclic, 10, () => { }, info);
			Task ev = Resource.CreateTask("Event", TaskType.TaskEvent, 10, () => { }, null);
			Task service = Resource.CreateTask("Service", TaskType.ServiceTask, 1, () => { }, null);
			Task named = Resource.CreateTask(new string('N', 40), TaskType.Cyclic, 1, () => { }, longInfo);
			// A null callback gives no task, so usedTasks below counts 5.
			Assert.Null(Resource.CreateTask("None", TaskType.Cyclic, 5, null, null));

			var list = new List<Task>();
			for (Task tp = Task.Anchor; tp != null; tp = tp.Next)
				list.Add(tp);
			// The higher priority comes first, equal priorities keep their creation order, and the
			// default task comes last.
			Assert.Equal(new[] { cyclic, ev, service, named, dflt }, list);
			Assert.Equal(5, M1_1.m1_1.usedTasks);
			Assert.Equal(100000u, service.Period);

			cyclic.SetTaskPeriod(10000);
			cyclic.SetWatchdog(25000);
			// A zero watchdog does not clear the earlier one: the asserts still see 25000 µs and
			// 25 ms.
			cyclic.SetWatchdog(0);
			Assert.Equal("Cyclic", new string((sbyte*)info->NameStr.GetIecString()));
			Assert.Equal((8, 10000u, 10, 25000u, 25), (info->Prio, info->usPeriod, info->msPeriod, info->usWd, info->msWd));
			// A longer name is cut at the 35 characters that TInfo holds.
			Assert.Equal(new string('N', 35), new string((sbyte*)longInfo->NameStr.GetIecString()));
			Assert.Equal(35, longInfo->NameStr.currentLength);

			Task.printTaskList();
			// Replace removes carriage returns, so the check holds whatever newline the console
			// writes.
			Assert.Contains("Task list:\nCyclic\nPriority=10\nEvent\nPriority=10\nService\nPriority=1\n", output.ToString().Replace("\r", ""));
		}

		[Fact]
		public void ScheduleRunsEachDueTaskAndRecordsItsTimes()
		{
			TInfo* info = NewTInfo();
			int runs = 0;
			// The 2 ms sleep makes each run last at least 2000 µs, which is the lower bound
			// checked for usMinDur.
			Task task = Resource.CreateTask("Cyclic", TaskType.Cyclic, 10, () => { runs++; Thread.Sleep(2); }, info);
			task.SetTaskPeriod(3000);
			for (int tick = 0; tick < 6; tick++)
				Resource.Schedule();
			// OnTimedEvent counts as a tick as well, which brings plcTick to 7.
			Resource.OnTimedEvent(null);

			// Due at ticks 1, 4 and 7 of a 1000 µs tick.
			Assert.Equal(3, runs);
			Assert.Equal(7u, M1_1.m1_1.plcTick);
			Assert.InRange(info->usMinDur, 2000u, info->usMaxDur);
			Assert.Equal(info->usCurDur / 1000, info->msCurDur);
			Assert.Equal(info->usMaxDur / 1000, info->msMaxDur);
			Assert.Equal((0u, 0u, (ushort)0), (info->usMaxDel, info->usCurDel, info->msMinDel));

			// DisMsCalc leaves the millisecond copies as they were.
			TInfo* quiet = NewTInfo();
			M2_1.m2_1.DisMsCalc = 1;
			Resource.CreateTask("Quiet", TaskType.Cyclic, 5, () => Thread.Sleep(2), quiet);
			Resource.Schedule();
			Assert.InRange(quiet->usCurDur, 2000u, uint.MaxValue);
			// The millisecond fields keep their starting values, ushort.MaxValue for the minimums
			// and 0 for the maximum, although usCurDur shows a run of at least 2 ms.
			Assert.Equal((ushort.MaxValue, (ushort)0, ushort.MaxValue), (quiet->msMinDur, quiet->msMaxDur, quiet->msMinDel));
		}

		[Fact]
		public void DefaultTaskTakesItsNextCycleFromItsRunTime()
		{
			*Limits = new SysMem2 { MinFrTm = 20000, MinLdTm = 300000, MaxLdTm = 800000, LdCalcTm = 1000000, ScheduleInterval = 1000 };
			Resource.Init(4);
			TInfo* info = NewTInfo();
			int runs = 0, sleep = 0;
			bool halt = false;
			Task task = Resource.CreateTask("Default", TaskType.DefaultTask, 0, () =>
			{
				runs++;
				if (sleep > 0)
					Thread.Sleep(sleep);
				if (halt)
					CallExported("Halt");
			}, info);

			// A short run is followed by the minimum free tick.
			Resource.Schedule();
			Assert.Equal(1, runs);
			// With MinFrTm 20000, a short run leaves exactly 20000 µs before the next one.
			Assert.Equal(20000, task.periodRemain);
			Assert.Equal(info->usCurDur + 20000, Resource.DefaultCycle);

			// A long run leaves 70 parts free for each 30 parts it used.
			sleep = 20;
			// The task waits out its free time first, so this loop ticks until the second run
			// instead of counting ticks.
			while (runs < 2)
				Resource.Schedule();
			uint dt = info->usCurDur;
			// Worked example: with dt = 20000 µs, dt * 70 / 30 = 46666, so the cycle is 66666 µs.
			Assert.Equal(dt + dt * 70 / 30, Resource.DefaultCycle);
			Assert.Equal(dt + dt * 70 / 30, task.Period);

			// A halt during the run makes it run again on the next tick.
			sleep = 0;
			halt = true;
			while (runs < 3)
				Resource.Schedule();
			halt = false;
			Resource.Schedule();
			Assert.Equal(4, runs);
		}

		[Fact]
		public void WatchdogAbortsTheProcessWhenATaskRunsTooLong()
		{
			Resource.Run();
			var states = new List<ResourceState>();
			// The task ticks three times from inside its own run, so 3000 µs pass while it is
			// active, against a 2500 µs watchdog.
			Task task = Resource.CreateTask("Slow", TaskType.Cyclic, 10, () =>
			{
				for (int i = 0; i < 3; i++)
				{
					Resource.Schedule();
					states.Add(Resource.state);
				}
			}, null);
			task.SetTaskPeriod(100000);
			task.SetWatchdog(2500);
			Resource.Schedule();

			// The third nested tick goes past the watchdog and stops the resource at once.
			Assert.Equal(new[] { ResourceState.Running, ResourceState.Running, ResourceState.Stopped }, states);
			Assert.Equal("RUN=0 STOP=1 HALT=0", Modes());
			Assert.Contains("ErrorLog: qualifier 0x8000, identifier 1, handle 1, info 0x101, Slow", output.ToString());
			Assert.Contains("PcosDomain: Abort WatchDogExceeded", output.ToString());
		}

		[Fact]
		public void EachLoadWindowPublishesLoadCountAndTooMuchLoadAborts()
		{
			*Limits = new SysMem2 { MinFrTm = 4000, MinLdTm = 300000, MaxLdTm = 2500, LdCalcTm = 2000, ScheduleInterval = 1000 };
			Resource.Init(4);
			// Ticks with no task until a load window closes idle, so that the next one starts now.
			for (Resource.LoadCount = 1; Resource.LoadCount != 0; )
				Resource.Schedule();
			Resource.Run();
			// Clears the output, so the DoesNotContain check below sees only lines from the busy
			// task.
			output.GetStringBuilder().Clear();

			// Each run of the task keeps it busy for two ticks, which ends a 2000 µs window.
			Task task = Resource.CreateTask("Busy", TaskType.Cyclic, 10, () => { Resource.Schedule(); Resource.Schedule(); }, null);
			task.SetTaskPeriod(3000);
			Resource.Schedule();
			// The whole 2000 µs window was busy, which is under MaxLdTm 2500, so there is no
			// abort.
			Assert.Equal(2000u, Resource.LoadCount);
			Assert.Equal(ResourceState.Running, Resource.state);
			Assert.DoesNotContain("ErrorLog", output.ToString());

			// Lowering the limit below the 2000 µs measured makes the next closed window abort.
			Resource.MaxLoadTm = 1500;
			Resource.Schedule();
			Assert.Equal(2000u, Resource.LoadCount);
			Assert.Equal(ResourceState.Stopped, Resource.state);
			Assert.Equal("RUN=0 STOP=1 HALT=0", Modes());
			Assert.Contains("ErrorLog: qualifier 0x8000, identifier 2, handle 1", output.ToString());
			Assert.Contains("PcosDomain: Abort MaximumCpuLoadExceeded", output.ToString());
		}

		[Fact]
		public void TaskEventsRunTheEventTaskWithTheirId()
		{
			int runs = 0;
			Task task = Resource.CreateTask("Event", TaskType.TaskEvent, 5, () => runs++, null);
			task.SetEventTaskIdentifier(7);
			Resource.Schedule();
			// No task has id 8, so nothing runs.
			Resource.RaiseTaskEvent(8);
			Assert.Equal(0, runs);

			Resource.RaiseTaskEvent(7);
			Resource.ProcessTaskEvent(7);
			// Raising and processing id 7 each led to one run of the task.
			Assert.Equal(2, runs);
			Assert.Same(task, Resource.GetTaskEvent(7));
		}

		[Fact]
		public void SystemEventsRunTheirSubscriberAndOthersAreIgnored()
		{
			int runs = 0;
			Resource.SubscribeEvent("OnColdStart", (ushort)SystemEvents.ColdStart, () => runs++);
			Resource.InvokeSystemEvent(SystemEvents.ColdStart);
			CallExported("CallSystemEventCB", (ushort)SystemEvents.Stop);
			// Stop has no subscriber, and 200 lies beyond MaxSystemEvents; neither runs anything
			// or throws.
			CallExported("CallSystemEventCB", (ushort)200);
			Assert.Equal(1, runs);
		}

		[Fact]
		public void RunHaltAndStopSetTheModeBytesAndTheState()
		{
			Task task = Resource.CreateTask("Cyclic", TaskType.Cyclic, 10, () => { }, null);
			CallExported("Run");
			Assert.Equal((ResourceState.Running, "RUN=1 STOP=0 HALT=0"), (Resource.state, Modes()));

			CallExported("Halt");
			Assert.Equal("RUN=0 STOP=0 HALT=1", Modes());
			Assert.True(task.haltRequested);

			CallExported("Stop");
			Assert.Equal(ResourceState.Stopped, Resource.state);
			// Only RUN and STOP are checked after Stop.
			Assert.StartsWith("RUN=0 STOP=1", Modes());
		}

		[Fact]
		public void EndOfTaskCallbackRunsAfterEachRun()
		{
			int runs = 0, ends = 0;
			bool activeAtEnd = true;
			Task task = Resource.CreateTask("Cyclic", TaskType.Cyclic, 10, () => runs++, null);
			task.SetTaskPeriod(1000);
			task.SetEndOfTaskCB(() => { ends++; activeAtEnd = task.Active; });
			for (int tick = 0; tick < 3; tick++)
				Resource.Schedule();
			// A 1000 µs period equals the tick, so the task runs on every tick; the callback sees
			// Active false, so it runs after the task is marked inactive.
			Assert.Equal((3, 3, false), (runs, ends, activeAtEnd));
		}

		[Fact]
		public void ChangeCarriesTheStateOfTheOldTaskToTheNewOne()
		{
			TInfo* oldInfo = NewTInfo();
			TInfo* newInfo = NewTInfo();
			Task old = Resource.CreateTask("Cyclic", TaskType.Cyclic, 10, () => Thread.Sleep(1), oldInfo);
			old.SetTaskPeriod(3000);
			old.SetWatchdog(5000);
			ThreadStart callback = () => { };
			old.SetEndOfTaskCB(callback);
			Resource.Schedule();
			Resource.Schedule();
			// Set by hand to show that Change copies it.
			old.startRequested = true;

			Task fresh = new Task("Cyclic", TaskType.Cyclic, 10, newInfo);
			fresh.Change(old);
			Assert.Equal((2000, 5000, true), (fresh.periodRemain, fresh.watchdogRemain, fresh.startRequested));
			Assert.Same(callback, fresh.CBEndOfTask);
			Assert.Equal((oldInfo->usMinDel, oldInfo->usMaxDel, oldInfo->usMinDur, oldInfo->usMaxDur),
				(newInfo->usMinDel, newInfo->usMaxDel, newInfo->usMinDur, newInfo->usMaxDur));
			// Makes sure the old block holds a measured duration, so the equality above compares
			// copied values and not two untouched blocks.
			Assert.NotEqual(uint.MaxValue, newInfo->usMinDur);
		}
	}
}
