using System;

namespace SpaceTime.DataModel.VendorOrders
{
	/// <summary>
	/// The key of an order: event id and service.
	/// </summary>
	[Serializable]
	public abstract class OrderBase
	{
		protected string m__eventId;
		protected string m__service;

		public abstract string EventId { get; }
		public abstract string Service { get; }
	}

	[Serializable]
	public abstract class Order
	{
		protected string m__eventId;
		protected string m__service;
		protected int m__count;
		protected string m__vendorId;
		protected string m__itemId;
		protected int m__cost;
		protected string m__roomId;
		protected long m__startTime;
		protected int m__duration;
		protected string m__externId;
		protected string m__url;
		protected long m__id;

		public abstract string EventId { get; }
		public abstract string Service { get; }
		public abstract int Count { get; }
		public abstract string VendorId { get; }
		public abstract string ItemId { get; }
		public abstract int Cost { get; }
		public abstract string RoomId { get; }
		public abstract long StartTime { get; }
		public abstract int Duration { get; }
		public abstract string ExternalId { get; }
		public abstract string URL { get; }
		public abstract long Id { get; }
	}

	[Serializable]
	public abstract class PreOrder
	{
		protected string m__eventId;
		protected string m__service;
		protected int m__count;

		public abstract string EventId { get; }
		public abstract string Service { get; }
		public abstract int Count { get; }
	}

	/// <summary>
	/// The score and cost functions of one service of an event.
	/// </summary>
	[Serializable]
	public abstract class ResourceFunction
	{
		protected string m__eventId;
		protected string m__service;
		protected CertainPlf m__scorePlf;
		protected CertainPlf m__costPlf;

		public abstract string EventId { get; }
		public abstract string Service { get; }
		public abstract CertainPlf ScorePlf { get; }
		public abstract CertainPlf CostPlf { get; }
	}

	/// <summary>
	/// An item that vendors sell, with the services it supports. CostType 0 is per item-hour,
	/// 1 is per item.
	/// </summary>
	[Serializable]
	public abstract class ResourceItem
	{
		protected string m__id;
		protected string m__name;
		protected int m__costType;
		protected string[] m__services;

		public abstract string Id { get; }
		public abstract string Name { get; }
		public abstract int CostType { get; }
		public abstract int ServicesCount();
		public abstract string ServiceAt(int index);
	}

	/// <summary>
	/// An item id with a vendor's cost for it, as text.
	/// </summary>
	[Serializable]
	public abstract class Tuple
	{
		public string itemId;
		public string cost;
	}

	public interface OrdersManager
	{
		void AddPreOrder(PreOrder po);
		int PreOrdersCount();
		PreOrder PreOrderAt(int index);
		void ClearPreOrders();

		long AddOrder(Order o);
		void ClearOrders();
		long[] GetAllOrderIds();
		Order GetOrder(long id);

		void ClearConfirmedOrders();
		long AddDerivedOrder(Order o, long multiorderId);
		long AddConfirmedOrder(Order o);
		void ConfirmAllOrders();
		void RemoveConfirmedOrderByExternalId(string id);
		long[] GetAllConfirmedOrderIds();
		Order GetConfirmedOrder(long id);
		long[] GetIdByExternalId(string id);

		void ClearOrderChanges();
		void AddPlacement(OrderChange oc);
		int PlacementsCount();
		OrderChange PlacementAt(int index);
		void AddCancellation(OrderChange oc);
		int CancellationsCount();
		OrderChange CancellationAt(int index);
		void AddModification(OrderChange oc);
		int ModificationsCount();
		OrderChange ModificationAt(int index);
		OrderChange CreateOrderChange(double utility, OrderBase oldOrder, OrderBase newOrder);

		Multiorder GetMultiorder(long id);
		void RemoveMultiorder(long id);
		long[] GetAllMultiorderIds();
		Multiorder CreateMultiorder(string eventId, string vendorId, int cost, string roomId, long startTime, int duration, string externId, string URL);
		void AddMultiorder(Multiorder mo);
	}

	/// <summary>
	/// A recommended change from an old (confirmed) order to a new (pending) one.
	/// </summary>
	public interface OrderChange
	{
		double Utility { get; set; }
		OrderBase OldOrder { get; set; }
		OrderBase NewOrder { get; set; }
		Order GetOldOrder();
		Order GetNewOrder();
	}

	public interface Multiorder
	{
		int Size();
		MultiorderUnit GetUnitAt(int index);
		void AddUnit(MultiorderUnit unit);
		void AddUnit2(string service, string itemId, int itemCount);

		string EventId { get; set; }
		string VendorId { get; set; }
		int Cost { get; set; }
		string RoomId { get; set; }
		long StartTime { get; set; }
		int Duration { get; set; }
		string ExternalId { get; set; }
		string URL { get; set; }
		long Id { get; }
		void SetId(long id);
	}

	public interface MultiorderUnit
	{
		string Service { get; set; }
		string ItemId { get; set; }
		int ItemCount { get; set; }
	}

	public interface Vendor
	{
		string Id { get; }
		string Label { get; }
		string GetItemCost(string itemId);
		bool SetItemCost(string itemId, string cost);
		bool AddItem(string itemId, string cost);
		Tuple[] AllItemsAndCosts();
	}

	public interface VendorsManager
	{
		CertainPlf GetCostFunction();
		void SetCostFunction(CertainPlf costFunction);
		double GetCostFunctionWeight();
		int GetCostFunctionPriority();
		void SetCostFunctionPriority(int costFunctionPriority);
		bool IsVendorListComplete();

		string AddVendor(string id, string label, string[] items, string[] costs);
		Vendor GetVendor(string id);
		Vendor GetVendorByStrippedName(string name);
		string[] GetAllVendorIds();
		string[] GetAllResourceItemIds();
		void RemoveVendorById(string id);
		void RemoveVendorByStrippedName(string name);

		void AddResourceItem(ResourceItem item);
		ResourceItem GetResourceItem(string id);
		DMEnumerator GetResourceItemsEnum();

		string GetLowestCost(string itemId);
		bool SetLowestCost(string itemId, string cost);

		void AddResourceFunction(ResourceFunction fn);
		int ResourceFunctionCount();
		void ClearResourceFunctions();
		ResourceFunction ResourceFunctionAt(int index);

		string[] GetItemsForService(string service);
		string GetCost(string vendorId, string itemId);
	}
}
