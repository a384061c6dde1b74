/*
 * A value that is not computed itself but hands evaluation to its IComputation. It has no XML node
 * and ignores property assignments.
 */
using System.Collections;
using System.Xml;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	public class UncomputedValue : IValue
	{
		private string valueName;
		private IComputation computation;

		public UncomputedValue(string valueName, IComputation computation)
		{
			this.valueName = valueName;
			this.computation = computation;
		}

		#region IValue Members

		public IValue evaluate(Hashtable variables)
		{
			// The result comes entirely from the wrapped computation, and a null computation
			// throws NullReferenceException here.
			return computation.evaluate(variables);
		}

		public bool isComputed() {
			return false;
		}

		public XmlNode getNode() {
			return null;
		}
	
		public void setProp(SpaceTime.DataModel.SpaceTimeProperty prop) {}

		#endregion
	}
}
