/*
 * Holds a name and value pair of strings. ToString joins them as "name: value", and check returns
 * false for every input.
 */
using System;

namespace SpaceTimeMain.DefaultRuleApp.Types
{
	public class Type
	{
		private string typeName;
		private string typeValue;

		public Type(string typeName, string typeValue)
		{
			this.typeName = typeName;
			this.typeValue = typeValue;
		}

		public string getTypeName()
		{
			return typeName;
		}

		public void setTypeName(string typeName)
		{
			this.typeName = typeName;
		}

		public string getTypeValue()
		{
			return typeValue;
		}

		public void setTypeValue(string typeValue)
		{
			this.typeValue = typeValue;
		}

		public string ToString()
		{
			return typeName + ": " + typeValue;
		}

		public bool check(Object inputValue)
		{
			return false;
		}
	}
}
