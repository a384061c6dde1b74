using System.Collections;
using System.Xml;

using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.Def;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using SpaceTimeMain.DefaultRuleApp.Properties;


namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	public class CostRule : GeneralWorldRule
	{

		/// <summary>
		/// Parameterless form lets extractRule build the rule before filling it from XML.
		/// </summary>
		public CostRule()
		{
		}

		/// <summary>
		/// Constructor.		
		/// </summary>
		/// <param name="name"></param>
		/// <param name="priority"></param>
		/// <param name="variables"></param>
		/// <param name="defaultValues"></param>
		public CostRule(string name, int priority, ArrayList variables, Hashtable defaultValues): base(name, priority, variables, defaultValues)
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
		public CostRule(string name, int priority, ArrayList variables,
			Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication): base(name, priority, variables, defaultValues, defaultRuleApplication)
		{			
		}
		

		/// <summary>
		/// This method initializes the attributes of the rule by 
		/// extracting them from the XML structure received as input.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="grass"></param>
		public static CostRule extractRule(XmlNode node, WorldObject grass)
		{	
			CostRule costRule = new CostRule();
			extractName(node, costRule);
			// The cast assumes the node is an XmlElement; other node types throw.
			costRule.extractProperties((XmlElement)node, grass);

			return costRule;			
		}


		/// <summary>
		/// Overloaded so that there's not a while bunch of stuff always
		/// trying to match instances, for a rule that should happen anyways.
		/// </summary>
		/// <param name="currNode"></param>
		/// <returns></returns>
		public override bool checkApplicability(SpaceTimeNode currNode)
		{
			// Always applies, so no instance matching is done for cost rules.
			return true;			
		}

		
		/// <summary>
		/// Sets the effect that this rule has on the adapter.
		/// </summary>
		/// <param name="adapter"></param>
		public void setRuleEffect(Hashtable variables, SpaceTimeDataAdapter adapter)
		{
			// Only the first default value is used, and Hashtable order is not fixed, so with
			// several entries the chosen cost function is not predictable. With none, the cost
			// function is left unset.
			foreach(Defaults defaults in defaultValues.Values)
			{
				PLFValue plfValue=(PLFValue) defaults.defaultValue.evaluate(variables);
				// The cost function goes to the vendors manager, while bumping rules set their
				// penalty on the adapter itself.
				adapter.GetVendorsManager().SetCostFunction(plfValue.getCertainPlf());
				break;
			}
		}
	}
}
