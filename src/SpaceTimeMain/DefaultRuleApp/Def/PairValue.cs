using System.Collections;
using System.Xml;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PAirValue is a wrapper class for pairs.
	/// </summary>
	public class PairValue : IValue
	{
		/// <summary>
		/// Holds two values by reference; subclasses give them meaning, such as a point or a range.
		/// </summary>
		private IValue first;
		private IValue second;

		/// <summary>
		/// Constructs a new PairValue value.
		/// </summary>
		/// <param name="first">The first value in the pair.</param>
		/// <param name="second">The second value in the pair.</param>
		public PairValue(IValue first, IValue second)
		{
			this.first = first;
			this.second = second;
		}

		/// <summary>
		/// Evaluation gives null and setProp does nothing, so a bare pair cannot be written to a
		/// property.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			return null;
		}

		public bool isComputed()
		{
			return false;
		}

		public XmlNode getNode()
		{
			return null;
		}

		public IValue getFirst()
		{
			return first;
		}

		public IValue getSecond()
		{
			return second;
		}

		public void setProp(SpaceTime.DataModel.SpaceTimeProperty prop)
		{
		}
	}
}
