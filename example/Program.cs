// Does the part of the runtime engine that loads the library: writes the scheduler's limits, lets
// a small PLC program create its tasks, then drives Schedule from a timer for about a second.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Eclr;
using Eclr.Pcos;
using Task = Eclr.Pcos.Task;

const ushort EventId = 1;
object gate = new object();
int defaultRuns = 0, cyclicRuns = 0, eventRuns = 0;

// The engine finds its entry points by their [Export] attribute.
static void CallExported(string name)
{
	typeof(Resource).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
		.Single(m => m.Name == name && m.IsDefined(typeof(Export))).Invoke(null, null);
}

static void PrintModes()
{
	Console.WriteLine("modeRUN {0}, modeSTOP {1}, modeHALT {2}", M1_1.m1_1.modeRUN, M1_1.m1_1.modeSTOP, M1_1.m1_1.modeHALT);
}

unsafe
{
	// The limits go into located memory before Init. ScheduleInterval stays 0, so Schedule
	// measures the time between its ticks.
	SysMem2* limits = (SysMem2*)M1_2.GetMemPtr();
	limits->MinFrTm = 4000;
	limits->MinLdTm = 300000;
	limits->MaxLdTm = 800000;
	limits->LdCalcTm = 1000000;
	Resource.Init((ushort)SystemEvents.MaxSystemEvents);

	// The PLC program's part: its tasks, each with a TInfo block of its own, and a system event.
	TInfo* infos = (TInfo*)NativeMemory.AllocZeroed(3, (nuint)sizeof(TInfo));
	Task[] tasks =
	{
		Resource.CreateTask("DefaultTask", TaskType.DefaultTask, 0, () => defaultRuns++, &infos[0]),
		Resource.CreateTask("CyclicTask", TaskType.Cyclic, 10, () => cyclicRuns++, &infos[1]),
		Resource.CreateTask("EventTask", TaskType.TaskEvent, 5, () => eventRuns++, &infos[2]),
	};
	tasks[1].SetTaskPeriod(10000);
	tasks[1].SetWatchdog(50000);
	tasks[2].SetEventTaskIdentifier(EventId);
	Resource.SubscribeEvent("OnColdStart", (ushort)SystemEvents.ColdStart, () => Console.WriteLine("ColdStart event handled"));

	Resource.StartProcess();
	CallExported("Run");
	Resource.InvokeSystemEvent(SystemEvents.ColdStart);

	// A 1 ms timer drives Schedule; the lock keeps its callbacks and the event from overlapping.
	using (ManualResetEvent stopped = new ManualResetEvent(false))
	{
		Timer timer = new Timer(o => { lock (gate) Resource.OnTimedEvent(o); }, null, 0, 1);
		Thread.Sleep(500);
		lock (gate)
			Resource.RaiseTaskEvent(EventId);
		Thread.Sleep(500);
		timer.Dispose(stopped);
		stopped.WaitOne();
	}

	Task.printTaskList();
	int[] runs = { defaultRuns, cyclicRuns, eventRuns };
	for (int i = 0; i < tasks.Length; i++)
	{
		TInfo* info = tasks[i].pTinfo;
		Console.WriteLine("{0}: {1} runs, period {2} us, duration {3}..{4} us, delay {5}..{6} us",
			new string((sbyte*)info->NameStr.GetIecString()), runs[i], info->usPeriod,
			info->usMinDur, info->usMaxDur, info->usMinDel, info->usMaxDel);
	}
	Console.WriteLine("plcTick {0}, usedTasks {1}, DefaultCycle {2} us, LoadCount {3} us",
		M1_1.m1_1.plcTick, M1_1.m1_1.usedTasks, Resource.DefaultCycle, Resource.LoadCount);
	PrintModes();

	CallExported("Halt");
	CallExported("Stop");
	Resource.StopProcess();
	PrintModes();
}
