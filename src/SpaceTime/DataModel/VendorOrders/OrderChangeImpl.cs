/*
 * Remotable pairing of an old and a new order descriptor with a utility value. Each descriptor is
 * resolved to a stored order id through OrdersManagerImpl lookups: the old one among confirmed
 * orders, the new one among pending orders. An id, once found, is cached. Resolution is tried at
 * construction and retried on each Get call until it succeeds. The lease never expires.
 */
using System;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel.VendorOrders {
  public class OrderChangeImpl : MarshalByRefObject, OrderChange, IIdlEntity {

    /// <summary>
    /// Means no matching order has been found yet. It equals the -1 that the manager's Find methods
    /// return on no match.
    /// </summary>
    private static readonly long ID_UNKNOWN = -1;

    private double _utility;
    private OrderBase _oldOrder;
    private long _oldOrderId;
    private OrderBase _newOrder;
    private long _newOrderId;
    private OrdersManager _ordersManager;

    /// <summary>
    /// This constructor leaves both descriptors null, so the Get methods return null until the
    /// properties are set.
    /// </summary>
    public OrderChangeImpl(OrdersManager om) {
      _ordersManager = om;
      _utility = 0;
      _oldOrder = null;
      _oldOrderId = ID_UNKNOWN;
      _newOrder = null;
      _newOrderId = ID_UNKNOWN;
    }

    // remote objects have 'infinite' lifetime
    public override object InitializeLifetimeService() {
	return null;
    }

    public OrderChangeImpl(OrdersManager om, double utility, OrderBase oldOrder, OrderBase newOrder) {
      _ordersManager = om;
      _utility = utility;
      _oldOrder = oldOrder;
      _oldOrderId = ID_UNKNOWN;
      _newOrder = newOrder;
      _newOrderId = ID_UNKNOWN;
      // If the matching orders do not exist yet, GetOldOrder and GetNewOrder try again later.
      ConnectOldOrder();
      ConnectNewOrder();
    }
 
    public double Utility {
      get {return _utility;}
      set {_utility = value;}
    }
  
    public OrderBase OldOrder {
      get {return _oldOrder;}
      // Replacing the descriptor does not clear _oldOrderId, so once an id is cached, GetOldOrder
      // keeps using it.
      set {_oldOrder = value;}
    }

    public OrderBase NewOrder {
      get {return _newOrder;}
      set {_newOrder = value;}
    }
  
    public Order GetOldOrder() {
      if (_oldOrderId == ID_UNKNOWN)
	ConnectOldOrder();
      if (_oldOrderId != ID_UNKNOWN)
	return _ordersManager.GetConfirmedOrder(_oldOrderId);
      return null;
    }

    public Order GetNewOrder() {
      if (_newOrderId == ID_UNKNOWN)
	ConnectNewOrder();
      if (_newOrderId != ID_UNKNOWN)
	return _ordersManager.GetOrder(_newOrderId);
      return null;
    }

    private void ConnectOldOrder() {
      if (_oldOrder == null)
	_oldOrderId = ID_UNKNOWN;
      else {
	// The cast requires the manager to be an OrdersManagerImpl. A failed lookup leaves any earlier
	// id unchanged.
	long id = ((OrdersManagerImpl) _ordersManager).FindConfirmedOrderId(_oldOrder.EventId, _oldOrder.Service);
	if (id != -1)
	  _oldOrderId = id;
      }
    }

    private void ConnectNewOrder() {
      if (_newOrder == null)
	_newOrderId = ID_UNKNOWN;
      else {
	long id = ((OrdersManagerImpl) _ordersManager).FindOrderId(_newOrder.EventId, _newOrder.Service);
	if (id != -1)
	  _newOrderId = id;
      }
    }
       
  }
}
