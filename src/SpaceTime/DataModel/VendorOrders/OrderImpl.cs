/*
 * Serializable vendor order record. It holds event, service, quantity, vendor and item, cost, room
 * and time slot, plus an optional external id and URL. Values live in base-class fields and the
 * overridden properties read them. Public setters change the booking details, and internal setters
 * let OrdersManagerImpl assign the id, the external id and the derived flag.
 */
namespace SpaceTime.DataModel.VendorOrders {
  [System.Serializable]
  public class OrderImpl : Order {

    /// <summary>
    /// Does not set the id to -1 or null the external id and URL the way the full constructor does.
    /// </summary>
    public OrderImpl() {
    }

    public OrderImpl(string eventId, string service, int count, string vendorId, string itemId, int cost, string roomId, long startTime, int duration) {
      this.m__eventId = eventId;
      this.m__service = service;
      this.m__count = count;
      this.m__vendorId = vendorId;
      this.m__itemId = itemId;
      this.m__cost = cost;
      this.m__roomId = roomId;
      this.m__startTime = startTime;
      this.m__duration = duration;
      // -1 marks an order not yet stored. OrdersManagerImpl replaces it with a new UID in AddOrder
      // or AddConfirmedOrder.
      this.m__id = -1;
      m__externId = null;
      m__url = null;
      _isDerived = false;
    }

    public OrderImpl(string eventId, string service, int count, string vendorId, string itemId, int cost, string roomId, long startTime, int duration,
		     string externId, string URL) : this(eventId, service, count, vendorId, itemId, cost, roomId, startTime, duration) {
      m__externId = externId;
      m__url = URL;
    }

    /// <summary>
    /// OrdersManagerImpl.AddDerivedOrder sets this for orders that are created from a multiorder.
    /// </summary>
    internal bool IsDerived {
      get {return _isDerived;}
      set {_isDerived = value;}
    }

    public override string EventId {
      get {
	return m__eventId; 
      }
    }

    public override string Service {
      get {
	return m__service; 
      }
    }

    public override int Count {
      get {
	return m__count; 
      }
    }

    public override string VendorId {
      get {
	return m__vendorId; 
      }
    }

    public override string ItemId {
      get {
	return m__itemId; 
      }
    }

    public override int Cost {
      get {
	return m__cost; 
      }
    }

    public override string RoomId {
      get {
	return m__roomId; 
      }
    }

    public override long StartTime {
      get {
	return m__startTime; 
      }
    }

    public override int Duration {
      get {
	return m__duration; 
      }
    }

    public override string ExternalId {
      get {
	return m__externId;
      }
    }

    public override string URL {
      get {
	return m__url;
      }
    }

    public override long Id {
      get {
	return m__id;
      }
    }

    public void SetEventId(string value) {
      this.m__eventId = value;
    }

    public void SetService(string value) {
      this.m__service = value;
    }

    public void SetCount(int value) {
      this.m__count = value;
    }

    public void SetVendorId(string value) {
      this.m__vendorId = value;
    }

    public void SetItemId(string value) {
      this.m__itemId = value;
    }

    public void SetCost(int value) {
      this.m__cost = value;
    }

    public void SetRoomId(string value) {
      this.m__roomId = value;
    }

    public void SetStartTime(long value) {
      this.m__startTime = value;
    }

    public void SetDuration(int value) {
      this.m__duration = value;
    }

    /// <summary>
    /// AddDerivedOrder copies the multiorder's external id here, so derived orders share it.
    /// </summary>
    internal void SetExternalId(string externId) {
      m__externId = externId;
    }

    internal void SetURL(string URL) {
      m__url = URL;
    }

    /// <summary>
    /// Called on every add, so an order added again gets a new id. ConfirmAllOrders, for example,
    /// gives pending orders fresh ids when it moves them to the confirmed table.
    /// </summary>
    internal void SetId(long id) {
      m__id = id;
    }

    /// <summary>
    /// False unless AddDerivedOrder sets it.
    /// </summary>
    private bool _isDerived;
  }
}
