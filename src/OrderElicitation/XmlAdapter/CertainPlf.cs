/*
 * Builds a TransientCertainPlf from an XML element by pairing its v1 and v2 children by position
 * and adding each pair as one point, in document order.
 */
using System;
using System.Xml;

namespace OrderElicitation.XmlAdapter
{
  public class CertainPlf
  {
    public static CertainPlfInfo parseXML(XmlElement plf)
    {
      TransientCertainPlf plfi = new TransientCertainPlf();
      XmlNodeList v1 = plf.SelectNodes("v1");
      XmlNodeList v2 = plf.SelectNodes("v2");
      // The loop length follows v1, so extra v2 nodes are ignored, while a v1 with no matching v2
      // gets null from Item(i) and throws on InnerText; InvariantCulture makes '1.5' parse the
      // same under any locale.
      for (int i=0; i < v1.Count; i++)
      {
	double vv1 = Double.Parse(v1.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture);
	double vv2 = Double.Parse(v2.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture);
	plfi.addPoint(vv1, vv2);
      }
      return plfi;
    }
  }
}
