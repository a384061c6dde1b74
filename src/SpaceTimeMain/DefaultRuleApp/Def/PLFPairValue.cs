namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PLFPairValue is the PairValue of one α,β point in a PLF.
	/// </summary>
	public class PLFPairValue : PairValue
	{
		/// <summary>
		/// Constructs a new PLFPairValue.  It takes two values, v1 and v2.
		/// </summary>
		/// <param name="v1">First constant α value.</param>
		/// <param name="v2">Second constant β value.</param>
		public PLFPairValue(IValue v1, IValue v2) : base (v1, v2) {}
	}
}
