using System;
using System.Xml;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// Double is a wrapper class for doubles.
	/// </summary>
	public class DoubleValue : Value
	{
		private double val;

		/// <summary>
		/// Constructs a new Double value.
		/// </summary>
		/// <param name="val">The double.</param>
		public DoubleValue(double val)
			: base (val)
		{
			this.val = val;
		}

		public double getValue()
		{
			return val;
		}

		/// <summary>
		/// Each call builds a fresh document, so the text node is owned by it and must be imported
		/// before use elsewhere.
		/// </summary>
		public override XmlNode getNode()
		{
			XmlDocument doc = new XmlDocument();
			return doc.CreateTextNode (val.ToString());
		}
	}
}
