namespace BoxingRules
{
	/// <summary>
	/// Attack1 is the super attack and Defense1 the super defence; None is the balanced stance.
	/// </summary>
	public enum Strategy
	{
		None,
		Attack1,
		Attack2,
		Defense1,
		Defense2
	}
}
