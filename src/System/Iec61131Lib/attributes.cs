using System;

namespace System.Iec61131Lib
{
	/// <summary>
	/// Tags a field or parameter with its IEC type name; IsByReference is false unless the
	/// two-argument constructor is used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	[Eclr.Skip]
	public class VAR_INPUT : System.Attribute 
	{
		string m_sIecType;
		bool m_bIsByReference;

		public VAR_INPUT(string sIecType) { m_sIecType = sIecType; m_bIsByReference = false; }
		public VAR_INPUT(string sIecType, bool bIsByReference) { m_sIecType = sIecType; m_bIsByReference = bIsByReference; }
		public string IecType { get { return m_sIecType; } }
		public bool IsByReference { get { return m_bIsByReference; } }
	}

	[Eclr.Skip]
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public class VAR_IN_OUT : System.Attribute 
	{
		string m_sIecType;

		public VAR_IN_OUT(string sIecType) { m_sIecType = sIecType; }
		public string IecType { get { return m_sIecType; } }
	}

	[Eclr.Skip]
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
	public class VAR_OUTPUT : System.Attribute 
	{
		string m_sIecType;

		public VAR_OUTPUT(string sIecType) { m_sIecType = sIecType; }
		public string IecType { get { return m_sIecType; } }
	}

	/// <summary>
	/// Places the static field of the class it marks in located memory area M1, at the given byte
	/// offset and size.
	/// </summary>
	[Eclr.Skip]
	[AttributeUsage(AttributeTargets.Class)]
	public class AT_M1 : System.Attribute
	{
		int m_iOffset;
		int m_iSize;

		public AT_M1(int iOffset, int iSize) { m_iOffset = iOffset; m_iSize = iSize; }
		public LocationPrefix Area { get { return LocationPrefix.M1; } }
		public int Offset { get { return m_iOffset; } }
		public int Size { get { return m_iSize; } }
	}

	/// <summary>
	/// Places the static field of the class it marks in located memory area M2, at the given byte
	/// offset and size.
	/// </summary>
	[Eclr.Skip]
	[AttributeUsage(AttributeTargets.Class)]
	public class AT_M2 : System.Attribute
	{
		int m_iOffset;
		int m_iSize;

		public AT_M2(int iOffset, int iSize) { m_iOffset = iOffset; m_iSize = iSize; }
		public LocationPrefix Area { get { return LocationPrefix.M2; } }
		public int Offset { get { return m_iOffset; } }
		public int Size { get { return m_iSize; } }
	}
}
