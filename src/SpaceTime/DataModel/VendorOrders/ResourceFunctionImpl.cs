/*
 * Implements ResourceFunction as a serializable record that pairs an event and a service with a
 * score curve and a cost curve; the four-argument constructor fills the fields and each overriding
 * property returns its field unchanged.
 */
using System;

namespace SpaceTime.DataModel.VendorOrders
{
  [Serializable]
  public class ResourceFunctionImpl : ResourceFunction
  {

    /// <summary>
    /// Assigns no fields, so every property returns the fields' initial values.
    /// </summary>
    public ResourceFunctionImpl() {
    }

    /// <summary>
    /// Holds an event's service with its score and cost curves as given.
    /// </summary>
    public ResourceFunctionImpl(String eventId, String service, CertainPlf scorePlf, CertainPlf costPlf) {
      m__eventId = eventId;
      m__service = service;
      m__scorePlf = scorePlf;
      m__costPlf = costPlf;
    }

    public override string EventId
    {
      get
      {
        return m__eventId;
      }
    }

    public override string Service
    {
      get
      {
        return m__service;
      }
    }

    public override CertainPlf ScorePlf
    {
      get
      {
        return m__scorePlf;
      }
    }

    public override CertainPlf CostPlf
    {
      get
      {
        return m__costPlf;
      }
    }
  }
}
