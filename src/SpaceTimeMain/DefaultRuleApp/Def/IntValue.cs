using System.Xml;

using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// IntValue is a wrapper class for integers.
	/// </summary>
	public class IntValue : Value
	{
		private int val;

		/// <summary>
		/// Constructs a new integer value.
		/// </summary>
		/// <param name="val">The integer.</param>
		public IntValue(int val)
			: base (val)
		{
			this.val = val;
		}

		/// <summary>
		/// Constructs a new integer value from its text.
		/// </summary>
		/// <param name="val">The integer as text.</param>
		public IntValue(string val)
			: base (val)
		{
			this.val = int.Parse(val);
		}

		public override XmlNode getNode()
		{
			XmlDocument doc = new XmlDocument();
			return doc.CreateTextNode (val.ToString());
		}

		public int getValue()
		{
			return val;
		}

		/// <summary>
		/// Writes the integer directly into the property, replacing whatever value it held.
		/// </summary>
		public override void setProp(SpaceTimeProperty prop)
		{
			prop.SetIntValue(val);
		}
	}
}
