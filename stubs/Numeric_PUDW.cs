// Stand-in for the wrapped numeric library's piecewise-uniform distributions (Numeric_PUDW), which
// no package registry serves: RealPUDW and IntegerPUDW with the members the rule engines and
// MathObjectConverter call. A distribution is a list of pieces, each uniform on [low, high] (a
// point mass when low == high), read and written as <pud><piece prob="" low="" high=""/></pud>.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using IntervalW;

namespace Numeric_PUDW
{
	public class RealPUDW
	{
		/// <summary>One piece of a distribution given as an interval and its probability.</summary>
		public class _PUD
		{
			public RealIntervalW ri;
			public double prob;
		}

		private ArrayList probs = new ArrayList();
		private ArrayList lows = new ArrayList();
		private ArrayList highs = new ArrayList();

		/// <summary>No pieces: the neutral start of a sum.</summary>
		public RealPUDW()
		{
		}

		/// <summary>The certain value x.</summary>
		public RealPUDW(double x)
		{
			AddPiece(1, x, x);
		}

		/// <summary>Reads &lt;pud&gt;&lt;piece prob low high/&gt;…&lt;/pud&gt;; throws on any other text.</summary>
		public RealPUDW(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			if (doc.DocumentElement.Name != "pud")
				throw new FormatException("not a pud: " + xml);
			foreach (XmlNode piece in doc.DocumentElement.SelectNodes("piece"))
				AddPiece(Parse(piece, "prob"), Parse(piece, "low"), Parse(piece, "high"));
		}

		public RealPUDW(ArrayList pieces, bool normalize)
		{
			foreach (_PUD p in pieces)
				AddPiece(p.prob, p.ri.Low, p.ri.High);
			if (normalize)
				Normalize();
		}

		private static double Parse(XmlNode piece, string name)
		{
			return double.Parse(piece.Attributes[name].Value, CultureInfo.InvariantCulture);
		}

		private void AddPiece(double prob, double low, double high)
		{
			// Pieces over the same interval are kept as one.
			for (int i = 0; i < Size(); i++)
				if (GetLowerBound(i) == low && GetUpperBound(i) == high)
				{
					probs[i] = GetProb(i) + prob;
					return;
				}
			probs.Add(prob);
			lows.Add(low);
			highs.Add(high);
		}

		public int Size()
		{
			return probs.Count;
		}

		public double GetProb(int i)
		{
			return (double)probs[i];
		}

		public double GetLowerBound(int i)
		{
			return (double)lows[i];
		}

		public double GetUpperBound(int i)
		{
			return (double)highs[i];
		}

		public double Mean()
		{
			double mean = 0;
			for (int i = 0; i < Size(); i++)
				mean += GetProb(i) * (GetLowerBound(i) + GetUpperBound(i)) / 2;
			return mean;
		}

		/// <summary>Scales the probabilities so that they sum to 1.</summary>
		public void Normalize()
		{
			double total = 0;
			for (int i = 0; i < Size(); i++)
				total += GetProb(i);
			for (int i = 0; i < Size(); i++)
				probs[i] = GetProb(i) / total;
		}

		/// <summary>
		/// At most k pieces with the same total probability: the range is cut into k bins of equal
		/// width, each piece's mass goes to the bins it overlaps (in proportion to the overlap), and
		/// each bin becomes one piece spanning the part of the range its mass came from.
		/// </summary>
		public RealPUDW Discretize(int k)
		{
			RealPUDW result = new RealPUDW();
			if (Size() <= k)
			{
				for (int i = 0; i < Size(); i++)
					result.AddPiece(GetProb(i), GetLowerBound(i), GetUpperBound(i));
				return result;
			}
			double min = double.MaxValue, max = double.MinValue;
			for (int i = 0; i < Size(); i++)
			{
				min = Math.Min(min, GetLowerBound(i));
				max = Math.Max(max, GetUpperBound(i));
			}
			double width = (max - min) / k;
			double[] mass = new double[k], low = new double[k], high = new double[k];
			for (int b = 0; b < k; b++)
			{
				low[b] = double.MaxValue;
				high[b] = double.MinValue;
			}
			for (int i = 0; i < Size(); i++)
			{
				double lo = GetLowerBound(i), hi = GetUpperBound(i);
				for (int b = 0; b < k; b++)
				{
					double binLow = min + b * width, binHigh = b == k - 1 ? max : min + (b + 1) * width;
					double from = Math.Max(lo, binLow), to = Math.Min(hi, binHigh);
					double share;
					if (lo == hi)
						share = lo >= binLow && (lo < binHigh || b == k - 1) ? 1 : 0;
					else
						share = to > from ? (to - from) / (hi - lo) : 0;
					if (share == 0)
						continue;
					mass[b] += GetProb(i) * share;
					low[b] = Math.Min(low[b], from);
					high[b] = Math.Max(high[b], to);
				}
			}
			for (int b = 0; b < k; b++)
				if (mass[b] > 0)
					result.AddPiece(mass[b], low[b], high[b]);
			return result;
		}

		/// <summary>A document whose element is the &lt;pud&gt;.</summary>
		public XmlDocument toXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement pud = (XmlElement)doc.AppendChild(doc.CreateElement("pud"));
			for (int i = 0; i < Size(); i++)
			{
				XmlElement piece = (XmlElement)pud.AppendChild(doc.CreateElement("piece"));
				piece.SetAttribute("prob", GetProb(i).ToString(CultureInfo.InvariantCulture));
				piece.SetAttribute("low", GetLowerBound(i).ToString(CultureInfo.InvariantCulture));
				piece.SetAttribute("high", GetUpperBound(i).ToString(CultureInfo.InvariantCulture));
			}
			return doc;
		}

		/// <summary>The sum of independent values; an empty operand leaves the other as it is.</summary>
		public static RealPUDW operator +(RealPUDW a, RealPUDW b)
		{
			if (a.Size() == 0)
				return b;
			if (b.Size() == 0)
				return a;
			RealPUDW result = new RealPUDW();
			for (int i = 0; i < a.Size(); i++)
				for (int j = 0; j < b.Size(); j++)
					result.AddPiece(a.GetProb(i) * b.GetProb(j), a.GetLowerBound(i) + b.GetLowerBound(j),
						a.GetUpperBound(i) + b.GetUpperBound(j));
			return result;
		}

		/// <summary>
		/// The product of independent values: each pair of pieces is cut into Split parts of equal
		/// width each (a pair with a certain value is uniform already and stays whole), and each pair
		/// of parts gives a piece centred on the product of their centres (so the mean is the product
		/// of the means), as wide as fits within the pair's corner products.
		/// </summary>
		public static RealPUDW operator *(RealPUDW a, RealPUDW b)
		{
			RealPUDW result = new RealPUDW();
			for (int i = 0; i < a.Size(); i++)
				for (int j = 0; j < b.Size(); j++)
				{
					int n = a.GetLowerBound(i) == a.GetUpperBound(i) || b.GetLowerBound(j) == b.GetUpperBound(j) ? 1 : Split;
					for (int s = 0; s < n; s++)
						for (int t = 0; t < n; t++)
						{
							double aLow = a.PartBound(i, s, n), aHigh = a.PartBound(i, s + 1, n);
							double bLow = b.PartBound(j, t, n), bHigh = b.PartBound(j, t + 1, n);
							double[] c = { aLow * bLow, aLow * bHigh, aHigh * bLow, aHigh * bHigh };
							double centre = (aLow + aHigh) * (bLow + bHigh) / 4;
							double r = Math.Min(centre - Math.Min(Math.Min(c[0], c[1]), Math.Min(c[2], c[3])),
								Math.Max(Math.Max(c[0], c[1]), Math.Max(c[2], c[3])) - centre);
							result.AddPiece(a.GetProb(i) * b.GetProb(j) / (n * n), centre - r, centre + r);
						}
				}
			return result;
		}

		private const int Split = 4;

		/// <summary>The lower bound of part s of piece i cut into n parts (s == n: its upper bound).</summary>
		private double PartBound(int i, int s, int n)
		{
			return GetLowerBound(i) + (GetUpperBound(i) - GetLowerBound(i)) * s / n;
		}
	}

	/// <summary>The distribution of a rule function's results, read like a RealPUDW.</summary>
	public class IntegerPUDW : RealPUDW
	{
		public IntegerPUDW(string xml) : base(xml)
		{
		}
	}
}
