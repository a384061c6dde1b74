/*
 * Keeps room-cost properties up to date as requests are booked and room rates change. Init builds
 * a Room entry for the conference node and for each room, and an Event entry for each request
 * holding its duration and its target from the assignTo or fixTo edge. Change events on leaf
 * request nodes move durations between rooms through UpdateRoom. Change events on room nodes that
 * touch PerHourCost rerun PerHourCostChanged. Both paths adjust the running totals incrementally,
 * write currentRoomCost on rooms and currentRoomsCost on the conference node, and ask the adapter
 * to refresh its total cost.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel
{
    /// <summary>
    /// Summary description for CostsCalculator.
    /// </summary>
    public class CostsCalculator : ChangeListener, Ch.Elca.Iiop.Idl.IIdlEntity
    {
        static readonly string CONFERENCE_NODE = "grass";
        static readonly string ROOM_NODE = "room";
        static readonly string REQUEST_NODE = "request";
        public static readonly string PROP_CURRENT_ROOM_COST = "currentRoomCost";
        public static readonly string PROP_CURRENT_ROOMS_COST = "currentRoomsCost";
        public static readonly string PROP_PERHOUR_COST = "PerHourCost";

        /// <summary>
        /// Keyed by node name. It includes an entry for the conference node, which UpdateRoom never
        /// changes.
        /// </summary>
        private Hashtable _rooms;
        /// <summary>
        /// Keyed by request node name. Each entry holds the room and duration last counted for that
        /// request, so later changes can be applied as differences.
        /// </summary>
        private Hashtable _events;
        private SpaceTimeDataAdapter _da;
        /// <summary>
        /// Sum over rooms of average hourly rate times booked seconds / 3600. It is kept by adding
        /// differences, never recomputed from scratch.
        /// </summary>
        private double _totalCost;
        /// <summary>
        /// Same as _totalCost, but using each room's minimum hourly rate.
        /// </summary>
        private double _minimalTotalCost;

        private class Event
        {
            public string room = null;
            public int duration = 0;
        }

        private class Room
        {
            public string name;
            public int totalDuration = 0;
            /// <summary>
            /// Null when the room has no PerHourCost or the cost is stored as text; such a room
            /// adds nothing to the totals.
            /// </summary>
            public CostTuple phCost = null;
        }

        private class CostTuple
        {
            /// <summary>
            /// When min equals ave, the rate is treated as a plain amount; otherwise the property
            /// holds a distribution.
            /// </summary>
            public double min = 0;
            public double ave = 0;
        }

        public CostsCalculator(SpaceTimeDataAdapter da)
        {
            _da = da;
            _totalCost = 0;
            _minimalTotalCost = 0;
            _rooms = new Hashtable();
            _events = new Hashtable();

        }

        /// <summary>
        /// Must run before any change events, because handlers cast lookups of _rooms without null
        /// checks.
        /// </summary>
        public void Init()
        {
            //create conference room
            Room conference = new Room();
            conference.name = CONFERENCE_NODE;
            conference.totalDuration = 0;
            _rooms.Add(conference.name, conference);
            // The conference node's total starts at 0, because every room starts with no booked
            // time.
            SetCostProperty(_da.GetNodeById(conference.name), 0, PROP_CURRENT_ROOMS_COST);

            DMEnumerator e = _da.GetRooms().GetEnumerator();
            while (e.MoveNext())
            {
                SpaceTimeNode node = (SpaceTimeNode)e.Current();
                SetCostProperty(node, 0, PROP_CURRENT_ROOM_COST);
                Room r = new Room();
                r.name = node.Name;
                r.totalDuration = 0;
                // The rate is read before any duration is booked, so the totals grow only through
                // UpdateRoom below.
                r.phCost = GetPerHourCost(node);
                _rooms.Add(r.name, r);
            }

            DMEnumerator e2 = _da.GetRequests().GetEnumerator();
            while (e2.MoveNext())
            {
                SpaceTimeNode node = (SpaceTimeNode)e2.Current();
                Event ev = new Event();
                ev.duration = GetDuration(node);
                ev.room = GetRoom(node);
                _events.Add(node.Name, ev);
                // Every booked target must be a key in _rooms, since UpdateRoom dereferences the
                // lookup. These calls already push costs for each booking found.
                if (ev.room != null)
                    UpdateRoom((Room)_rooms[ev.room], ev.duration);
            }
        }

        public void WorldStateGlobalScoreUpdated(double score)
        {
        }

        public void WorldStateNodeAdded(SpaceTimeNode node)
        {
        }

        public void WorldStateNodeChanged(SpaceTimeNode node, NodeChangeSummary summary)
        {
            // Nothing to do with XOR request nodes.
            if (node.IsA(REQUEST_NODE) && node.GetChildrenCount() == 0)
                EventNodeChanged(node);
            else if (node.IsA(ROOM_NODE))
                RoomNodeChanged(node, summary);

        }

        private void RoomNodeChanged(SpaceTimeNode node, NodeChangeSummary summary)
        {
            // Changes that do not touch PerHourCost leave costs alone.
            if (IsPerHourCostChanged(summary))
            {
                // A leaf room is recalculated directly. For a room class, only leaf rooms whose
                // PerHourCost comes from the same owner node are recalculated (or those where both
                // sides lack one). Leaves that override the rate with their own property are
                // skipped.
                if (node.GetChildrenCount() == 0)
                    PerHourCostChanged(node);
                else
                {
                    string owner = PropertyOwnerName(node, PROP_PERHOUR_COST);
                    DMEnumerator e = _da.GetLeafNodesById(node.Name).GetEnumerator();
                    while (e.MoveNext())
                    {
                        SpaceTimeNode child = (SpaceTimeNode)e.Current();
                        string childPropOwner = PropertyOwnerName(child, PROP_PERHOUR_COST);
                        if ((owner == null && childPropOwner == null)
                            || (owner != null && owner.Equals(childPropOwner)))
                            PerHourCostChanged(child);
                    }
                }
                // After one or more rooms are recalculated, the conference total is written once
                // from the running sum.
                SpaceTimeNode grass = _da.GetNodeById(CONFERENCE_NODE);
                SetCostProperty(grass, _totalCost, PROP_CURRENT_ROOMS_COST);
                ((SpaceTimeDataAdapterImpl)_da).UpdateCurrentTotalCost();
            }
        }

        // Returns null when property is missing.
        private string PropertyOwnerName(SpaceTimeNode node, string propName)
        {
            SpaceTimeProperty prop = node.GetProperty(propName);
            // Gives the name of the node that owns the property, which can be an ancestor that the
            // value is inherited from.
            return ((prop == null) ? null : prop.OwnerNode.Name);
        }

        private bool IsPerHourCostChanged(NodeChangeSummary summary)
        {
            // A null summary means the change is unspecified, so it counts as a rate change.
            if (summary == null)
                return true;
            for (int i = 0; i < summary._propertiesChanged.Length; i++)
                if (PROP_PERHOUR_COST.Equals(summary._propertiesChanged[i]._sourceId))
                    return true;
            return false;

        }

        private void PerHourCostChanged(SpaceTimeNode roomNode)
        {
            // The room must have been registered by Init. Its booked seconds stay valid, so only
            // the rate changes here.
            Room r = (Room)_rooms[roomNode.Name];
            CostTuple oldCost = r.phCost;
            CostTuple newCost = GetPerHourCost(roomNode);
            if (newCost == null)
                SetCostProperty(roomNode, 0, PROP_CURRENT_ROOM_COST);
            else if (newCost.ave != newCost.min)
            {
                SpaceTimeProperty prop = roomNode.GetProperty(PROP_PERHOUR_COST);
                UncertaintyDistributionDataImpl data = (UncertaintyDistributionDataImpl)prop.GetUncertaintyData();
                // With an uncertain rate, the room's cost becomes the rate distribution scaled by
                // booked hours. For example, 7200 seconds scales it by 2.
                UncertaintyDistributionData dist = data.MultiplyBy((double)r.totalDuration / 3600);
                SetCostProperty(roomNode, dist, PROP_CURRENT_ROOM_COST);
            }
            else
            {
                double cost = (double)r.totalDuration / 3600.0 * newCost.ave;
                SetCostProperty(roomNode, cost, PROP_CURRENT_ROOM_COST);
            }
            // A missing rate on either side counts as 0, so losing a rate removes the room's whole
            // contribution.
            double oldMinCost = ((oldCost == null) ? 0 : oldCost.min);
            double oldAveCost = ((oldCost == null) ? 0 : oldCost.ave);
            double newMinCost = ((newCost == null) ? 0 : newCost.min);
            double newAveCost = ((newCost == null) ? 0 : newCost.ave);
            // Only the rate difference times booked hours is added. For example, 7200 seconds
            // booked and a rate moving from 50 to 60 adds 10 * 2 = 20.
            _totalCost += (newAveCost - oldAveCost) / 3600 * r.totalDuration;
            _minimalTotalCost += (newMinCost - oldMinCost) / 3600 * r.totalDuration;

            // Stored last so that the next change diffs against this rate.
            r.phCost = newCost;
        }

        private void EventNodeChanged(SpaceTimeNode node)
        {
            string name = node.Name;
            string room = GetRoom(node);
            int duration = GetDuration(node);
            // A request added after Init starts unbooked, so its first booking counts in full.
            Event ev = (Event)_events[name];
            if (ev == null)
            {
                ev = new Event();
                _events.Add(name, ev);
            }
            // Same room as before: only the change in duration is applied. For example, 3600
            // becoming 5400 adds 1800 seconds.
            if (ev.room != null && ev.room.Equals(room))
            {
                Room r = (Room)_rooms[room];
                UpdateRoom(r, duration - ev.duration);
            }
            else
            {
                // Moved or unbooked: the old duration leaves the old room in full and the new one
                // joins the new room in full. Moving a 3600-second request from A to B with 5400
                // seconds gives A -3600 and B +5400.
                if (ev.room != null)
                {
                    Room oldRoom = (Room)_rooms[ev.room];
                    UpdateRoom(oldRoom, -ev.duration);
                }
                if (room != null)
                {
                    Room newRoom = (Room)_rooms[room];
                    UpdateRoom(newRoom, duration);
                }
            }
            // Recorded even when unbooked, so a later booking of this request is counted from
            // these values.
            ev.duration = duration;
            ev.room = room;
        }

        public void WorldStateNodeScoreUpdated(string nodeId, double score)
        {
        }

        private void UpdateRoom(Room r, int delta)
        {
            // The conference entry and zero changes are skipped. The booked time is updated even
            // when the room has no rate, so that a later PerHourCostChanged multiplies by the
            // right hours.
            if (r.name != CONFERENCE_NODE && delta != 0)
            {
                r.totalDuration += delta;
                if (r.phCost != null)
                {
                    SpaceTimeNode roomNode = _da.GetNodeById(r.name);
                    if (r.phCost.ave != r.phCost.min)
                    {
                        SpaceTimeProperty prop = roomNode.GetProperty(PROP_PERHOUR_COST);
                        UncertaintyDistributionDataImpl data = (UncertaintyDistributionDataImpl)prop.GetUncertaintyData();
                        UncertaintyDistributionData dist = data.MultiplyBy((double)r.totalDuration / 3600);
                        SetCostProperty(roomNode, dist, PROP_CURRENT_ROOM_COST);
                    }
                    else
                    {
                        double cost = (double)r.totalDuration / 3600.0 * r.phCost.ave;
                        SetCostProperty(roomNode, cost, PROP_CURRENT_ROOM_COST);
                    }
                    // The totals move by rate times change in hours. For example, an average of
                    // 100 per hour and a delta of 1800 seconds adds 50.
                    _totalCost += (r.phCost.ave / 3600) * (double)delta;
                    _minimalTotalCost += (r.phCost.min / 3600) * (double)delta;
                    SpaceTimeNode conf = _da.GetNodeById(CONFERENCE_NODE);
                    SetCostProperty(conf, _totalCost, PROP_CURRENT_ROOMS_COST);
                    ((SpaceTimeDataAdapterImpl)_da).UpdateCurrentTotalCost();
                }
            }
        }

        private void SetCostProperty(SpaceTimeNode node, object cost, string propName)
        {
            SpaceTimeProperty prop = node.GetProperty(propName);
            // The property is updated in place only when this node owns it. An inherited property
            // is left as it is, and a new one is added on this node instead.
            if (prop != null && prop.OwnerNode.Name.Equals(node.Name))
            {
                ((SpaceTimePropertyImpl)prop).IsDerived = true;

                // The exact runtime type picks the setter. A double is truncated toward zero (12.9
                // becomes 12), and any other type writes nothing.
                if (cost.GetType().Equals(typeof(UncertaintyDistributionDataImpl)))
                    prop.SetUncertaintyData((UncertaintyDistributionDataImpl)cost);
                else if (cost.GetType().Equals(typeof(int)))
                    prop.SetMoneyValue((int)cost);
                else if (cost.GetType().Equals(typeof(double)))
                {
                    double roundedcost = (double)cost;
                    prop.SetMoneyValue((int)roundedcost);
                }
            }
            else
                AddCostProperty(node, cost, propName);
        }

        private void AddCostProperty(SpaceTimeNode node, object cost, string propName)
        {
            // The same type dispatch as SetCostProperty, applied to a new property that is marked
            // derived before it is attached to the node.
            SpaceTimeProperty prop = node.GetAdapter().CreateProperty(propName);

            if (cost.GetType().Equals(typeof(UncertaintyDistributionDataImpl)))
                prop.SetUncertaintyData((UncertaintyDistributionDataImpl)cost);
            else if (cost.GetType().Equals(typeof(int)))
                prop.SetMoneyValue((int)cost);
            else if (cost.GetType().Equals(typeof(double)))
            {
                double roundedcost = (double)cost;
                prop.SetMoneyValue((int)roundedcost);
            }

            ((SpaceTimePropertyImpl)prop).IsDerived = true;

            node.AddProperty(prop);
        }
        
        private CostTuple GetPerHourCost(SpaceTimeNode room)
        {
            SpaceTimeProperty prop = room.GetProperty(PROP_PERHOUR_COST);
            if (prop != null)
            {
                CostTuple ct = new CostTuple();
                ct.ave = 0;
                ct.min = 0;
                // A rate stored as text is treated as no rate, the same as a missing property.
                if (prop.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_STRING) // Data stored in XML
                    return null;
                else if (prop.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD) // UncrtaintyDistribution
                {
                    UncertaintyDistributionDataImpl data = (UncertaintyDistributionDataImpl)prop.GetUncertaintyData();
                    // Average and minimum are truncated to whole amounts. A plain money value sets
                    // both to the same number, which callers take as a certain rate.
                    ct.ave = (int)data.GetAverage();
                    ct.min = (int)data.GetMin();
                }
                else
                {
                    ct.ave = prop.MoneyValue;
                    ct.min = ct.ave;
                }
                return ct;
            }
            else return null;
        }

        private int GetDuration(SpaceTimeNode node)
        {
            SpaceTimeEdge e = null;
            // assignTo wins over fixTo. If assignTo exists but has neither duration property, the
            // result is 0 and fixTo is never read.
            e = node.GetEdge("assignTo");
            if (e == null) e = node.GetEdge("fixTo");
            if (e == null) return 0;
            SpaceTimeProperty p = null;
            // assignedDuration wins over fixedDuration on the same edge.
            p = e.GetProperty("assignedDuration");
            if (p == null) p = e.GetProperty("fixedDuration");
            if (p == null) return 0;
            return p.IntValue;
        }

        private string GetRoom(SpaceTimeNode node)
        {
            SpaceTimeEdge e = null;
            // Uses the same edge preference as GetDuration, so a request's duration and room come
            // from one edge. The room is that edge's target name.
            e = node.GetEdge("assignTo");
            if (e == null) e = node.GetEdge("fixTo");
            if (e == null) return null;
            return e.Target;
        }

        public int TotalCost
        {
            get
            {
                // Truncated toward zero when converted to int.
                return (int)_totalCost;
            }
        }

        public int MinimalTotalCost
        {
            get
            {
                return (int)_minimalTotalCost;
            }
        }
    }
}
