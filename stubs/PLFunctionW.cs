// Stand-in for the wrapped numeric library's piecewise-linear functions (PLFunctionW), which no
// package registry serves: the members MathObjectConverter calls. Functions are written as
// <plf><v1>x</v1><v2>y</v2>…</plf>, an uncertain y as a <pud> inside its <v2>.
using System.Collections;
using System.Globalization;
using System.Xml;
using Numeric_PUDW;

namespace PLFunctionW
{
	/// <summary>The points (x, y) of a function in order, written as a &lt;plf&gt; document.</summary>
	public abstract class PointsW
	{
		private ArrayList xs = new ArrayList();
		private ArrayList ys = new ArrayList();

		protected void Add(double x, object y)
		{
			xs.Add(x);
			ys.Add(y);
		}

		protected abstract void WriteY(XmlNode v2, object y);

		public XmlDocument toXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode plf = doc.AppendChild(doc.CreateElement("plf"));
			for (int i = 0; i < xs.Count; i++)
			{
				plf.AppendChild(doc.CreateElement("v1")).InnerText = ((double)xs[i]).ToString(CultureInfo.InvariantCulture);
				WriteY(plf.AppendChild(doc.CreateElement("v2")), ys[i]);
			}
			return doc;
		}
	}

	public class CertainPLFunctionW : PointsW
	{
		public void addPoint(double x, double y)
		{
			Add(x, y);
		}

		protected override void WriteY(XmlNode v2, object y)
		{
			v2.InnerText = ((double)y).ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A function whose y at each point is an uncertain value.</summary>
	public class yUncertainPLFunctionW : PointsW
	{
		public void addPoint(double x, RealPUDW y)
		{
			Add(x, y);
		}

		protected override void WriteY(XmlNode v2, object y)
		{
			v2.AppendChild(v2.OwnerDocument.ImportNode(((RealPUDW)y).toXml().DocumentElement, true));
		}
	}

	/// <summary>One of several functions, each with its probability.</summary>
	public class UncertainPLFunctionW
	{
		private ArrayList probs = new ArrayList();
		private ArrayList functions = new ArrayList();

		public void AddPLF(yUncertainPLFunctionW plf, double prob)
		{
			functions.Add(plf);
			probs.Add(prob);
		}

		public int Size()
		{
			return functions.Count;
		}

		public double GetProbAt(int i)
		{
			return (double)probs[i];
		}

		public yUncertainPLFunctionW GetFunctionAt(int i)
		{
			return (yUncertainPLFunctionW)functions[i];
		}
	}
}
