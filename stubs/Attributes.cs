// Stand-in for the markers of the runtime engine that loads this library. The engine reads them
// when it loads the library; here they only mark, and do nothing.
using System;

namespace Eclr
{
	/// <summary>
	/// Keeps the marked type out of what the engine loads.
	/// </summary>
	public class Skip: Attribute
	{
	}

	/// <summary>
	/// An entry point that the engine calls; the engine finds it by this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class Export: Attribute
	{
	}

	/// <summary>
	/// Whether the PLC program sees the marked type.
	/// </summary>
	public class PlcVisible: Attribute
	{
		public PlcVisible(bool visible)
		{
		}
	}

	/// <summary>
	/// A type that the engine implements natively.
	/// </summary>
	public class Native: Attribute
	{
	}
}
