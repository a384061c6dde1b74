using System;
namespace SpaceTime.DataModel;

using Ch.Elca.Iiop.Idl;


using ArrayList = System.Collections.ArrayList;


/**
 * The object used to represent nodes in spacetimedb
 */
public class SpaceTimeNodeImpl : MarshalByRefObject, SpaceTimeNode, IIdlEntity
{
	/// <summary>
	/// UNKNOWN_CHANGE records a whole-node change; DONT_WRITE_HISTORY notifies without recording
	/// anything.
	/// </summary>
	internal const int UNKNOWN_CHANGE = -1;
	internal const int DONT_WRITE_HISTORY = 0;
	internal const int EDGE_ADDED = 1;
	internal const int EDGE_REMOVED = 2;
	internal const int EDGE_MODIFIED = 3;
	internal const int PROPERTY_ADDED = 4;
	internal const int PROPERTY_REMOVED = 5;
	internal const int PROPERTY_MODIFIED = 6;

	private static readonly int NOSUPPRESS = 0;

	private SpaceTimeDataAdapter _dataAdapter;
	private SpaceTimeDataAdapterImpl _dataAdapterImpl;
	private string _name;
	private bool _active;
	private bool _activeAttrAbsent;
	private bool _defaultRulesAllowed;
	private ArrayList _children;
	private ArrayList _properties;
	private ArrayList _edges;
	/// <summary>
	/// Kept sorted by Start with unique starts; see UpdateTimeSlot.
	/// </summary>
	private ArrayList _timeSlots; // used for stuff like activeness determination for room nodes
	private SpaceTimeNodeImpl _parent;
	private SpaceTimeEdge _parentEdge;
	private double _score;
	private string _shownInGUI;
	private NodeChangeHistory _changeHistory;

	/* This variable is used to update only one relation instead of all relations when a batch update is used.
	see NotifyChange for details */
	public int _suppressUpdateDepth;
	public bool _updatePending; // Set to true if changes occur while updates are suppressed

	// This member is set to true when a core attribute is set. This indicates that the optional hint node
	// update flag should be set for this node or its parent chain, whenever changes occur which do not specify the
	// the opt hint requirement
	public bool _optHintPending;

	/// <summary>This score is returned for nodes which are completely infeasible</summary>
	public static readonly float	SCOREINFEASIBLE	= -6.0f;
	/// <summary>This score is returned for nodes that have not been scored yet.</summary>
	public static readonly float	 UNSCORED		= -100.0f;
	/// <summary>This score is returned for nodes that have beed submitted for scoring </summary>
	public static readonly float	 SCOREPENDING		= -101.0f;

	/**
	 * Creates a new SpaceTimeNodeImpl object with the specified node name.
	 * @param nodeName The name of this node
	 * @param active Is this node active
	 */
	public SpaceTimeNodeImpl(SpaceTimeDataAdapter dataAdapter, String nodeName, bool active)
	{
		_children = new ArrayList();
		_properties = new ArrayList();
		_edges = new ArrayList();
		_timeSlots = new ArrayList();
		_dataAdapter = dataAdapter;
		_dataAdapterImpl = dataAdapter as SpaceTimeDataAdapterImpl;
		_name = nodeName;
		_active = active;
		_activeAttrAbsent = false;
		_defaultRulesAllowed = false;
		_parent = null;
		_score = UNSCORED;
		_suppressUpdateDepth = NOSUPPRESS;
		_optHintPending = false;
		_changeHistory = new NodeChangeHistory(nodeName);
	}

	public SpaceTimeNodeImpl(SpaceTimeDataAdapter dataAdapter, String nodeName)
		: this(dataAdapter, nodeName, true)
	{
		// Marks that active was defaulted to true rather than given; setting Active clears this.
		_activeAttrAbsent = true;
	}

	/**
	 * Returns an object that should be notified by .NET if the object should be
	 * deleted. We are saying that the object should never be collected by
	 * non-existing .NET garbage collector. Each .NET server such as this server
	 * object running within a .NET server is expected to manage it's own
	 * lifetime.
	 */
	public override object InitializeLifetimeService()
	{
		return null;
	}


	/**
	* For rooms, calculates the max capacity for a room by looking at its
	* classroom, ushape, theater, square capacity etc with the minimum as
	* startPoints and taking the max.
	* The newly calculated maxCapacity is installed as a property value in the node
	*/
	public void CalcMaxCapacity()
	{
		if (!IsA("room"))
			return;

		bool installedDerivedMax = false;
		// Lookup includes ancestors, so the found property may belong to a parent.
		SpaceTimeProperty oldMaxCap = GetProperty("maxCapacity");
		// Note - the # check is to make sure that we are not overwriting the literal max capacity with the derived one
		if (oldMaxCap != null && oldMaxCap.OwnerNode.Name.Equals(Name) )
			// the oldPropVal.OwnerNode.Name.Equals(Name) check is to make sure that we do not override attributes inherited from parent chains such as the
			// default maxCapacity node in the base state
		{
			// We are going to use the setIntValue() method later on instead of creating a new property
			if ("unknown".Equals(oldMaxCap.StringValue))
				installedDerivedMax = true;
			else
			{
				return;
			}
		}

		// Takes the largest of the layout capacities; missing ones count as 0, so no capacities
		// yields 0.
		int maxCap = 0;

		SpaceTimeProperty classroomProp = GetProperty("ClassroomCapacity");
		int classroomCap = 0;
		if (classroomProp != null)
		{
			// Data type 4 carries a range; its minimum is used, truncated to int.
			if (classroomProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				classroomCap = (int) (classroomProp.GetUncertaintyData()).GetMin();
			else
				classroomCap = classroomProp.IntValue;
		}
		maxCap = Math.Max(maxCap, classroomCap);

		SpaceTimeProperty uShapeProp = GetProperty("UShapeCapacity");
		int uShapeCap = 0;
		if (uShapeProp != null)
		{
			if (uShapeProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				uShapeCap = (int) (uShapeProp.GetUncertaintyData()).GetMin();
			else
				uShapeCap = uShapeProp.IntValue;
		}
		maxCap = Math.Max(maxCap, uShapeCap);

		SpaceTimeProperty scProp = GetProperty("SquareCapacity");
		int scCap = 0;
		if (scProp != null)
		{
			if (scProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				scCap = (int) (scProp.GetUncertaintyData()).GetMin();
			else
				scCap = scProp.IntValue;
		}
		maxCap = Math.Max(maxCap, scCap);

		SpaceTimeProperty trProp = GetProperty("TheaterCapacity");
		int trCap = 0;
		if (trProp != null)
		{
			if (trProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				trCap = (int) (trProp.GetUncertaintyData()).GetMin();
			else
				trCap = trProp.IntValue;
		}
		maxCap = Math.Max(maxCap, trCap);

		SpaceTimeProperty reProp = GetProperty("ReceptionCapacity");
		int reCap = 0;
		if (reProp != null)
		{
			if (reProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				reCap = (int) (reProp.GetUncertaintyData()).GetMin();
			else
				reCap = reProp.IntValue;
		}
		maxCap = Math.Max(maxCap, reCap);

		SpaceTimeProperty banProp = GetProperty("BanquetCapacity");
		int banCap = 0;
		if (banProp != null)
		{
			if (banProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				banCap = (int) (banProp.GetUncertaintyData()).GetMin();
			else
				banCap = banProp.IntValue;
		}
		maxCap = Math.Max(maxCap, banCap);

		SpaceTimeProperty conProp = GetProperty("ConferenceCapacity");
		int conCap = 0;
		if (conProp != null)
		{
			if (conProp.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
				conCap = (int) (conProp.GetUncertaintyData()).GetMin();
			else
				conCap = conProp.IntValue;
		}
		maxCap = Math.Max(maxCap, conCap);

		if (installedDerivedMax)
		{
			// We can directly use the setIntValue() method here since the old max cap is modifiable and is owned by this node
			oldMaxCap.SetIntValue(maxCap);
			// Priority 0 and IsDefault mark the result as derived, so ResetDefaultProperties
			// removes it.
			oldMaxCap.Priority = 0;
			oldMaxCap.IsDefault = true;
		}
		else
		{
			SpaceTimeProperty maxCapacityProp = _dataAdapter.CreateProperty("maxCapacity");
			maxCapacityProp.SetIntValue(maxCap);
			maxCapacityProp.Priority = 0;
			maxCapacityProp.IsDefault = true;
			// AddProperty notifies and may apply default rules because IsDefault is set before
			// this call.
			AddProperty(maxCapacityProp);
		}
	}

	public SpaceTimeDataAdapter GetAdapter()
	{
		return _dataAdapter;
	}

	public SpaceTimeDataAdapterImpl GetAdapterImpl()
	{
		return _dataAdapterImpl;
	}

	/**
	 * Get and sets if this node is active
	 */
	public bool Active
	{
		get { return _active; }
		set
		{
			_active = value;
			_activeAttrAbsent = false;
		}
	}

	public bool ActiveAttrAbsent
	{
		get { return _activeAttrAbsent; }
	}

	/// <summary>
	/// Calls nest; each SuppressUpdate needs a matching ResumeUpdate or notifications stay held.
	/// </summary>
	public void SuppressUpdate()
	{
		_suppressUpdateDepth++;
	}

	public void ResumeUpdate()
	{
		_suppressUpdateDepth--;

		// If any updates were requested while updates were suppressed, complete the pending update
		if (_suppressUpdateDepth == NOSUPPRESS && _updatePending)
		{
			// Sends one combined notification; history was already written by the suppressed
			// calls.
			NotifyChange(DONT_WRITE_HISTORY, "", false);
			_updatePending = false;
		}
	}

	/**
	 * Get and sets if default rules are allowed for this node
	 */
	public bool DefaultRulesAllowed
	{
		get { return _defaultRulesAllowed; }
		set { _defaultRulesAllowed = value; }
	}

	/**
	 * Returns the tightness score required by this node.
	 * The score varies from 0.0 for no tightness required to 1.0 for highly tightness to -1 for completely infeasible.
	 * @return the tightness required by this node.  If a node is infeasible, returns -1.
	 */
	public double Score
	{
		get { return _score; }
		set
		{
			// Notifies only on a real change, so assigning the same score is silent.
			if (_score != value)
			{
				_score = value;
				((SpaceTimeDataAdapterImpl)_dataAdapter).NotifyNodeScoreUpdated(this);
			}
		}
	}

	/**
	 * gets and sets whether this node should be shown in the GUI
	 */
	public string ShownInGUI
	{
		get { return _shownInGUI; }
		set { _shownInGUI = value; }
	}

	public void NotifyChange()
	{
		NotifyChange(UNKNOWN_CHANGE, "", true);
	}

	/**	 
	 * Notifies change to the data adapter.
	 * @param changeType Either DONT_WRITE_HISTORY or the type of the change
	 * @param sourceId The node, edge or property id of the changed node.
	 * @param optHintrequired if true, indicates that nodes with the allow optional hints attribute
	 * are to be updated. This attribute is set for core attribute changes.
	 */
	public void NotifyChange(int changeType, String sourceId, bool optHintRequired)
	{
		if (_dataAdapter == null)
			return;

		if (optHintRequired)
			_optHintPending = true;

		// History is recorded even while notification is suppressed, so the later summary includes
		// every change.
		if (changeType != DONT_WRITE_HISTORY)
			WriteChangeToHistory(changeType, sourceId);

		// If batch updates are going on, we do not do anything until the resume is called
		if (((SpaceTimeDataAdapterImpl)_dataAdapter).IsUpdateSuppressed())
			return;

		// If the updates are suppressed for this node, wait to notify changes
		if (_suppressUpdateDepth != NOSUPPRESS)
			_updatePending = true;
		else
		{
			// Since the optional hint change flag is kept for each child separately, we reset the static flag for the
			// each in an additional pass. 
			if (_optHintPending)
			{
				((SpaceTimeDataAdapterImpl)_dataAdapter).SetLastOptScoreToUnknown();
				_optHintPending = false;
			}

			((SpaceTimeDataAdapterImpl)_dataAdapter).NotifyNodeChange(this, _changeHistory.PopChangeHistorySummary());
		}
	}

	/**
	 * Writes the change description into the change history. It identifies if it is a node property
	 * or relation change.
	 */
	private void WriteChangeToHistory(int changeType, String sourceId)
	{
		switch (changeType)
		{
			case UNKNOWN_CHANGE:
				_changeHistory.GlobalNodeChange();
				break;
			case EDGE_ADDED:
				_changeHistory.EdgeAdded(sourceId);
				break;
			case EDGE_REMOVED:
				_changeHistory.EdgeRemoved(sourceId);
				break;
			case EDGE_MODIFIED:
				_changeHistory.EdgeModified(sourceId);
				break;
			case PROPERTY_ADDED:
				_changeHistory.PropertyAdded(sourceId);
				break;
			case PROPERTY_REMOVED:
				_changeHistory.PropertyRemoved(sourceId);
				break;
			case PROPERTY_MODIFIED:
				_changeHistory.PropertyModified(sourceId);
				break;
			default:
				_changeHistory.GlobalNodeChange();
				break;
		}
	}

	/**
	 * Returns the number of timeslots for this node
	 */
	public int TimeSlotsCount()
	{
		return _timeSlots.Count;
	}

	/**
	 * Gets the i-th TimeSlot of this node
	 */
	public TimeSlot TimeSlotAt(int index)
	{
		// Out-of-range high index returns null; a negative index throws.
		if (index < TimeSlotsCount())
			return (TimeSlot) _timeSlots[index];
		return null;
	}

	/**
	 * Adds the provided timeslot if there otherwise matching timeslot exists
	 * else updates the info of the old timeslot with that in the new one
	 */
	public void UpdateTimeSlot(TimeSlot ts)
	{
		if (_timeSlots.Count == 0)
			_timeSlots.Add(ts);
		else
		{
			int size = _timeSlots.Count - 1;
			// Scans from the end, inserting after the last slot with a smaller Start; equal Start
			// replaces. Example starts 1,5,9 with new 6 gives 1,5,6,9.
			for (int i = size; i >= 0; i--)
			{
				TimeSlot curr = (TimeSlot) _timeSlots[i];
				if (ts.Start > curr.Start)
				{
					_timeSlots.Insert(i + 1, ts);
					return;
				}
				else if (curr.Start == ts.Start)
				{
					_timeSlots[i] = ts;
					return;
				}
			}

			// New Start is smaller than all existing ones.
			_timeSlots.Insert(0, ts);
		}
	}

	/**
	 * Adds the provided childNode to the current node
	 */
	public void AddChild(SpaceTimeNode child)
	{
		((SpaceTimeNodeImpl)child)._parent = this;
		_children.Add(child);
	}

	public void AddChildAt(SpaceTimeNode child, int index)
	{
		((SpaceTimeNodeImpl)child)._parent = this;
		_children.Insert(index, child);
	}

	/**
	 * Removes the child with the given name from the node, which must be one of the
	 * current node's children
	 */
	public void RemoveChild(string childName)
	{
		// Only the first child with that name is removed; no match does nothing.
		int count = _children.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeNodeImpl t = (SpaceTimeNodeImpl) _children[i];
			if (childName.Equals(t._name))
			{
				_children.RemoveAt(i);
				break;
			}
		}
	}

	/**
	 * Finds the child with the provided node name and if not found in the current node's children,
	 * recursively searches the children's children subtree
	 */
	public SpaceTimeNode FindChild(string childName)
	{
		int count = _children.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeNodeImpl t = (SpaceTimeNodeImpl) _children[i];
			if (childName.Equals(t._name))
				return t;
			SpaceTimeNode child = t.FindChild(childName);
			if (child != null)
				return child;
		}
		return null;
	}

	/**
	 * Gets the number of children of this node
	 */
	public int GetChildrenCount()
	{
		return _children.Count;
	}

	/**
	 * Gets the name of the node
	 */
	public string Name
	{
		get { return _name; }
	}

	public string GetDisplayName()
	{
		SpaceTimeProperty displayLabel = GetProperty("label");
		if (displayLabel == null)
			return _name;
		else
			return displayLabel.StringValue;
	}

	/**
	 * Gets the parent of this node
	 */
	public SpaceTimeNode Parent
	{
		get { return _parent; }
	}

	/**
	 * Recurses up the node hierarchy to find the topmost ancestor of this node.
	 * @return the topmost ancestor of this node, or null if this node has no parent.
	 */
	public SpaceTimeNode GetRootParent()
	{
		if (_parent == null)
			return null;

		SpaceTimeNodeImpl returnNode = _parent;

		while (returnNode.Parent != null)
			returnNode = (SpaceTimeNodeImpl) returnNode.Parent;

		return returnNode;
	}

	public SpaceTimeNode GetChild(int index)
	{
		return (SpaceTimeNode) _children[index];
	}

	/**
	 * Gets the names of the properties that are not associated with nodes
	 * No order is guaranteed.
	 */
	public DMArrayList GetUnassociatedPropertyNames()
	{
		// Walks up through parents; a name is listed once even when overridden lower down.
		ArrayList res = new ArrayList();
		GetUnassignedPropertyNames(res);
		return new DMArrayListImpl(res);
	}

	private void GetUnassignedPropertyNames(ArrayList currentNames)
	{
		int count = _properties.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeProperty prop = (SpaceTimeProperty) _properties[i];
			string name = prop.PropertyType;
			// Properties that map to an associated name are left out.
			string mapping = _dataAdapter.GetAssociatedPropertyName(name);
			if (mapping != null)
			{
				continue;
			}
			if (!currentNames.Contains(prop.PropertyType))
				currentNames.Add(prop.PropertyType);
		}
		if (_parent != null)
			_parent.GetUnassignedPropertyNames(currentNames);
	}

	/**
	 * Gets a list of all property names
	 */
	public DMArrayList GetPropertyNames()
	{
		ArrayList res = new ArrayList();
		GetPropertyNames(res);
		return new DMArrayListImpl(res);
	}

	private void GetPropertyNames(ArrayList currentNames)
	{
		int count = _properties.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeProperty prop = (SpaceTimeProperty) _properties[i];
			string name = prop.PropertyType;
			if (!currentNames.Contains(prop.PropertyType))
				currentNames.Add(prop.PropertyType);
		}
		if (_parent != null)
			_parent.GetPropertyNames(currentNames);
	}

	/**
	 * Gets the number of edges belonging to this node
	 */
	public int GetEdgeCount()
	{
		return _edges.Count;
	}

	/**
	 * Gets the number of local properties belonging to this node
	 */
	public int GetLocalPropertyCount()
	{
		return _properties.Count;
	}

	/**
	 * Gets the i-th local property with its name and type
	 */
	public SpaceTimeProperty GetLocalProperty(int index)
	{
		return (SpaceTimeProperty) _properties[index];
	}

	/**
	 * Gets a SpaceTimeProperty by its name
	 * If the property is not found, null is returned
	 */
	public SpaceTimeProperty GetProperty(string name)
	{
		return GetPropertyHelper(name);
	}

	/// <summary>
	/// Local properties win over those inherited from ancestors with the same type.
	/// </summary>
	public SpaceTimeProperty GetPropertyHelper(string name)
	{
		if (name == null)
			return null;

		int count = _properties.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeProperty prop = (SpaceTimeProperty) _properties[i];
			if (name.Equals(prop.PropertyType))
				return prop;
		}
		if (_parent != null)
			return _parent.GetProperty(name);
		else
			return null;
	}

	/**
	 * Determines whether the node is of the specified type
	 */
	public bool IsA(string name)
	{
		// Type check by ancestry: a node is an X if it or any ancestor is named X.
		if (name == null)
			return false;

		if (name.Equals(_name))
			return true;
		else if (_parent != null)
			return _parent.IsA(name);
		else
			return false;
	}

	/**
	 * Removes a property of the specified type. It is assumed that only one
	 * such property exists.
	 */
	public void RemoveLocalProperty(string type)
	{
		int count = _properties.Count;

		// Suppression groups the removal and any default-rule changes into one notification.
		SuppressUpdate();
		for (int i = 0; i < count; i++)
		{
			SpaceTimeProperty prop = (SpaceTimeProperty) _properties[i];
			if (prop.PropertyType.Equals(type))
			{
				bool optHintChange = !((SpaceTimePropertyImpl)prop).IsDerived;
				_properties.RemoveAt(i);
				NotifyChange(PROPERTY_REMOVED, prop.PropertyType, optHintChange);
				// Removing a user-set value can let a default rule apply again.
				if (!prop.IsDefault && !((SpaceTimePropertyImpl)prop).IsDerived)
					_dataAdapter.ApplyDefaultRulesToNode(this);
				break;
			}
		}
		ResumeUpdate();
	}

	/**
	 * Remove all the default properties added to this node
	 */
	public void ResetDefaultProperties()
	{
		int count = _properties.Count;

		SuppressUpdate();
		// Iterates backwards so removals do not shift unvisited indexes.
		for (int i = count - 1; i >= 0; i--)
		{
			SpaceTimeProperty prop = (SpaceTimeProperty) _properties[i];
			if (prop.IsDefault)
			{
				_properties.RemoveAt(i);
				NotifyChange(PROPERTY_REMOVED, prop.PropertyType, false);
			}
		}
		ResumeUpdate();
	}

	public void ApplyDefaultRules()
	{
		_dataAdapter.ApplyDefaultRulesToNode(this);
	}

	/**
	 * Gets the n-th edge that is outgoing from this node
	 */
	public SpaceTimeEdge GetEdgeAt(int index)
	{
		return (SpaceTimeEdge) _edges[index];
	}

	/**
	 * Gets a SpaceTimeEdge by its type
	 * If the edge is not found, null is returned
	 */
	public SpaceTimeEdge GetEdge(string edgeType)
	{
		return GetEdgeHelper(edgeType);
	}

	public SpaceTimeEdge GetEdgeHelper(string edgeType)
	{
		foreach (SpaceTimeEdge edge in _edges)
		{
			// First edge of that type wins; duplicate types are reachable only by index.
			if (edgeType.Equals(edge.Type))
				return edge;
		}
		return null;
	}

	/**
	 * Gets an edge property value given its edge type and property type names
	 * First finds the edge with the correct edge type
	 * Then finds and returns the property with the correct property type within that edge
	 * If something is wrong, returns null
	 * This helps avoid duplicate edge types, as in the case of multiple TimeSpan edges
	 */
	public SpaceTimeProperty GetEdgeProperty(string edgeType, string propertyType)
	{
		return GetEdgePropertyHelper(edgeType, propertyType);
	}

	public SpaceTimeProperty GetEdgePropertyHelper(string edgeType, string propertyType)
	{
		if (edgeType == null || propertyType == null)
			return null;

		int count = _edges.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeEdge edge = (SpaceTimeEdge) _edges[i];
			if (edgeType.Equals(edge.Type))
			{
				int propCount = edge.GetPropertyCount();
				for (int j = 0; j < propCount; j++)
				{
					SpaceTimeProperty prop = edge.GetPropertyAt(j);
					if (propertyType.Equals(prop.PropertyType))
						return prop;
				}
			}
		}
		return null;
	}

	/**
	* Adds a new property to the end of the node's property list, and
	* sets its OwnerNode, as well as its OwnerType (local).
	*/
	public void AddProperty(SpaceTimeProperty property)
	{
		if (property == null)
			return;

		// Batches the add and default-rule side effects into one notification.
		SuppressUpdate();
		_properties.Add(property);
		property.OwnerNode = this;
		((SpaceTimePropertyImpl)property).OwnerType = SpaceTimePropertyImpl.OWNER_NODE;
		bool optHintChange = !((SpaceTimePropertyImpl)property).IsDerived;
		NotifyChange(PROPERTY_ADDED, property.PropertyType, optHintChange);
		// Only non-default, non-derived properties trigger default rules, avoiding rules reacting
		// to their own output.
		if (!property.IsDefault && !((SpaceTimePropertyImpl)property).IsDerived)
			_dataAdapter.ApplyDefaultRulesToNode(this);
		ResumeUpdate();
	}

	/**
	 * Adds an edge property to the first edge of the given type.
	 */
	public void AddEdgeProperty(string edgeType, SpaceTimeProperty edgeProperty)
	{
		int count = _edges.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeEdge edge = (SpaceTimeEdge) _edges[i];
			if (edge.Type.Equals(edgeType))
			{
				edge.AddProperty(edgeProperty);
				// Edge property additions are recorded as an edge change on this node.
				NotifyChange(EDGE_MODIFIED, edgeType, false);
				break;
			}
		}
	}

	/**
	* Adds a new edge to the end of this node's edge array list, and sets 
	*  its ownerNode
	*/
	public void AddEdge(SpaceTimeEdge edge)
	{
		((SpaceTimeEdgeImpl)edge).OwnerNode = this;
		_edges.Add(edge);
		NotifyChange(EDGE_ADDED, edge.Type, false);
	}

	/**
	 * removes the edge with the given type from the node, which must be
	 * outgoing edges from the current node
	 */
	public void RemoveEdge(string edgeType)
	{
		int count = _edges.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeEdge edge = (SpaceTimeEdge) _edges[i];
			// Removes only the first edge of that type.
			if (edge.Type.Equals(edgeType))
			{
				((SpaceTimeEdgeImpl)edge).OwnerNode = null;
				_edges.RemoveAt(i);
				NotifyChange(EDGE_REMOVED, edgeType, false);
				break;
			}
		}
	}

	/**
	 * Method to get the edge of a node from the parent incoming edge
	 * received from the proteus.
	 *
	 * SpaceTimeEdge with target node is the node given.
	 * The edgeType can either be "contains" or "isContained"
	 * based on the whether it is an incoming edge or outgoing edge
	 */
	public SpaceTimeEdge ParentEdge
	{
		get { return _parentEdge; }
		set { _parentEdge = value; }
	}

	/**
	 * Flushes all the scores of this node and all its children.
	 */
	public void FlushAllScores()
	{
		SuppressUpdate();

		// Set directly to skip per-node score notifications; one change notification per subtree
		// is sent on resume.
		_score = UNSCORED;
		NotifyChange(UNKNOWN_CHANGE, "", false);
		int count = _children.Count;
		for (int i = 0; i < count; i++)
		{
			SpaceTimeNode node = (SpaceTimeNode) _children[i];
			node.FlushAllScores();
		}

		ResumeUpdate();
	}

	/// <summary>
	/// Removes this node from the information model.
	/// </summary>
	public void Release()
	{
		// A root node has no parent, so calling this on a root throws.
		_properties.Clear();
		_edges.Clear();
		_parent._children.Remove(this);
	}

	public int GetParentIndex()
	{
		// Returns -1 if detached from its parent's list; throws on a root.
		return _parent._children.IndexOf(this);
	}

	public override string ToString()
	{
		return Name;
	}
}
