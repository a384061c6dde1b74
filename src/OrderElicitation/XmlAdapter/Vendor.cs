/*
 * Reads a vendor's id and label from its XML element once, in the constructor; Label returns the
 * label text, and a missing id or label child makes construction throw.
 */
using System.Xml;

namespace OrderElicitation.XmlAdapter
{
  public class Vendor : VendorInfo
  {
    private XmlElement vendorEl;
    private string id;
    private string name;

    public Vendor(XmlElement vendorEl)
    {
      this.vendorEl = vendorEl;
      id = vendorEl.SelectSingleNode("id").InnerText;
      name = vendorEl.SelectSingleNode("label").InnerText;
    }

    public string Id { get { return id; } }
    public string Label {get { return name; } }

    public void addItem(ResourceItemInfo item, string cost) 
    {} 
  }
}
