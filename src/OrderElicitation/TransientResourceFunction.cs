/*
 * Stores an event id, a service name and score and cost CertainPlfInfo values handed in by the
 * caller, exposing them only through read-only properties; it holds the same four values that
 * ResourceFunction reads from XML.
 */
namespace OrderElicitation
{
  public class TransientResourceFunction : ResourceFunctionInfo
  {
    private CertainPlfInfo scorePlf;
    private CertainPlfInfo costPlf;
    private string eventId;
    private string service;
    
    public TransientResourceFunction(string eventId, string service,
      CertainPlfInfo scorePlf, CertainPlfInfo costPlf)
    {
      this.eventId = eventId;
      this.service = service;
      this.scorePlf = scorePlf;
      this.costPlf = costPlf;
    }
    
    public CertainPlfInfo ScorePlf { get { return scorePlf; } }
    public CertainPlfInfo CostPlf { get { return costPlf; } }
    public string EventId { get { return eventId; } }
    public string Service { get { return service; } }
    
  }
}
