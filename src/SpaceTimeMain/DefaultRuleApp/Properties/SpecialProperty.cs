/*
 * Checks one node property against an expected value taken from an XML node's text. check looks
 * the property up by this condition's name and branches on the range. The words known, unknown and
 * absent test the property's status, and any other text must equal the property's string form.
 * Each failure is logged and returns false.
 */
using System;
using System.Xml;
using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Properties
{
	public class SpecialProperty : Property
	{
		private string range;

		public SpecialProperty(string name, XmlNode node) : base(name)
		{
			setRange(node);
		}

		public override bool isUnknown()
		{
			return range.Equals("unknown");
		}

		public override bool check(object inputValue, IRule rule)
		{
			// An input that is not a SpaceTimeNode throws InvalidCastException here.
			SpaceTimeNode currNode = (SpaceTimeNode) inputValue;
			// Range words are matched case-sensitively against the raw XML text, so a range of
			// "Known" would take the literal branch.
			if (range.Equals("known"))
			{
				if ((currNode.GetProperty(getName()) == null)
					|| currNode.GetProperty(getName()).ToString().ToLower().Trim().Equals("absent")
					|| currNode.GetProperty(getName()).ToString().ToLower().Trim().Equals("unknown"))
				{
					Debug.WriteLine("Error: Property " +getName()+ " should be known but is not.");
					return false;
				}
			}
			else if (range.Equals("unknown"))
			{
				// A missing property fails only for a rule whose exact type is EventRule. For any
				// other rule, a missing property counts as unknown.
				if ( ((currNode.GetProperty(getName()) == null) && rule.GetType().Equals(
						typeof(EventRule))) ||
					((currNode.GetProperty(getName()) != null) && !currNode.GetProperty(getName()).ToString().ToLower().Trim().Equals("unknown")) )
				{
					Debug.WriteLine("Error: Property " +getName()+ " should be unknown but is not.");
					return false;
				}

			}
			else if (range.Equals("absent"))
			{
				if ( ((currNode.GetProperty(getName()) == null) && rule.GetType().Equals(
						typeof(RoomRule))) ||
					((currNode.GetProperty(getName()) != null) && !currNode.GetProperty(getName()).ToString().ToLower().Trim().Equals("absent")))
				{
					Debug.WriteLine("Error: Property " +getName()+ " should be absent but is not.");
					return false;
				}
			} else {
				// A missing property never matches a literal range.
				SpaceTimeProperty inputProperty = currNode.GetProperty(getName());
				if (!isInputParametersValid(inputProperty))
					return false;

				UncertaintyDistributionData inputRefined = inputProperty.GetUncertaintyData();
				
				// A property that carries uncertainty data fails a literal range.
				if (inputRefined != null)
					return false;

				if (!range.Equals(inputProperty.ToString()))
				{
					Debug.WriteLine("Error: Property " +getName()+ " should be |" +range+ "| but is |" +inputProperty+ "|");
					return false;
				}
				

			}

			return true;
		}

		public void setRange(XmlNode node)
		{
			range = node.InnerText;
		}

		public bool applyRule() 
		{
			return false;
		}
	}
}
