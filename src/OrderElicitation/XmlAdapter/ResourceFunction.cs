/*
 * Reads one resource function from an XML element once, in the constructor: the eventID and
 * service text, and cost and score points from the plf element under costPlf and under scorePlf,
 * each parsed by CertainPlf.parseXML.
 */
using System.Xml;

namespace OrderElicitation.XmlAdapter
{
  public class ResourceFunction : ResourceFunctionInfo
  {
    private XmlElement fnEl;
    private string eventId;
    private string service;
    private CertainPlfInfo costPlf;
    private CertainPlfInfo scorePlf;
    public ResourceFunction(XmlElement fnEl)
    {
      this.fnEl = fnEl;
      // A missing eventID or service child makes SelectSingleNode return null and InnerText throw,
      // so construction fails rather than leaving a field unset.
      eventId = fnEl.SelectSingleNode("eventID").InnerText;
      service = fnEl.SelectSingleNode("service").InnerText;
      costPlf = 
	CertainPlf.parseXML((XmlElement)fnEl.SelectSingleNode("costPlf/plf"));
      scorePlf =  
	CertainPlf.parseXML((XmlElement)fnEl.SelectSingleNode("scorePlf/plf"));
    }
    
    public string EventId { get { return eventId; } }
    public string Service { get { return service; } }
    public CertainPlfInfo CostPlf { get { return costPlf; } }
    public CertainPlfInfo ScorePlf { get { return scorePlf; } }
  }
}
