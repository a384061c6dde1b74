/*
 * Declares the serializable data shapes and the interfaces for vendors, items and event orders.
 * The abstract classes keep their values in protected fields behind read-only abstract properties,
 * so holders can read values but not set them. The interfaces let callers reach managers by index
 * or by id. An order is keyed by event id and service. OrdersManager groups pre-orders, pending
 * and confirmed orders, recommended placements, cancellations and modifications, and multiorders,
 * while VendorsManager answers item and cost questions, with costs carried as text.
 */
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
		/// <summary>
		/// Orders are looked up by this id through GetOrder and GetConfirmedOrder.
		/// </summary>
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
		/// <summary>
		/// Only 0 and 1 have a meaning, but the int itself is not restricted.
		/// </summary>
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
		/// <summary>
		/// Plain public fields, unlike the other shapes. The cost stays text here, as it does in
		/// Vendor.GetItemCost and VendorsManager.GetCost.
		/// </summary>
		public string itemId;
		public string cost;
	}

	public interface OrdersManager
	{
		/// <summary>
		/// Pre-orders are reached by index from 0 to PreOrdersCount() - 1, and orders by the ids
		/// from GetAllOrderIds.
		/// </summary>
		int PreOrdersCount();
		PreOrder PreOrderAt(int index);

		long[] GetAllOrderIds();
		Order GetOrder(long id);

		long[] GetAllConfirmedOrderIds();
		Order GetConfirmedOrder(long id);

		/// <summary>
		/// Placements, cancellations and modifications are each counted and indexed the same way.
		/// </summary>
		int PlacementsCount();
		OrderChange PlacementAt(int index);
		int CancellationsCount();
		OrderChange CancellationAt(int index);
		int ModificationsCount();
		OrderChange ModificationAt(int index);

		Multiorder GetMultiorder(long id);
		long[] GetAllMultiorderIds();
	}

	/// <summary>
	/// A recommended change from an old (confirmed) order to a new (pending) one.
	/// </summary>
	public interface OrderChange
	{
		double Utility { get; set; }
		/// <summary>
		/// OldOrder and NewOrder hold only the key, while GetOldOrder and GetNewOrder return whole
		/// orders.
		/// </summary>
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

		string EventId { get; set; }
		string VendorId { get; set; }
		int Cost { get; set; }
		string RoomId { get; set; }
		long StartTime { get; set; }
		int Duration { get; set; }
		string ExternalId { get; set; }
		string URL { get; set; }
		/// <summary>
		/// The property is read-only, so SetId is the only way to change the id.
		/// </summary>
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
		Tuple[] AllItemsAndCosts();
	}

	public interface VendorsManager
	{
		CertainPlf GetCostFunction();
		void SetCostFunction(CertainPlf costFunction);
		double GetCostFunctionWeight();
		int GetCostFunctionPriority();
		bool IsVendorListComplete();

		Vendor GetVendor(string id);
		Vendor GetVendorByStrippedName(string name);
		string[] GetAllVendorIds();
		string[] GetAllResourceItemIds();

		ResourceItem GetResourceItem(string id);

		string GetLowestCost(string itemId);

		int ResourceFunctionCount();
		ResourceFunction ResourceFunctionAt(int index);

		string[] GetItemsForService(string service);
		string GetCost(string vendorId, string itemId);
	}
}
