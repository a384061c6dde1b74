/*
 * Contract for a value that is evaluated against a variable table, reports whether it is already
 * computed, and exposes an XML node.
 */
using System.Collections;
using System.Xml;
using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	public interface IValue
	{
		SpaceTimeMain.DefaultRuleApp.Def.IValue evaluate(Hashtable variables);
		bool isComputed();
		XmlNode getNode();
		void setProp(SpaceTimeProperty prop);
	}
}
