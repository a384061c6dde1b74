using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PLFValue is the IValue of a piecewise linear function (PLF) property.
	/// </summary>
	public class PLFValue : IValue
	{
		private ArrayList pairs = new ArrayList();
		
		/// <summary>
		/// Constructs a new PLFValue.
		/// </summary>
		public PLFValue(){}
		
		/// <summary>
		/// Gets an ArrayList of pairs in the PLFValue.
		/// </summary>
		/// <returns>Pairs of PLFValue.</returns>
		public ArrayList getPairs()
		{
			return pairs;
		}
		
		public void addPair(PLFPairValue pair)
		{
			pairs.Add(pair);
		}

		/// <summary>
		/// Builds a new PLF from the evaluated points, so the stored definition stays unevaluated
		/// and can be reused.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			PLFValue value = new PLFValue();
			IEnumerator enu = pairs.GetEnumerator();
			while(enu.MoveNext())
			{
				PLFPairValue pair = (PLFPairValue)enu.Current;
				value.addPair (new PLFPairValue(pair.getFirst ().evaluate(variables),
												pair.getSecond ().evaluate(variables)));
			}
			return value;
		}

		public bool isComputed()
		{
			return false;
		}

		/// <summary>
		/// Extracts a P LFValue from a given PLF node block.
		/// Used in InformationManager for extracting most stored properties.
		/// </summary>
		/// <param name="plfValue">PLFValue starting block.</param>
		/// <param name="plfNodeList">NodeList of the PLF node.</param>
		/// <returns>PLF value</returns>
		public static bool extractValue (PLFValue plfValue, XmlNodeList plfNodeList, Defaults defaults)
		{
			IValue v1 = null;
			IValue v2 = null;
			int v1Int = 0;
			double v2Double = 0.0;
			bool v1isSet = false;
			foreach (XmlNode node in plfNodeList)
			{
				//Check for v1 or v2.
				if (node.Name.Equals("v1") && !v1isSet)
				{
					try
					{
						// A non-integer v1 is treated as a computation id and resolved later
						// through the defaults.
						v1Int = Int32.Parse (node.InnerText);
						v1 = new IntValue (v1Int);
					}
					catch (Exception e)
					{
						v1 = new UncomputedValue (node.InnerText, defaults.getComputation(node.InnerText));
						Debug.WriteLine ("Error in v1 value!" + node.InnerText);
					}
					v1isSet = true;
				}
				else if (node.Name.Equals("v2") && v1isSet)
				{
					try
					{
						v2Double = double.Parse (node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
						v2 = new DoubleValue (v2Double);		//Constant double node?
						// A point is added only when its v2 arrives, so a trailing v1 without a v2
						// is dropped.
						plfValue.getPairs().Add(new PLFPairValue (v1, v2));
					}
					catch (Exception e)
					{							//Uncomputed double node?
						v2 = new UncomputedValue (node.InnerText, defaults.getComputation(node.InnerText));
						plfValue.getPairs().Add(new PLFPairValue (v1, v2));
					}
					v1isSet = false;
				}
				else
				{								//Unexpected v1/v2
					Debug.WriteLine ("Error in definition of PLF function!");
				}
				Debug.WriteLine (node.InnerText);
			}
			// Always reports true, however many entries were skipped.
			return true;
		}
		
		public XmlNode getNode()
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode node = xmlDoc.CreateElement ("plf");
			IEnumerator enu = pairs.GetEnumerator();
			while(enu.MoveNext())
			{
				PLFPairValue pair = (PLFPairValue)enu.Current;

				XmlNode v1 = xmlDoc.CreateElement ("v1");
				// Each point value's node is imported because it belongs to a different document.
				v1.AppendChild (xmlDoc.ImportNode (pair.getFirst().getNode (), true));
				XmlNode v2 = xmlDoc.CreateElement ("v2");
				v2.AppendChild (xmlDoc.ImportNode (pair.getSecond().getNode(), true));
				
				node.AppendChild (v1);
				node.AppendChild (v2);
			}
			return node;
		}

		public void setProp(SpaceTimeProperty prop)
		{
			// Writes the function with a precision of 3.
			int precision = 3;
			CertainPlf plf = getCertainPlf();
			prop.SetCertainPlf(plf, precision);
		}

		public CertainPlf getCertainPlf()
		{
			CertainPlf newPlf = new CertainPlfImpl();
			IEnumerator enu = pairs.GetEnumerator();
			while(enu.MoveNext())
			{
				PLFPairValue pair = (PLFPairValue)enu.Current;
				try
				{
					double x = 0;
					// The x value may be an int or a double; any other type keeps 0.
					if(pair.getFirst() is IntValue) x = ((IntValue)pair.getFirst()).getValue();
					else if(pair.getFirst() is DoubleValue) x = ((DoubleValue)pair.getFirst()).getValue();
					// The y value must already be a DoubleValue; any other point is logged and
					// left out of the function.
					double y = ((DoubleValue)pair.getSecond()).getValue();
					newPlf.AddPoint(x,y);
				}catch(Exception except)
				{
					Console.Error.WriteLine("POINT: "+except);
					Console.Error.WriteLine("1: "+pair.getFirst());
					Console.Error.WriteLine("2: "+pair.getSecond());
				}
			}
			return newPlf;
		}
	}
}
