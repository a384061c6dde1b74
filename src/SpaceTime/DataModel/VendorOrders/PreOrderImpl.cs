/*
 * A serializable PreOrder: the constructor stores the event id, service and count in inherited
 * fields, and read-only overrides expose them; without arguments they keep their defaults.
 */
using System;

namespace SpaceTime.DataModel.VendorOrders
{
  [Serializable]
  public class PreOrderImpl : PreOrder
  {
    public PreOrderImpl() {
    }

    public PreOrderImpl(String eventId, String service, int count) {
      m__eventId = eventId;
      m__service = service;
      m__count = count;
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

    public override int Count
    {
      get
      {
	return m__count;
      }
    }
  }
}
