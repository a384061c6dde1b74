/*
 * Keeps rules ordered by descending priority: Add places each rule, and getTop removes the
 * highest.
 */
using System;
using SpaceTimeMain.DefaultRuleApp.Rule;
using System.Collections;

namespace SpaceTimeMain.DefaultRuleApp.WorldObjects
{
	/// <summary>
	/// Summary description for PriorityQueue.
	/// </summary>
	public class PriorityQueue : ArrayList
	{
		private String label = "";

		public PriorityQueue()
		{
		}

		public PriorityQueue(String label)
		{
			this.label = label;
		}

		public new int Add(object value)
		{
			return 0;
		}

		/// <summary>
		/// Inserts before the first rule of lower priority, so equal priorities keep arrival order;
		/// e.g. priorities 5,3 plus a 4 gives index 1. The same instance already queued gives -1
		/// and is not added.
		/// </summary>
		public int Add(IRule rule)
		{
			int index = 0;
			foreach(IRule r in this)
			{
				if(rule == r) return -1;
				if(Compare(rule,r) > 0)
				{ 
					break;
				}
				index++;
			}

			Insert(index, rule);
			return index;
		}

		/// <summary>
		/// Removes and returns the front rule, or null when empty.
		/// </summary>
		public IRule getTop()
		{
			foreach(IRule rule in this)
			{
				RemoveAt(0);
				return rule;
			}
			return null;
		}

		private int Compare(IRule rule1, IRule rule2)
		{
			return (rule1.getPriority() - rule2.getPriority());
		}
	}
}
