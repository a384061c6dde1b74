using System;
using System.Xml;
using System.Collections;

using SpaceTime.Utilities;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;


namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	/// <summary>
	/// EventRule is used for storing information about the assertions that a RuleDescriptor
	/// instance must check on the state of the world.
	/// </summary>
	public class EventRule : SpecificWorldRule
	{

		public EventRule() {}

		public EventRule(string name, int priority, ArrayList variables, Hashtable defaultValues)
			:base(name, priority, variables, defaultValues) {}

		public EventRule(string name, int priority, ArrayList variables, Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication)
			:base(name, priority, variables, defaultValues,defaultRuleApplication) {}

		/// <summary>
		/// Builds the rule from its XML node: name first, then the property checks that go with the
		/// given grass object.
		/// </summary>
		public static EventRule extractRule(XmlNode node, WorldObject grass)
		{
			EventRule rule = new EventRule();
			WorldRule.extractName (node, rule);

			//Iterate over propertyStates and make new instance of each and add to ArrayList.
			rule.extractProperties((XmlElement)node, grass);
			return rule;
		}


		///<summary>
		/// Sets property value in a node.
		/// param valueXml = new value of property inside node
		/// param modifiedPropertyName = property being modified (eg. cooling_technique)
		/// param currNode = the node holding the property we want to modifiy
		/// param worldData = data read in from world state xml file
		/// param appPriority = priority of the default being set
		///</summary>
		private void SetPropertyValue(string valueXml, string modifiedPropertyName, SpaceTimeNode currNode, SpaceTimeDataAdapter worldData, int appPriority)
		{
			// Wraps the value in a p element marked as a default with its priority, e.g. type "x",
			// priority 2 and "5" give <p type="x" default="true" priority="2">5</p>.
			valueXml = "<p type=\"" + modifiedPropertyName + "\" default=\"true\" priority=\"" + appPriority + "\">" + valueXml + "</p>";
			
			XmlDocument valueToSet = new XmlDocument();
			valueToSet.LoadXml (valueXml);
			
			// The adapter and the node are cast to their concrete Impl types, so other
			// implementations raise InvalidCastException.
			SpaceTimeProperty property = SpaceTimeDataAdapterImpl.LoadProperty ((SpaceTimeDataAdapterImpl)worldData, valueToSet.DocumentElement);
			
			((SpaceTimeNodeImpl)currNode).RemoveLocalProperty(modifiedPropertyName);
			// The local property is removed first so the node keeps one value for this name
			// instead of two.
			currNode.AddProperty (property);
		}

		/// <summary>
		/// Determines if a given node query is valid by checking the node being queried
		/// against the contraints within the propertyChecks.
		/// (cf. WorldRule)
		/// </summary>
		/// <param name="currNode">The current node to test.</param>
		/// <returns>validity of node</returns>
		public bool applyRule (SpaceTimeNode currNode)
		{
			return false;
		}
		
		public bool applyRule (SpaceTimeNode currNode, SpaceTimeDataAdapter worldStateDataInput)
		{
			DMArrayList properties = currNode.GetPropertyNames();
			
			for(int i = 0; i < properties.Count(); ++i)
			{
			}
			
			return false;
		}
	}
}
