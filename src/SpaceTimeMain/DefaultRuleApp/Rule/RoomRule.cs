using System;
using System.Xml;
using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using System.Diagnostics;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	/// <summary>
	/// RuleDescriptor is used for representing stereotypical definitions of
	/// who,what,how,why, etc... for any given story situation.
	/// </summary>
	public class RoomRule : SpecificWorldRule
	{
		/// <summary>
		/// Constucts a new RoomRule instance.
		/// </summary>
		public RoomRule() {}

		public RoomRule(string name, int priority, ArrayList variables, Hashtable defaultValues)
			:base(name, priority, variables, defaultValues) {}

		public RoomRule(string name, int priority, ArrayList variables, Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication)
			:base(name, priority, variables, defaultValues,defaultRuleApplication) {}

		/// <summary>
		/// Same build steps as EventRule: the name first, then property checks for the given grass
		/// object.
		/// </summary>
		public static RoomRule extractRule(XmlNode node, WorldObject grass)
		{
			RoomRule rule = new RoomRule();
			WorldRule.extractName (node, rule);

			//Iterate over propertyStates and make new instance of each and add to ArrayList.
			rule.extractProperties((XmlElement)node, grass);
			return rule;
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
			DMArrayList properties = currNode.GetPropertyNames();
			for(int i = 0; i <properties.Count();i++)
				Debug.WriteLine(properties.GetAt(i).ToString()); //Prints properties for this node.
			
			return false;
		}
	}
}
