using System;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel 
{
	/// <summary>
	/// The remote entry point to the world state: nodes, property definitions, parameters and the
	/// vendor and order managers.
	/// </summary>
	public interface SpaceTimeDataAdapter
	{
		SpaceTimeNode GetNodeById(string id);
		DMArrayList GetRooms();
		DMArrayList GetRequests();
		DMArrayList GetLeafNodesById(string id);

		int PdefCount();
		SpaceTimeNodePropertyDef PdefAt(int index);
		int EpdefCount();
		SpaceTimeNodePropertyDef EpdefAt(int index);

		SpaceTimeProperty CreateProperty(string propertyType);
		string GetAssociatedPropertyName(string propertyName);

		string WorkingPath { get; }
		Parameters GetParameters();
		SpaceTime.DataModel.VendorOrders.VendorsManager GetVendorsManager();
		SpaceTime.DataModel.VendorOrders.OrdersManager GetOrdersManager();

		void AddGlobalChangeListener(ChangeListener listener);

		void ApplyDefaultRulesToNode(SpaceTimeNode node);
		void LoadRoomDefaultRules(string fileName);
		void LoadEventDefaultRules(string fileName);
		void SetBumpingPenaltyFunction(CertainPlf plf);
	}

	/// <summary>
	/// A node of the world state tree. Properties not found locally are looked up in the parent
	/// chain.
	/// </summary>
	public interface SpaceTimeNode
	{
		string Name { get; }
		SpaceTimeNode Parent { get; }
		SpaceTimeEdge ParentEdge { get; set; }

		SpaceTimeDataAdapter GetAdapter();
		string GetDisplayName();
		bool IsA(string name);

		void AddChild(SpaceTimeNode child);
		int GetChildrenCount();
		SpaceTimeNode GetChild(int index);

		DMArrayList GetPropertyNames();
		SpaceTimeProperty GetProperty(string name);
		void AddProperty(SpaceTimeProperty property);
		void ApplyDefaultRules();

		SpaceTimeEdge GetEdge(string edgeType);

		void FlushAllScores();
	}

	/// <summary>
	/// An outgoing edge of a node; Target is the name of the target node.
	/// </summary>
	public interface SpaceTimeEdge
	{
		string Type { get; set; }
		string Target { get; set; }

		void AddProperty(SpaceTimeProperty property);
		int GetPropertyCount();
		SpaceTimeProperty GetPropertyAt(int index);
		SpaceTimeProperty GetProperty(string type);
	}

	/// <summary>
	/// A typed property of a node or an edge, with its priority, default flag and definition data.
	/// </summary>
	public interface SpaceTimeProperty
	{
		SpaceTimeNode OwnerNode { get; set; }
		string PropertyType { get; set; }
		int Priority { get; set; }
		bool IsDefault { get; set; }

		int DataType { get; }
		int StoredDataType { get; }
		int IntValue { get; }
		int MoneyValue { get; }
		string StringValue { get; }

		void SetIntValue(int value);
		void SetMoneyValue(int value);
		void SetStringValue(string value);
		void SetUncertaintyData(UncertaintyDistributionData uncertaintyData);
		void SetCertainPlf(CertainPlf certainPlf, int dataType);
		void SetYUncertainPlf(YUncertainPlf yUncertainPlf);
		void SetUncertainPlf(UncertainPlf uncertainPlf);

		UncertaintyDistributionData GetUncertaintyData();
		CertainPlf GetCertainPlf();
		PropertyValue GetValue();
		PropertyValue GetOriginalValue();
	}

	/// <summary>
	/// The stored value of a property. Each setter also sets StoredDataType.
	/// </summary>
	public interface PropertyValue
	{
		int IntValue { get; set; }
		int MoneyValue { get; set; }
		string StringValue { get; set; }
		CertainPlf CertainPlf { get; set; }
		YUncertainPlf YUncertainPlf { get; set; }
		UncertainPlf UncertainPlf { get; set; }
		UncertaintyDistributionData UncertaintyData { get; set; }
		int StoredDataType { get; }
		bool ContainsValue { get; }
	}

	/// <summary>
	/// Named parameters read from db/params.txt, with typed getters.
	/// </summary>
	public interface Parameters
	{
		bool debugModeOn { get; }
		string defaultRules { get; }
		int inheritedPriorityVal { get; }
		bool defaultLearner { get; }
		int defaultRuleGranularity { get; }
		string vendorUrl { get; }
		int maxPriority { get; }
		bool vendorElicitor { get; }
		int backupFreq { get; }
		int backupDelay { get; }
		bool serviceTypeElicitor { get; }
		string autoOrdering { get; }
		int maxList { get; }
	}

	public interface SpaceTimeNodePropertyDef
	{
		string Id { get; }
		string Type { get; }
		string Label { get; }
		string Category { get; }
		bool IsHidden { get; }
		string IsEditable { get; }
		string ServiceCategory { get; }
		string[] GetAllowedValues();
		bool IsAllowedValue(string val);
	}

	public interface SpaceTimeNodeAssociation
	{
		string Prop { get; }
		string RequestWeight { get; }
		string RequestPref { get; }
		string AssocType { get; }
	}

	public interface SpaceTimeEvent
	{
	}

	/// <summary>
	/// Room requests from the data model to the scheduler, and the reservations it sends back.
	/// </summary>
	public interface RoomRequestor
	{
	}

	public interface DMArrayList
	{
		int Count();
		object GetAt(int index);
		DMEnumerator GetEnumerator();
	}

	public interface DMEnumerator
	{
		bool MoveNext();
		object Current();
	}

	public interface DMHashTable
	{
		void Add(object key, object val);
	}

	/// <summary>
	/// Receives world state change notifications from the data adapter.
	/// </summary>
	public interface ChangeListener
	{
		void WorldStateNodeChanged(SpaceTimeNode node, NodeChangeSummary summary);
		void WorldStateGlobalScoreUpdated(double score);
		void WorldStateNodeScoreUpdated(string nodeId, double score);
	}

	/// <summary>
	/// Codes used by RoomRequestorImpl. CERTAIN_INT and CERTAIN_MONEY match the DATATYPE codes;
	/// CERTAIN_STRING, CERTAIN_PLF and CERTAIN_PDF match the STOREDDATA codes (CERTAIN_PLF is also
	/// DATATYPE_PLFINT).
	/// </summary>
	public static class CertainDataType
	{
		public const int CERTAIN_INT = 0;
		public const int CERTAIN_STRING = 2;
		public const int CERTAIN_PLF = 3;
		public const int CERTAIN_PDF = 4;
		public const int CERTAIN_MONEY = 6;
	}

	/// <summary>
	/// A piecewise linear function, stored as x0,y0,x1,y1,...
	/// </summary>
	[Serializable]
	public abstract class CertainPlf
	{
		protected double[] m__data;

		public abstract void AddPoint(double x, double y);
		public abstract int Size();
		public abstract double GetX(int index);
		public abstract double GetY(int index);
		public abstract double GetMaxY();
		public abstract Tuple GetMax();
		public abstract double GetYatX(double x);
	}

	/// <summary>
	/// A piecewise linear function whose y values are uncertainty distributions.
	/// </summary>
	[Serializable]
	public abstract class YUncertainPlf
	{
		protected double[] m__xPoints;
		protected UncertaintyDistributionData[] m__yPuds;

		public abstract int Size();
		public abstract double GetX(int index);
		public abstract UncertaintyDistributionData GetY(int index);
	}

	/// <summary>
	/// A distribution over YUncertainPlfs; the probability at index i belongs to the function at i.
	/// </summary>
	[Serializable]
	public abstract class UncertainPlf
	{
		protected float[] m__probs;
		protected YUncertainPlf[] m__plfs;

		public abstract int Size();
		public abstract YUncertainPlf GetItem(int index);
		public abstract float GetItemProb(int index);
	}

	[Serializable]
	public abstract class UncertaintyDistributionData
	{
		protected Item[] m__items;

		public abstract bool IsSingular();
		public abstract int Size();
		public abstract Item GetItem(int index);
		public abstract string GetRangeString();
		public abstract float GetAverage();
		public abstract float GetMin();
		public abstract float GetMax();
	}

	/// <summary>
	/// One piece of an uncertainty distribution: a range or a nominal value with its probability.
	/// </summary>
	[Serializable]
	public abstract class Item
	{
		protected float m__uncertainty;
		protected string m__low;
		protected string m__high;
		protected string m__nominal;

		public abstract float Uncertainty { get; }
		public abstract string Low { get; }
		public abstract string High { get; }
		public abstract string Nominal { get; }
	}

	[Serializable]
	public abstract class TimeSlot
	{
		protected int m__sCost;
		protected int m__fCost;
		protected double m__prob;
		protected long m__start;
		protected string m__room;

		public abstract int sCost { get; }
		public abstract int fCost { get; }
		public abstract double Probability { get; }
		public abstract long Start { get; }
	}

	[Serializable]
	public abstract class RoomRequest
	{
		protected string m__eventId;
		protected int m__capacity_high;
		protected int m__capacity_low;
		protected string m__configuration;
		protected int m__duration;
		protected double m__gain;
		protected CertainPlf m__startPref;
	}

	[Serializable]
	public abstract class RoomReservation
	{
		protected double m__startTime;
		protected double m__endTime;
		protected string m__roomId;
		protected string[] m__propNames;
		protected double[] m__propValues;

		public abstract double StartTime { get; }
		public abstract double EndTime { get; }
		public abstract string RoomId { get; }
		public abstract int PropertiesCount();
		public abstract string PropertyNameAt(int index);
		public abstract double PropertyValueAt(int index);
	}

	/// <summary>
	/// One change of an edge or a property, by source id and change type.
	/// </summary>
	[Serializable]
	public abstract class Change
	{
		public string _sourceId;
		public int _changeType;
	}

	/// <summary>
	/// The edge and property changes of a node. An array is null when it has no changes.
	/// </summary>
	[Serializable]
	public abstract class NodeChangeSummary
	{
		public Change[] _edgesChanged;
		public Change[] _propertiesChanged;
	}

	/// <summary>
	/// A point (xVal, yVal) of a CertainPlf.
	/// </summary>
	[Serializable]
	public abstract class Tuple
	{
		public double xVal;
		public double yVal;
	}
}
