/*
 * Groups rooms that share a subclass and have identical values for chosen properties under new
 * cluster nodes. These nodes sit between the subclass and those rooms. The constructor takes the
 * property names as a list separated by ";". ClusterRooms walks the three levels room, subclass
 * and room. For each property it builds a feature vector holding the minimum and the maximum, lets
 * Clusterizer.Cluster group rooms at distance exactly 0, and creates a node for each group of two
 * or more. IsAlreadyClustered detects a tree that already has the extra level.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for RoomClusterizer.
	/// </summary>
	public class RoomClusterizer
	{
        public RoomClusterizer(SpaceTimeDataAdapter dAdapter, string properties)
        {
            // For example, "capacity;price" gives two properties and four features per room.
            _properties = properties.Split(new char[] { ';' });
            _dAdapter = dAdapter;
        }

        public bool IsAlreadyClustered()
        {
            // Returns true as soon as any room under a subclass has children of its own, which is
            // the shape ClusterRooms leaves behind.
            SpaceTimeNode room = _dAdapter.GetNodeById("room");
            for (int i = 0; i < room.GetChildrenCount(); i++)
            {
                SpaceTimeNode roomSubclass = room.GetChild(i);
                for (int j = 0; j < roomSubclass.GetChildrenCount(); j++)
                {
                    SpaceTimeNode r = roomSubclass.GetChild(j);
                    if (r.GetChildrenCount() != 0)
                        return true;
                }
            }
            return false;
        }

        public void ClusterRooms()
        {
            SpaceTimeNode room = _dAdapter.GetNodeById("room");
            for (int i = 0; i < room.GetChildrenCount(); i++)
            {
                SpaceTimeNode roomSubclass = room.GetChild(i);
                string namePrefix = roomSubclass.Name;
                ArrayList rooms = new ArrayList();
                // The children are copied into a list before any are moved, because
                // CreateRoomCluster removes rooms from this subclass.
                for (int j = 0; j < roomSubclass.GetChildrenCount(); j++)
                    rooms.Add(roomSubclass.GetChild(j));
                ClusterRooms(rooms, namePrefix, roomSubclass);
            }
        }

        private void ClusterRooms(ArrayList rooms, string namePrefix, SpaceTimeNode parentNode)
        {
            ArrayList e = PrepareForClustering(rooms);
            ArrayList clusters = Clusterizer.Cluster(e);
            // j counts only clusters that get a node, so names stay consecutive. Groups of sizes
            // 1, 3 and 2 under "lecture" become "lectureCluster0" and "lectureCluster1", and the
            // single room stays directly under the subclass.
            int j = 0;
            for (int i = 0; i < clusters.Count; i++)
            {
                ArrayList cluster = (ArrayList)clusters[i];
                if (cluster.Count > 1)
                {
                    string clusterName = namePrefix + "Cluster" + j;
                    CreateRoomCluster(cluster, clusterName, parentNode);
                    j++;
                }
            }
        }

        private void CreateRoomCluster(ArrayList cluster, string name, SpaceTimeNode parentNode)
        {
            SpaceTimeNode clusterNode = new SpaceTimeNodeImpl(_dAdapter, name);
            // The new node hangs from the subclass through an isA edge. Each room's parent edge is
            // retargeted to the cluster, and the room is moved from the subclass to the cluster.
            clusterNode.ParentEdge = new SpaceTimeEdgeImpl(parentNode.Name, XMLATTRVAL_ISA);
            for (int i = 0; i < cluster.Count; i++)
            {
                SpaceTimeNode room = (SpaceTimeNode)((ClusterElement)cluster[i]).GetObject();
                room.ParentEdge = new SpaceTimeEdgeImpl(name, XMLATTRVAL_ISA);
                clusterNode.AddChild(room);
                ((SpaceTimeNodeImpl)parentNode).RemoveChild(room.Name);
            }
            parentNode.AddChild(clusterNode);

        }

        private ArrayList PrepareForClustering(ArrayList rooms)
        {
            ArrayList elements = new ArrayList();
            for (int i = 0; i < rooms.Count; i++)
            {
                // Each element keeps the room node itself, so CreateRoomCluster can read it back
                // with GetObject.
                ClusterElement e = new ClusterElement(rooms[i], GetFeatures((SpaceTimeNode)rooms[i]));
                elements.Add(e);
            }
            return elements;
        }
        private FeatureVector GetFeatures(SpaceTimeNode room)
        {
            ArrayList v = new ArrayList();
            for (int i = 0; i < _properties.Length; i++)
            {
                // A missing property, or one of another stored type, gives -10000 for both
                // features. Rooms lacking the property therefore match each other on it.
                double min = -10000;
                double max = -10000;
                SpaceTimeProperty p = room.GetProperty(_properties[i]);
                if (p != null)
                {
                    switch (p.StoredDataType)
                    {                            
                        case SpaceTimePropertyImpl.STOREDDATA_INT:
                            min = max = p.IntValue;
                            break;
                        case SpaceTimePropertyImpl.STOREDDATA_MONEY:
                            min = max = p.MoneyValue;
                            break;
                        // A distribution contributes its bounds, so two rooms match only if both
                        // the minimum and the maximum are equal.
                        case SpaceTimePropertyImpl.STOREDDATA_PUD:
                            min = p.GetUncertaintyData().GetMin();
                            max = p.GetUncertaintyData().GetMax();
                            break;                            
                    }
                }
                v.Add(min);
                v.Add(max);
            }
            return new FeatureVector(v);
        }

        private SpaceTimeDataAdapter _dAdapter;

        private string[] _properties;

        private static readonly string XMLATTRVAL_ISA = "isA";
    }
}
