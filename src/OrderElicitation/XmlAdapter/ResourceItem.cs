/*
 * Reads one resource item's id, label, a count of matching costType children and its service names
 * from its XML element in the constructor; afterwards the members only return the stored values,
 * which callers such as FixedItemTypeInfo scan through ServicesCount and serviceAt.
 */
using System.Xml;
using OrderElicitation;

namespace OrderElicitation.XmlAdapter
{
  public class ResourceItem : ResourceItemInfo
  {
    private XmlElement itemEl;
    private string id;
    private string name;
    private int costType;
    private string[] services;
    private int serviceCount = 0;

    public ResourceItem(XmlElement itemEl)
    {
      this.itemEl = itemEl;
      id = itemEl.SelectSingleNode("id").InnerText;
      name = itemEl.SelectSingleNode("label").InnerText;
      // Counts costType children whose text is exactly 'item', so the value is 0 when none match
      // and can exceed 1 if several do.
      costType = itemEl.SelectNodes("costType[.='item']").Count;
      XmlNodeList svcNodes = itemEl.SelectNodes("services/service");
      services = new string[svcNodes.Count];
      // serviceCount doubles as the loop index and ends equal to services.Length; serviceAt
      // outside 0 to ServicesCount - 1 throws IndexOutOfRangeException.
      for (; serviceCount < svcNodes.Count; serviceCount++)
	services[serviceCount] = 
	  ((XmlElement)svcNodes.Item(serviceCount)).InnerText;
    }

    public string Id { get { return id; }}
    public string Name { get { return name; }}
    public int CostType { get { return costType; }}
    public string serviceAt(int i) { return services[i]; }
    public int ServicesCount { get { return serviceCount; } }
    public void addService(string newServiceName) {}
  }
}
