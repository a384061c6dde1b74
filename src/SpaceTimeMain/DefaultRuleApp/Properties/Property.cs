using System;
using System.Collections;
using System.Xml;

using SpaceTime.DataModel;

using SpaceTimeMain.DefaultRuleApp.Rule;


namespace SpaceTimeMain.DefaultRuleApp.Properties
{	
	/// <summary>
	/// This is the base class for all the properties, it provides a constructor which takes the
	/// name of the property as its a parameter. It also provides a 'setName()' and a repeat 'getName()'
	/// but all other methods are left abstract for the derived classes to implement to their specific
	/// needs.
	/// </summary>
	public class Property : IProperty
	{
		private string	name;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Property() 
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name"></param>
		public Property(string name) 
		{
			this.name = name;
		}

		/// <summary>
		/// A method to get the name of this property.
		/// </summary>
		/// <returns></returns>
		public virtual string getName() 
		{
			return name;
		}

		/// <summary>
		/// A method to set the name of this property.
		/// </summary>
		/// <param name="name"></param>
		public void setName(string name) 
		{
			this.name = name;
		}

		/// <summary>
		/// A method to check if the values of the properties satisfy the needs of this property.
		/// </summary>
		/// <param name="inputValue"></param>
		public virtual bool check(object inputValue, IRule rule) 
		{
			return false;
		}

		/// <summary>
		/// Method to set the range type and values. XmlElement taken to be propertyElement.
		/// </summary>
		/// <param name="node"></param>
		public void setRange(XmlNode node) 
		{

		}
		
		/// <summary>
		/// A method to check if the user has specified a proper property
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public bool isInputParametersValid(SpaceTimeProperty property)
		{
			//If the user has not specified a property then we send out an error
			if(property == null)
				return false;

			return true;
		}

		/// <summary>
		/// This method will determine if a PUD falls entirely inside
		/// a property range of values specified for this rule.
		/// </summary>
		/// <param name="pudInput"></param> This is the PUD we would like to check.
		/// <param name="rangeTypeInput"></param> This is the type of range (numeric, nominal).
		/// <param name="intervalValuesInput"></param> This is the list of valid ranges
		/// <returns></returns> True if the PUD does fall within the valid ranges, else false.
		private bool pudFallIntoInterval(UncertaintyDistributionData pudInput, string rangeTypeInput, ArrayList intervalValuesInput)
		{			
			// Number of pieces in the distribution; each piece is checked on its own below.
			int numPiecesInput=pudInput.Size();	//assumption is that there will be no zero-length pud, will have 1 at least

			// An empty distribution is treated as not fitting any range rather than as trivially
			// inside it.
			if(numPiecesInput==0)
			{
				Debug.WriteLine("\nError: The PUD has no piece tags");
				return false;
			}

			// Any range type other than "numeric", including a differently cased one, is handled
			// as nominal.
			if(rangeTypeInput.Equals("numeric"))	//NUMERIC RANGE			
				return numericRangeMatch(pudInput, numPiecesInput, intervalValuesInput);				
			else //NOMINAL RANGE
				return nominalRangeMatch(pudInput, numPiecesInput, intervalValuesInput);		
		}
		
		/// <summary>
		/// Returns true if every piece of the pud is fully covered by the known intervals,
		/// false otherwise. The method also assumes the the
		/// min and max points of any interval are ordered low to high.
		/// </summary>
		/// <param name="pudInput"></param>
		/// <param name="numPiecesInput"></param>
		/// <param name="intervalValuesInput"></param>
		/// <returns></returns>
		private bool numericRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput, ArrayList intervalValuesInput)
		{
			//for each piece tag in the input pud
			for(int i = 0; i < numPiecesInput; i++)
			{
				Item pudValuePair = pudInput.GetItem(i);
				// Bounds are stored as text; a value that is not a number throws FormatException
				// here.
				double pudLow=double.Parse(pudValuePair.Low);
				double pudHigh=double.Parse(pudValuePair.High);

				//Determine if any combination of known intervals can fully cover the unknown interval.
				bool foundCoverage=false;
				// Starts true so the loop runs at least once; it goes on only while some known
				// interval still trims the piece.
				bool changeMade=true;
				// Repeated passes let several overlapping intervals cover one piece together.
				// Example: piece [2,8] with known [0,5] and [5,10] is first trimmed to [5,8], then
				// lies inside [5,10].
				while(!foundCoverage && changeMade!=false)
				{
					changeMade=false;
					//for each interval entry - iterate through the ArrayLists two elements at a time to get both vals.
					for(int j = 0; j < intervalValuesInput.Count; j+=2)
					{
						// The list holds low/high pairs in sequence, so its count must be even or
						// j+1 runs past the end.
						double knownIntervalLow=(double)intervalValuesInput[j];
						double knownIntervalHigh=(double)intervalValuesInput[j+1];
	
						//unknown interal is fully outside known interval
						if(pudLow>knownIntervalHigh || pudHigh<knownIntervalLow)
							continue;		
						
						//unknown interval is fully inside known interval
						if(pudLow>=knownIntervalLow && pudHigh<=knownIntervalHigh)
						{
							foundCoverage=true;
							break;
						}
						//partially overlapping, reduce the size of the unknown range appropriately
						//make sure to note that a change has been made that we should check.
						else
						{
							// The low end lies inside the known interval, so the covered part is
							// cut off and the low bound moves up to its top.
							if( pudLow>=knownIntervalLow && pudLow<knownIntervalHigh)
							{
								pudLow=knownIntervalHigh;
								changeMade=true;
							}
							else if (pudHigh<=knownIntervalHigh && pudHigh>knownIntervalLow )
							{
								// Only reached when the low end was not trimmed; one known
								// interval cuts at most one side per pass.
								pudHigh=knownIntervalLow;
								changeMade=true;
							}
						}
					}
				}					
				//If we didn't find coverage for this interval range then return bad news
				if(!foundCoverage)
					return false;
			}				
			//If we get here then all the pieces were fully covered.
			return true;			
		}

		/// <summary>
		/// Returns true if the nominal value of at least one piece of the pud is in the nominal list.
		/// </summary>
		/// <param name="pudInput"></param>
		/// <param name="numPiecesInput"></param>
		/// <param name="intervalValuesInput"></param>
		/// <returns></returns>
		private bool nominalRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput, ArrayList intervalValuesInput)
		{			
			// Starts false, so a distribution whose pieces match nothing returns false.
			bool atLeastOneMatch=false;//this should be checked with .1 size pieces
       		
			//for each piece
			for(int i = 0; i < numPiecesInput; i++)
			{
				Item pudValuePair = pudInput.GetItem(i);
				//if piece has nominal value
				if(pudValuePair.Nominal==null)
				{
					Debug.WriteLine("\nError: A piece tag did not have a nominal attribute when attempting to compare a PUD to a nominal range.");
					return false;
				}
				// Lower-cased before comparing, so the nominal list entries must already be lower
				// case to match.
				string nominalPudValue=pudValuePair.Nominal.ToLower();
			
				//see if nominal value is in nominal list
				for(int j=0; j<intervalValuesInput.Count; j++)
				{
					// One matching piece is enough to return true; the other pieces only get
					// checked for a missing nominal.
					if(nominalPudValue.Equals(((string)intervalValuesInput[j])))
					{
						atLeastOneMatch=true;
						break;
					}
				}
			}

			return atLeastOneMatch;
		}

		/// <summary>
		/// A method to check if the property value is unknown.
		/// </summary>
		/// <returns></returns>
		public virtual bool isUnknown() 
		{
			return false;
		}
	}
}
