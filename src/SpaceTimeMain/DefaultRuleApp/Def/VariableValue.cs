/*
 * A value that stands for a named variable. It evaluates to null for any table, reports itself as
 * not computed, has no node and ignores properties.
 */
using System.Collections;
using System.Xml;
using SpaceTimeMain.DefaultRuleApp.Variables;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	public class VariableValue : IValue
	{
		private string variableName;

		public VariableValue(string variableName)
		{
			this.variableName = variableName;
		}

		#region IValue Members

		public IValue evaluate(Hashtable variables)
		{
			return null;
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
