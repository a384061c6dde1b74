using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PUDPairValue is the PairValue of U() syntax within a PUD.
	/// </summary>
	public class PUDPairValue : PairValue
	{
		/// <summary>
		/// Constructs a new PUDPairValue.  It takes two values, low and high.
		/// </summary>
		/// <param name="low">First constant low (integer) value.</param>
		/// <param name="high">Second constant high (integer) value.</param>
		public PUDPairValue(IValue low, IValue high) : base(low, high){}
	}
}
