using System;
using System.Collections;
using System.Xml;

using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// Value is a wrapper class for constant values.
	/// </summary>
	public class Value : IValue
	{
		private object val;

		/// <summary>
		/// Constructs a new constant value.
		/// </summary>
		/// <param name="val">The value.</param>
		public Value(object val)
		{
			this.val = val;
		}

		/// <summary>
		/// A constant needs no variables, so evaluation returns this same instance.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			return this;
		}

		public override string ToString()
		{
			return val.ToString();
		}

		public bool isComputed()
		{
			return false;
		}

		public virtual XmlNode getNode()
		{
			return null;
		}

		/// <summary>
		/// Subclasses override this to write their value; the base only logs and leaves the
		/// property untouched.
		/// </summary>
		public virtual void setProp(SpaceTimeProperty prop)
		{
            Console.Error.WriteLine("SETPROP NOOP!!");
		}
	}
}
