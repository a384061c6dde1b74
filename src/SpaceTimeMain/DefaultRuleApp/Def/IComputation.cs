/*
 * Contract for a computation with a settable id that produces a value from a table of variables.
 */
using System.Collections;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	public interface IComputation
	{
		string getId();
		void setId(string id);
		SpaceTimeMain.DefaultRuleApp.Def.IValue evaluate(Hashtable variables);
	}
}
