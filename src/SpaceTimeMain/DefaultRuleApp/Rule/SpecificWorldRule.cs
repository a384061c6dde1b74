using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	/// <summary>
	/// RuleDescriptor is used for representing stereotypical definitions of
	/// who,what,how,why, etc... for any given story situation.
	/// </summary>
	public class SpecificWorldRule : WorldRule
	{
		/// <summary>
		/// Constucts a new SpecificWorldRule instance.
		/// </summary>
		public SpecificWorldRule() {}

		/// <summary>
		/// These constructors pass everything to WorldRule, which keeps the name, priority,
		/// variables and default values.
		/// </summary>
		public SpecificWorldRule(string name, int priority, ArrayList variables, Hashtable defaultValues)
			:base(name, priority, variables, defaultValues) {}

		public SpecificWorldRule(string name, int priority, ArrayList variables, Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication)
			:base(name, priority, variables, defaultValues,defaultRuleApplication) {}

		
		/// <summary>
		/// Determines if a given node query is valid by checking the node being queried
		/// against the contraints within the propertyChecks.
		/// (cf. WorldRule)
		/// </summary>
		/// <param name="currNode">The current node to test.</param>
		/// <returns>validity of node</returns>
		public bool applyRule (SpaceTimeNode currNode)
		{
			// This overload never matches; rules needing real matching declare their own
			// applyRule.
			return false;
		}
	}
}
