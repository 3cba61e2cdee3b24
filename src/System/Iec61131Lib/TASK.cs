/*
 * Attribute for classes and fields that stores no data and serves only as a mark.
 */
using System;
using System.Iec61131Lib;

namespace System.Iec61131Lib
{
	[Eclr.Skip]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class TASK: Attribute
	{
		public TASK()
		{
		}
	}
}
