/*
 * Keeps the vendor-order state for a data adapter: pre-orders, pending orders, confirmed orders,
 * multiorders, and lists of proposed placements, cancellations and modifications. Pending orders,
 * confirmed orders and multiorders are keyed by ids from UIDFactory. Mutations call
 * OrdersDataChanged, which flags the adapter for backup only after InitializationFinished has run.
 * Changes to confirmed orders or multiorders also recompute the conference node's vendors-cost
 * property and the adapter's total cost. Confirming an order runs a repair step on the adapter,
 * and adding a multiorder repairs it and converts it to simple orders.
 */
using System;
using System.Collections;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel.VendorOrders {
  public class OrdersManagerImpl : MarshalByRefObject, OrdersManager, IIdlEntity {

    // remote objects have 'infinite' lifetime
    public override object InitializeLifetimeService() {
	return null;
    }

    private static readonly string PROP_CURRENT_VENDORS_COST = "currentVendorsCost";
    /// <summary>
    /// The constructor needs this node to exist already, because UpdateCurrentVendorsCost reads a
    /// property from it.
    /// </summary>
    private static readonly string CONFERENCE_NODE = "grass";
    
    private SpaceTimeDataAdapter _dAdapt;

    /// <summary>
    /// Stays false until InitializationFinished, so building up the initial state does not request
    /// a backup.
    /// </summary>
    private bool _ordersDataLoaded;

    private ArrayList _preOrders;
    private Hashtable _orders;
    private Hashtable _confirmedOrders;
    private ArrayList _orderPlacements;
    private ArrayList _orderCancellations;
    private ArrayList _orderModifications;
    private Hashtable _multiorders;
    

    public OrdersManagerImpl(SpaceTimeDataAdapter dAdapt) {
      _dAdapt = dAdapt;
      _ordersDataLoaded = false;
      _preOrders = new ArrayList();
      _orders = new Hashtable();
      _confirmedOrders = new Hashtable();
      _orderPlacements = new ArrayList();
      _orderCancellations = new ArrayList();
      _orderModifications = new ArrayList();
      _multiorders = new Hashtable();

      // Confirmed orders are empty at this point, so this writes a cost of 0, creating the
      // property if it is absent.
      UpdateCurrentVendorsCost();
      ((SpaceTimeDataAdapterImpl) _dAdapt).UpdateCurrentTotalCost();

    }

    internal void InitializationFinished() {
      _ordersDataLoaded = true;
    }

    /// <summary>
    /// Only confirmed orders count. Multiorders add cost only through their derived orders, which
    /// are stored as confirmed orders.
    /// </summary>
    internal int CalculateTotalCost() {
      int total = 0;
      foreach (Order o in _confirmedOrders.Values)
	total += o.Cost;
      return total;
    }

    private void UpdateCurrentVendorsCost() {
      SpaceTimeNode conferenceNode = _dAdapt.GetNodeById(CONFERENCE_NODE);
      SpaceTimeProperty currVendorsCost = conferenceNode.GetProperty(PROP_CURRENT_VENDORS_COST);
      int cost = CalculateTotalCost();
      // An existing property is updated in place. Otherwise one is created once and marked
      // derived.
      if (currVendorsCost != null)
	currVendorsCost.SetMoneyValue(cost);
      else 
	AddCostProperty(conferenceNode, cost, PROP_CURRENT_VENDORS_COST);

    }

    private void AddCostProperty(SpaceTimeNode node, int cost, string propName) {
      SpaceTimeProperty p = node.GetAdapter().CreateProperty(propName);
      p.SetMoneyValue(cost);
      ((SpaceTimePropertyImpl) p).IsDerived = true;
      node.AddProperty(p);
    }


    public void AddPreOrder(PreOrder po) {
      _preOrders.Add(po);
      OrdersDataChanged();
    }

    public int PreOrdersCount() {
      return _preOrders.Count;
    }

    public PreOrder PreOrderAt(int index) {
      return (PreOrder) _preOrders[index];
    }

    public void ClearPreOrders() {
      _preOrders.Clear();
      OrdersDataChanged();
    }

    public long AddOrder (Order o) {
      // The order must be an OrderImpl for the cast. Hashtable.Add throws if the id is already
      // present.
      long id = UIDFactory.GetInstance().NewUID();
      ((OrderImpl) o).SetId(id);
      _orders.Add(id, o);
      OrdersDataChanged();
      return id;
    }


    public void ClearOrders() {
      _orders.Clear();
      OrdersDataChanged();
    }

    public void ClearConfirmedOrders() {
      _confirmedOrders.Clear();
      _multiorders.Clear();
      OrdersDataChanged();
      UpdateCurrentVendorsCost();
      ((SpaceTimeDataAdapterImpl) _dAdapt).UpdateCurrentTotalCost();
    }


    /// <summary>
    /// The order is confirmed, with repair and cost update, before it is linked. If multiorderId is
    /// unknown, m is null and the call throws after the order is already confirmed.
    /// </summary>
    public long AddDerivedOrder (Order o, long multiorderId) {
      ((OrderImpl) o).IsDerived = true;
      long derivedOrderId = AddConfirmedOrder(o);
      Multiorder m = GetMultiorder(multiorderId);
      ((MultiorderImpl) m).AddDerivedOrder(derivedOrderId);
      ((OrderImpl) o).SetExternalId(m.ExternalId);
      return derivedOrderId;
    }

    public long[] GetAllOrderIds() {
      long[] ids = new long[_orders.Count];
      int i = 0;
      foreach (long k in _orders.Keys) {
	ids[i] = k;
	i++;
      }
      return ids;
    }

    public Order GetOrder(long id) {
      return (Order) _orders[id];
    }




    public long AddConfirmedOrder (Order o) {
      long id = UIDFactory.GetInstance().NewUID();
      ((OrderImpl) o).SetId(id);
      _confirmedOrders.Add(id, o);
      OrdersDataChanged();
      // Repair runs after the order is in the table and before the costs are recalculated.
      SpaceTimeMain.SimpleRepair.repairSimple((SpaceTimeDataAdapterImpl)_dAdapt, false, id);
      
      UpdateCurrentVendorsCost();
      ((SpaceTimeDataAdapterImpl) _dAdapt).UpdateCurrentTotalCost();
      return id;
    }
  
    /// <summary>
    /// Previous confirmed orders and multiorders are discarded first. Pending orders receive fresh
    /// ids when confirmed, so ids from GetAllOrderIds and any cached OrderChangeImpl new-order ids
    /// no longer match after ClearOrders.
    /// </summary>
    public void ConfirmAllOrders() {
      ClearConfirmedOrders();
      long[] ids = GetAllOrderIds();
      for (int i=0; i<ids.Length; i++)
	AddConfirmedOrder (GetOrder(ids[i]));
      ClearOrders();
    }

    /// <summary>
    /// Multiorders are checked first, and only the first match of either kind is removed. Removing
    /// during the second foreach is followed at once by return, so the enumeration never continues
    /// after the change.
    /// </summary>
    public void RemoveConfirmedOrderByExternalId(string id) {
      if (id == null)
	return;
      foreach (Multiorder m in _multiorders.Values) 
	if (id.Equals(m.ExternalId)) {
	  RemoveMultiorder(m.Id);
	  return;
	}
      foreach (Order o in _confirmedOrders.Values) 
	if (id.Equals(o.ExternalId)) {
	  _confirmedOrders.Remove(o.Id);
	  OrdersDataChanged();
	  UpdateCurrentVendorsCost();
	  ((SpaceTimeDataAdapterImpl) _dAdapt).UpdateCurrentTotalCost();
	  return;
	}
    }

    public long[] GetAllConfirmedOrderIds() {
      long[] ids = new long[_confirmedOrders.Count];
      int i = 0;
      foreach (long k in _confirmedOrders.Keys) {
	ids[i] = k;
	i++;
      }
      return ids;
    }

    public Order GetConfirmedOrder(long id) {
      return (Order) _confirmedOrders[id];
    }

    public long[] GetIdByExternalId(string id) {
      if (id == null)
	return null;
      ArrayList result = new ArrayList();
      foreach (Order o in _confirmedOrders.Values) 
	if (id.Equals(o.ExternalId))
	  result.Add(o.Id);
      
      // Returns null rather than an empty array when nothing matches.
      if (result.Count == 0)
	return null;

      long[] resArr = new long[result.Count];
      for (int i = 0; i < result.Count; i++)
	resArr[i] = (long)result[i];
      
      return resArr;
    }
    

    public void ClearOrderChanges() {
      _orderPlacements.Clear();
      _orderCancellations.Clear();
      _orderModifications.Clear();
      OrdersDataChanged();
    }

    public void AddPlacement(OrderChange oc) {
      _orderPlacements.Add(oc);
      OrdersDataChanged();
    }

    public int PlacementsCount() {
      return _orderPlacements.Count;
    }

    public OrderChange PlacementAt(int index) {
      return (OrderChange) _orderPlacements[index];
    }

    public void AddCancellation(OrderChange oc) {
      _orderCancellations.Add(oc);
      OrdersDataChanged();
    }

    public int CancellationsCount() {
      return _orderCancellations.Count;
    }

    public OrderChange CancellationAt(int index) {
      return (OrderChange) _orderCancellations[index];
    }

    public void AddModification(OrderChange oc) {
      _orderModifications.Add(oc);
      OrdersDataChanged();
    }

    public int ModificationsCount() {
      return _orderModifications.Count;
    }

    public OrderChange ModificationAt(int index) {
      return (OrderChange) _orderModifications[index];
    }


    public Multiorder GetMultiorder(long id) {
      return (Multiorder) _multiorders[id];
    }

    public void RemoveMultiorder(long id) {
      Multiorder m = GetMultiorder(id);
      if (m == null)
	return;
      // Derived ids are boxed longs, so they match the long keys by value. Removing an id that is
      // already gone does nothing.
      System.Collections.IEnumerator e = ((MultiorderImpl) m).DerivedOrders();
      while(e.MoveNext())
	_confirmedOrders.Remove(e.Current);
      _multiorders.Remove(id);
      OrdersDataChanged();
      UpdateCurrentVendorsCost();
      ((SpaceTimeDataAdapterImpl) _dAdapt).UpdateCurrentTotalCost();
    }

    public long[] GetAllMultiorderIds() {
      long[] ids = new long[_multiorders.Count];
      int i = 0;
      foreach (long k in _multiorders.Keys) {
	ids[i] = k;
	i++;
      }
      return ids;
    }
    
    public Multiorder CreateMultiorder(string eventId, string vendorId, 
     int cost, string roomId, long startTime, int duration, string externId, string URL) {
      Multiorder m = new MultiorderImpl(eventId, vendorId,
					cost, roomId, startTime, duration, externId, URL);
      return m;
    }

    public void AddMultiorder(Multiorder mo) {
      // The same UIDFactory supplies order ids, so a multiorder id can be passed to the repair
      // step alongside order ids.
      long id = UIDFactory.GetInstance().NewUID();
      try {
	// A SetId failure is only printed, and the multiorder is still stored under the new id.
	mo.SetId(id);
      } catch (Exception ex) {
	Console.WriteLine(ex.StackTrace);
      }
      _multiorders.Add(id, mo);
      OrdersDataChanged();

      // Repair runs before conversion. An exception from either is printed, and the multiorder
      // stays stored.
      try {
	SpaceTimeMain.MultiToSimpleOrder.repairMulti((SpaceTimeDataAdapterImpl)_dAdapt, false, id);
	SpaceTimeMain.MultiToSimpleOrder.convertToSimple((SpaceTimeDataAdapterImpl) _dAdapt, id);
      } catch (Exception ex) {
	Console.WriteLine(ex.ToString());
      }

    }

    /// <summary>
    /// The new OrderChangeImpl tries at once to resolve both descriptors against this manager.
    /// </summary>
    public OrderChange CreateOrderChange(double utility, OrderBase oldOrder, OrderBase newOrder) {
      return new OrderChangeImpl(this,  utility, oldOrder, newOrder);
    }

    /// <summary>
    /// Linear scan. When several confirmed orders share event and service, the first one in
    /// Hashtable order wins.
    /// </summary>
    internal long FindConfirmedOrderId(string eventId, string service) {
      if (eventId == null || service == null)
	return -1;
      foreach (Order o in _confirmedOrders.Values) {
	if (eventId.Equals(o.EventId) && service.Equals(o.Service))
	  return o.Id;
      }
      return -1;
    }


    internal long FindOrderId(string eventId, string service) {
      if (eventId == null || service == null)
	return -1;
      foreach (Order o in _orders.Values) {
	if (eventId.Equals(o.EventId) && service.Equals(o.Service))
	  return o.Id;
      }
      return -1;
    }


    /// <summary>
    /// Only sets the adapter's flag; nothing is written here.
    /// </summary>
    private void OrdersDataChanged() {
      if (_ordersDataLoaded)
	((SpaceTimeDataAdapterImpl) _dAdapt).BackupRequired = true;
    }


  }
}
