using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using SpaceTime.DataModel;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PUDValue is the IValue of any given PUD property in our XML definitions.
	/// Quite simply, we have different constant numerics with varying probibilities
	/// R = {0.75 : U(5,8),  0.25 : U(7,10) }
	/// 
	/// Note: {0.X, U(), 0.Y, U() } where p(0.X) + p(0.Y) = 1
	/// 
	/// This class defines PUD values as Pieces from Uncertainty Distributions.
	/// </summary>
	public class PUDValue : IValue
	{
		private ArrayList pieces = new ArrayList();

		/// <summary>
		/// Constructs a new PUDValue.
		/// </summary>
		public PUDValue()
		{
		}

		/// <summary>
		/// Adds a piece to the ArrayList of pieces.
		/// </summary>
		/// <param name="piece"></param>
		public void addPiece(Piece piece)
		{
			pieces.Add(piece);
		}

		/// <summary>
		/// The <c>Piece</c> constructor takes in three values,
		/// a prob IValue, and a low, and high IValues.
		/// EG. 0.2->U(34,46) where 0.2 is the probability, 34 the low value etc.
		/// </summary>
		public class Piece
		{
			private IValue prob;
			private	PUDPairValue	pair;
			
			public Piece(IValue prob, IValue low, IValue high)
			{
				this.pair = new PUDPairValue(low, high);
				this.prob = prob;
			}

			public IValue getProb()
			{
				return prob;
			}

			public PUDPairValue getPair()
			{
				return this.pair;
			}
		}

		/// <summary>
		/// Gets an ArrayList of pieces in the PUDValue.
		/// </summary>
		/// <returns>Pieces of PUDValue.</returns>
		public ArrayList getPieces()
		{
			return pieces;
		}

		/// <summary>
		/// Builds a new PUD with each probability and bound evaluated, so the stored definition
		/// stays unevaluated.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			PUDValue value = new PUDValue();
			IEnumerator enu = pieces.GetEnumerator();
			while(enu.MoveNext())
			{
				Piece ps = (Piece)enu.Current;
				PUDPairValue pair = ps.getPair();
				
				value.addPiece(new Piece(ps.getProb().evaluate(variables),
						               pair.getFirst().evaluate(variables),
								       pair.getSecond().evaluate(variables)));
			}
			return value;
		}

		public bool isComputed()
		{
			return false;
		}

		/// <summary>
		/// Extracts a PUD value from a given PUD node block.
		/// Used in InformationManager for extracting most stored properties.
		/// </summary>
		/// <param name="pudValue">PUDValue starting block.</param>
		/// <param name="pudNodeList">NodeList of the PUD node.</param>
		/// <returns>PUD value</returns>
		public static bool extractValue (PUDValue pudValue, XmlNodeList pudNodeList, Defaults defaults)
		{
			//Actual Pieces.
			IValue probValue;
			IValue lowValue;
			IValue highValue;
			double probValueDouble; 
			int ltempValueInt;
			int htempValueInt;			
		
			//Extract pieces from pud node.
			foreach (XmlNode pieceNode in pudNodeList)
			{
				if (pieceNode.Name.Equals ("piece"))
				{
					//get the piece attributes
					try
					{
						// Text that is not a number is treated as a computation id and looked up
						// in the defaults.
						probValueDouble = double.Parse (pieceNode.Attributes.GetNamedItem ("prob").Value, System.Globalization.CultureInfo.InvariantCulture);
						probValue = new DoubleValue (probValueDouble);
					}
					catch (Exception e)
					{
						probValue = new UncomputedValue (pieceNode.Attributes.GetNamedItem("prob").Value,defaults.getComputation(pieceNode.Attributes.GetNamedItem("prob").Value  ));
						Debug.WriteLine ("Error in prob value!" + pieceNode.Attributes.GetNamedItem ("prob").Value);
					}
					try
					{
						// Bounds must be integers; text like "5.5" is taken as a computation id.
						ltempValueInt = Int32.Parse (pieceNode.Attributes.GetNamedItem ("low").Value);
						lowValue = new IntValue (ltempValueInt);
					}
					catch (Exception e)
					{
						lowValue = new UncomputedValue (pieceNode.Attributes.GetNamedItem("low").Value, defaults.getComputation(pieceNode.Attributes.GetNamedItem("low").Value));
						Debug.WriteLine ("Error in low value!" + pieceNode.Attributes.GetNamedItem ("low").Value);
					}
					
					try
					{
						htempValueInt = Int32.Parse (pieceNode.Attributes.GetNamedItem ("high").Value);
						highValue = new IntValue (htempValueInt);
					}
					catch (Exception e)
					{
						highValue = new UncomputedValue (pieceNode.Attributes.GetNamedItem("high").Value, defaults.getComputation(pieceNode.Attributes.GetNamedItem("high").Value));
						Debug.WriteLine ("Error in high value!" + pieceNode.Attributes.GetNamedItem ("high").Value);
					}
				
					//Create new Piece with low high values.  (0.X->U(VA,VB))
					pudValue.getPieces().Add (new Piece (probValue, lowValue, highValue));			
				}
			}
			// Always reports true, whatever was skipped.
			return true;
		}

		public XmlNode getNode()
		{
			XmlDocument xmlDoc = new XmlDocument();

			XmlNode node = xmlDoc.CreateElement ("pud");
			xmlDoc.AppendChild (node); 
			
			IEnumerator enu = pieces.GetEnumerator();
			while(enu.MoveNext())
			{
				Piece piece = (Piece)enu.Current;
				PUDPairValue pair = piece.getPair();

				XmlNode pNode = xmlDoc.CreateElement ("piece");
				XmlAttribute prob = xmlDoc.CreateAttribute ("prob");
				XmlAttribute low = xmlDoc.CreateAttribute ("low");
				XmlAttribute high = xmlDoc.CreateAttribute ("high");
				// Attribute values hold the outer XML of each value node; a value whose getNode
				// gives null throws here.
				prob.Value = piece.getProb().getNode().OuterXml;
				low.Value = pair.getFirst().getNode().OuterXml;
				high.Value = pair.getSecond().getNode().OuterXml;

				pNode.Attributes.Append (prob);
				pNode.Attributes.Append (low);
				pNode.Attributes.Append (high);

				node.AppendChild (pNode);
			}
			return node;
		}

		/// <summary>
		/// Needs fully evaluated pieces: probability a DoubleValue, bounds IntValues, or the casts
		/// throw.
		/// </summary>
		public void setProp(SpaceTimeProperty prop)
		{
			ArrayList items = new ArrayList();
			IEnumerator enu = pieces.GetEnumerator();
			while(enu.MoveNext())
			{
				Piece piece = (Piece)enu.Current;
				PUDPairValue pair = piece.getPair();

				double prob = ((DoubleValue)piece.getProb()).getValue();
				int	low = ((IntValue)pair.getFirst()).getValue();
				int	high = ((IntValue)pair.getSecond()).getValue();

				// The probability is cut to float and the bounds stored as text, e.g. 0.25, 5, 8
				// gives an item of 0.25 with "5" and "8".
				ItemImpl item = new ItemImpl((float)prob,low.ToString(),high.ToString(),null);
				items.Add(item);
			}
			prop.SetUncertaintyData(new UncertaintyDistributionDataImpl(items));
		}
	}
}
