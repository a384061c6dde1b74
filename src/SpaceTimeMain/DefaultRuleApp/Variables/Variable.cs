/*
 * A named variable with a type and an optional stored string Value. getValue reads the property of
 * the same name from a world object, and the variable's type decides which node it reads from.
 */
using System;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;

namespace SpaceTimeMain.DefaultRuleApp.Variables
{
	public class Variable
	{
		private string variableName;
		private string variableType;
		private string value = null;

		public Variable(string variableName, string variableType)
		{
			this.variableName = variableName;
			this.variableType = variableType;
		}

		public string getVariableName()
		{
			return variableName;
		}

		public void setVariableName(string variableName)
		{
			this.variableName = variableName;
		}

		public string getVariableType()
		{
			return variableType;
		}

    public string Value
    {
      get
      {
        return value;
      }
      set
      {
        this.value = value;
      }
    }

		public void setVariableType(string variableType)
		{
			this.variableType = variableType;
		}

		public SpaceTimeProperty getValue(WorldObject wo) 
		{
			// Type "constants" yields null. "conferenceVariables" reads the property from the
			// adapter's node with id grass. Any other type reads from the object's own node.
			// Matching is case-sensitive.
			if (variableType.Equals("constants"))
				return null;
			else if (variableType.Equals("conferenceVariables"))
				return wo.getNode().GetAdapter().GetNodeById("grass").GetProperty(getVariableName());
			else
				return wo.getNode().GetProperty(getVariableName()); 
		}

	
	}
}
