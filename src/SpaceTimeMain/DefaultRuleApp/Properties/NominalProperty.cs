using System;
using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTime.DataModel;
using System.Xml;
using System.Diagnostics;
using System.Collections;

namespace SpaceTimeMain.DefaultRuleApp.Properties
{
	/// <summary>
	/// NominalProperty describes a property whose valid values are a set of names.
	/// </summary>
	public class NominalProperty : Property
	{
		private ArrayList values = new ArrayList();

		/// <summary>
		/// Built to create a NominalProperty from an XML input value.
		/// </summary>
		/// <param name="name">Name of property</param>
		/// <param name="node">XML input node.</param>
		public NominalProperty (string name, XmlNode node)
			: base (name)
		{
			setRange(node);
		}

		/// <summary>
		/// Checks to see whether the given input value is valid in regards to the rule being checked.
		/// </summary>
		/// <param name="inputValue">Value of property.</param>
		/// <param name="rule">Specified rule being checked.</param>
		/// <returns>True/false.</returns>
		public override bool check(object inputValue, IRule rule)
		{
			SpaceTimeNode node = (SpaceTimeNode)inputValue;
			SpaceTimeProperty spaceTimeProperty = node.GetProperty(getName());
			
			if(!this.isInputParametersValid(spaceTimeProperty))
				return false;
			
			UncertaintyDistributionData pud = spaceTimeProperty.GetUncertaintyData();

			// A distribution is checked piece by piece; a plain value is compared through its
			// trimmed text.
			if (pud != null)
				return nominalRangeMatch(pud, pud.Size(), values);
			else
			{
				string valueFromInput = spaceTimeProperty.ToString().Trim(); //U(y:1.0) -> y (String)

				return nominalValueMatch(valueFromInput, values);
			}

		}

		private bool nominalValueMatch(string valueInput, ArrayList intervalValuesInput)
		{
			for(int i=0; i < intervalValuesInput.Count ; i++)
			{
				if( (valueInput.ToLower()).Equals( ((string)intervalValuesInput[i]).ToLower()) )
				{
					return true;
					
				}
			}

			return false;
		}


		/// <summary>
		/// Gives true only when every piece names an allowed value. A piece with no nominal, or
		/// one whose value is not allowed, stops the check with false.
		/// </summary>
		private bool nominalRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput, ArrayList intervalValuesInput)
		{
			bool result = false;
			for (int i=0; i < numPiecesInput; i++)
			{
				Item item = pudInput.GetItem(i);

				if (item.Nominal == null)
				{
					Debug.WriteLine ("\nError: A piece tag did not have a nominal attribute when attempting to compare a PUD to a nominal range.");
					return false;
				}

				string valueFromPud = (item.Nominal).ToLower();

				result = false;
				for(int j=0; j < intervalValuesInput.Count ; j++)
				{
					if( valueFromPud.ToLower().Equals( ((string)intervalValuesInput[j]).ToLower()) )
					{
						result = true;
						break;
					}
				}
				if (!result)
					return false;
			}

			return result;			
		}

		/// <summary>
		/// Extracts nominal values and stores for future reference in a dataset.
		/// </summary>
		/// <param name="node">XML input node.</param>
		public void setRange(XmlNode node)
		{
			XmlNodeList nodeslist = node.ChildNodes;
			foreach (XmlNode n in nodeslist)
			{
				if (n.Name.Equals("value"))
				{
					values.Add(n.InnerText);
				}
			}
		}
	}
}
