using System.Threading;

namespace Eclr.Pcos
{
	/// <summary>
	/// A subscription to a system event; Invoke runs EventProcess.
	/// </summary>
	public class Event
	{
		public string Name;
		public ThreadStart EventProcess;

		public void Invoke()
		{
			EventProcess();
		}
	}
}
