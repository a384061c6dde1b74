using System;
using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTime.DataModel;
using System.Xml;
using System.Diagnostics;
using System.Collections;

namespace SpaceTimeMain.DefaultRuleApp.Properties
{
	/// <summary>
	/// NumericProperty describes a property whose valid values lie in numeric intervals.
	/// </summary>
	public class NumericProperty : Property
	{
		/// <summary>
		/// Inner class containing high/low min/max ranges.
		/// </summary>
		private class Interval
		{
			private double low;
			private double high;

			public Interval(double low, double high)
			{
				this.low = low;
				this.high = high;
			}

			/// <summary>
			/// Both bounds are inclusive, so with low 2 and high 5, both 2 and 5 match.
			/// </summary>
			public bool isInInterval(double value)
			{
				return (this.low <= value && this.high >= value);
			}

			public string ToString()
			{
				return "Interval from " + low + " to " + high;
			}

			public double getLow()
			{
				return low;
			}

			public double getHigh()
			{
				return high;
			}
		}

		private ArrayList intervals = new ArrayList();

		/// <summary>
		/// Built to create a NumericProperty from an XML input value.
		/// </summary>
		/// <param name="name">Name of property</param>
		/// <param name="node">XML input node.</param>
		public NumericProperty (string name, XmlNode node)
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

			// Values carrying distribution data always fall through to false here.
			if (pud != null)
			{
			}
			else
			{
				string valueFromInput = spaceTimeProperty.ToString().Trim(); //U(y:1.0) -> y (String)
				return numericValueMatch(valueFromInput, intervals);
			}
			return false;
		}

		private bool numericValueMatch(string valueInput, ArrayList intervalValuesInput)
		{
			double valueConverted =0 ;
			bool foundValueInRange = false;
			// The text "absent" or "unknown" never matches, before any parsing.
			if("absent".Equals(valueInput) || "unknown".Equals(valueInput))
			{
				return false;
			} 
			else
			{	
				#region extract valueFromInput
				try
				{
					// Text that does not parse as a double is logged and counted as not matching.
					valueConverted = double.Parse(valueInput); 
					
				}
				catch(Exception e)
				{
					Debug.WriteLine("\nError: There was an error extracting the property value in evaluateIfValidProperty.\nStack Trace: {0}", e.StackTrace); 
					return false; 
				} 
				#endregion valueFromInput
				#region compare valueFromInput to validValues of Rule
				foreach (NumericProperty.Interval interval in intervalValuesInput)
				{
					if( interval.isInInterval (valueConverted))
					{
						foundValueInRange = true;
						break;
					}
				}

				return foundValueInRange;

				#endregion compare valueFromInput
			}
		}

		/// <summary>
		/// Each piece must be covered by the intervals; one uncovered piece makes the whole result
		/// false.
		/// </summary>
		private bool numericRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput, ArrayList intervalValuesInput)
		{
			for (int i=0; i < numPiecesInput; i++)
			{
				Item item = pudInput.GetItem(i);

				double pieceLow = double.Parse(item.Low, System.Globalization.CultureInfo.InvariantCulture);
				double pieceHigh = double.Parse(item.High, System.Globalization.CultureInfo.InvariantCulture);

				bool acceptedPiece = false;
				bool doAgain = true;

				while (!acceptedPiece && doAgain != false)
				{
					doAgain = false;

					foreach (NumericProperty.Interval interval in intervalValuesInput)
					{
						double intervalLow = interval.getLow();
						double intervalHigh = interval.getHigh();

						//Check if range is out of bounds.
						if (pieceLow > intervalHigh || pieceHigh < intervalLow)
						{ }
						//Is range totally consumed/included in valid range.
						else if (pieceLow >= intervalLow && pieceHigh <= intervalHigh)
						{
							acceptedPiece = true;
							break;
						}
							//Else, modify the piece until it either gets consumed entirely, or a portion falls outside of the valid range.
						else
						{
							// A partly overlapping piece is clipped and the intervals are scanned
							// again; e.g. piece 3..8 against 0..5 becomes 5..8 on the next pass. A
							// piece that only touches the interval, or reaches past it on both sides,
							// is left as it is and asks for no further pass.
							if (pieceLow >= intervalLow && pieceLow < intervalHigh)
							{
								pieceLow = intervalHigh;
								doAgain = true;
							}
							else if (pieceHigh <= intervalHigh && pieceHigh > intervalLow)
							{
								pieceHigh = intervalLow;
								doAgain = true;
							}
						}
					}
				}

				if(!acceptedPiece)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Extracts numeric range/values and stores for future reference in a dataset.
		/// </summary>
		/// <param name="node">XML input node.</param>
		public void setRange(XmlNode node)
		{
			XmlNodeList nodeslist = node.ChildNodes;
			foreach (XmlNode n in nodeslist)
			{
				try
				{
					// Only interval elements are read; one with a missing or unparsable low or
					// high is skipped without notice.
					if (n.Name.Equals("interval"))
					{
						intervals.Add(new NumericProperty.Interval
							(double.Parse(n.Attributes.GetNamedItem("low").Value, System.Globalization.CultureInfo.InvariantCulture), 
							double.Parse(n.Attributes.GetNamedItem("high").Value, System.Globalization.CultureInfo.InvariantCulture)));
					}
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
