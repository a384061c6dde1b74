/*
 * Serializable order key made of an event id and a service name. They are stored in base-class
 * fields and exposed read-only through the overridden properties, which OrderChangeImpl uses to
 * look up stored orders.
 */
namespace SpaceTime.DataModel.VendorOrders {
  [System.Serializable]
  public class OrderBaseImpl : OrderBase {
    public OrderBaseImpl() : base() {}
    public OrderBaseImpl(string eventId, string service) : this() { 
      this.m__eventId = eventId;
      this.m__service = service;
    }

    public override string EventId {
      get {return this.m__eventId;}
    }

    public override string Service {
      get {return this.m__service;}
    }
  }
}
