namespace Eclr.Pcos
{
	/// <summary>
	/// Values are single bits, so targets can be combined with OR, and All is 1 | 2 | 4.
	/// </summary>
	public enum PragmaTargets
	{
		Variables=1,
		VariableGroups=2,
		Pous=4,
		All=7
	};
}
