namespace System.Iec61131Lib
{
	/// <summary>
	/// Marks a type whose data the engine carries over at an online change.
	/// </summary>
	public interface IDcgNonGeneric
	{
	}

	/// <summary>
	/// Base of objects that take over the state of the object they replace at an online change:
	/// the engine calls Change on the new object with the old one.
	/// </summary>
	public abstract class DcgNonGeneric: IDcgNonGeneric
	{
		public abstract void Change(object o);
	}
}
