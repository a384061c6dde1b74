/*
 * Contract for a named condition on a property. check tests an input in the context of a rule, and
 * the range is set from an XML node.
 */
using System;
using SpaceTimeMain.DefaultRuleApp.Rule;
using System.Xml;

namespace SpaceTimeMain.DefaultRuleApp.Properties
{
	public interface IProperty
	{
		string getName();
		
		void setName(string name);

		bool check(Object inputValue, IRule rule);
		
		void setRange(XmlNode node);

		bool isUnknown();
	}
}
