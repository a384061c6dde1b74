/*
 * Keeps rules ordered from highest to lowest priority.
 */
using System.Collections;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	public class SortedRuleList : ArrayList
	{
		public SortedRuleList() : base()
		{
		}

		public int Add(IRule rule)
		{
			int index = 0;
			foreach(IRule current in this)
			{
				// A new rule goes before the first rule of lower priority, so it lands after
				// existing rules of equal priority. For example, adding 3 to [5,3] gives index 2.
				if (Compare(rule, current) > 0)
					break;

				++index;
			}

			this.Insert(index, rule);
			return index;
		}

		private int Compare(IRule rule1, IRule rule2)
		{
			return rule1.getPriority() - rule2.getPriority();
		}

	}
}
