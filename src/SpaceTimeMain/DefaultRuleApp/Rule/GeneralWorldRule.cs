using System.Collections;

using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.Properties;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	/// <summary>
	/// Rule with no behaviour of its own; it only forwards its constructors to WorldRule so that
	/// cost and bumping rules share one base.
	/// </summary>
	public class GeneralWorldRule : WorldRule
	{
		/// <summary>
		/// Parameterless form lets extractRule create an empty instance and fill it from XML
		/// afterwards.
		/// </summary>
		public GeneralWorldRule()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="priority"></param>
		/// <param name="variables"></param>
		/// <param name="defaultValues"></param>
		public GeneralWorldRule(string name, int priority, ArrayList variables, Hashtable defaultValues): base(name, priority, variables, defaultValues)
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
		public GeneralWorldRule(string name, int priority, ArrayList variables,
			Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication): base(name, priority, variables, defaultValues, defaultRuleApplication)
		{			
		}
	}
}
