using System.Collections;
using System.Xml;

using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.Def;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using SpaceTimeMain.DefaultRuleApp.Properties;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{		
	public class BumpingRule : GeneralWorldRule
	{
		public BumpingRule()
		{
		}

		/// <summary>
		/// Constructor.		
		/// </summary>
		/// <param name="name"></param>
		/// <param name="priority"></param>
		/// <param name="variables"></param>
		/// <param name="defaultValues"></param>
		public BumpingRule(string name, int priority, ArrayList variables, Hashtable defaultValues): base(name, priority, variables, defaultValues)
		{

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="priority"></param>
		/// <param name="variables"></param>
		/// <param name="defaultValues"></param>
		/// <param name="defaultRuleApplication"></param>
		public BumpingRule(string name, int priority, ArrayList variables,
			Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication): base(name, priority, variables, defaultValues, defaultRuleApplication)
		{					
		}
		

		/// <summary>
		/// This method initializes the attributes of the rule by 
		/// extracting them from the XML structure received as input.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="grass"></param>
		public static BumpingRule extractRule(XmlNode node, WorldObject grass)
		{	
			// Built empty here; name and properties are set from the XML node in the next two
			// steps.
			BumpingRule bumpingRule = new BumpingRule();
			extractName(node, bumpingRule);
			// The cast assumes the node is an element; any other node type throws
			// InvalidCastException.
			bumpingRule.extractProperties((XmlElement)node, grass);

			return bumpingRule;			
		}


		/// <summary>
		/// Sets the effect that this rule has on the adapter.
		/// </summary>
		/// <param name="adapter"></param>
		public void setRuleEffect(Hashtable variables, SpaceTimeDataAdapter adapter)
		{
			// Only the first entry is used, and Hashtable gives no order, so with several defaults
			// which one wins is not fixed. With no defaults the adapter is left unchanged.
			foreach(Defaults defaults in defaultValues.Values)
			{
				// The cast throws if the default does not evaluate to a PLFValue.
				PLFValue plfValue=(PLFValue) defaults.defaultValue.evaluate(variables);
				adapter.SetBumpingPenaltyFunction(plfValue.getCertainPlf());
				break;
			}
		}
	}
}
