/*
 * Checks that MathObjectConverter round-trips four kinds of math object: a pud, a certain plf, a
 * plf whose y values are puds, and an uncertain plf weighting two of those. Each value is
 * converted out and back, and both are serialized with the adapter's element writers. The
 * comparison is made on the resulting XML text.
 */
using System.Collections;
using System.Xml;
using SpaceTime.DataModel;
using Xunit;

namespace SpaceTime.Tests
{
	public class MathObjectConverterTests
	{
		/// <summary>
		/// Shared owner document for the written elements; only their OuterXml text is compared, so
		/// sharing it is harmless.
		/// </summary>
		static readonly XmlDocument Doc = new XmlDocument();

		static XmlNode Xml(string s)
		{
			XmlDocument d = new XmlDocument();
			d.LoadXml(s);
			return d.DocumentElement;
		}

		[Fact]
		public void EachConversionGivesBackAnEqualValue()
		{
			// Two x points, the first with a two-piece pud and the second with a single point
			// piece.
			YUncertainPlf y = SpaceTimeDataAdapterImpl.LoadYUncertainPlf(Xml("<plf><v1>0</v1><v2><pud><piece prob=\"0.5\" low=\"1\" high=\"2\"/>" +
				"<piece prob=\"0.5\" low=\"2.5\" high=\"4\"/></pud></v2><v1>3600</v1><v2><pud><piece prob=\"1\" low=\"5\" high=\"5\"/></pud></v2></plf>"));
			// The pud of the first x point.
			UncertaintyDistributionData udd = y.GetY(0);
			Assert.Equal(SpaceTimeDataAdapterImpl.CreateUncertaintyElem(udd, Doc).OuterXml,
				SpaceTimeDataAdapterImpl.CreateUncertaintyElem(MathObjectConverter.Convert(MathObjectConverter.Convert(udd)), Doc).OuterXml);

			CertainPlf c = SpaceTimeDataAdapterImpl.LoadCertainPlf(Xml("<plf><v1>0</v1><v2>1.5</v2><v1>3600</v1><v2>-2</v2></plf>"));
			Assert.Equal(SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(c, Doc).OuterXml,
				SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(MathObjectConverter.Convert(MathObjectConverter.Convert(c)), Doc).OuterXml);

			Assert.Equal(SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(y, Doc).OuterXml,
				SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(MathObjectConverter.Convert(MathObjectConverter.Convert(y)), Doc).OuterXml);

			// Weights 0.25 and 0.75 over the same uncertain-y plf used twice.
			UncertainPlf u = new UncertainPlfImpl(new ArrayList { 0.25f, 0.75f }, new ArrayList { y, y });
			Assert.Equal(SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(u, Doc).OuterXml,
				SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(MathObjectConverter.Convert(MathObjectConverter.Convert(u)), Doc).OuterXml);
		}
	}
}
