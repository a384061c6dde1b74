/*
 * Tests room requests, reservations, availability intersection and room clustering.
 * RoomRequestorImpl takes a batch of events, hands the requests out once, and applies the
 * reservations sent back until a null reply ends the round. The world's room nodes then carry the
 * new cost and availability. RoomClusterizer groups the rooms of each class under new cluster
 * nodes by chosen properties. Reservation sets the protected fields the scheduler would fill, and
 * Field reads private RoomRequest fields by reflection.
 */
using System.Collections;
using System.Reflection;
using SpaceTime.DataModel;
using Xunit;

namespace SpaceTime.Tests
{
	public class RoomsTests
	{
		/// <summary>A reservation as the scheduler sends it back.</summary>
		class Reservation : RoomReservationImpl
		{
			/// <summary>
			/// Each reservation carries a single property name and value pair.
			/// </summary>
			public Reservation(string roomId, double start, double end, string property, double value)
			{
				m__roomId = roomId;
				m__startTime = start;
				m__endTime = end;
				m__propNames = new string[] { property };
				m__propValues = new double[] { value };
			}
		}

		/// <summary>A field of a request as the scheduler reads it.</summary>
		static object Field(RoomRequest request, string name)
		{
			return typeof(RoomRequest).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(request);
		}

		[Fact]
		public void RoomRequestAndReservationsChangeTheWorld()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			RoomRequestorImpl rr = (RoomRequestorImpl)da.RoomRequestor;
			// ExecComm has no requested duration: two requests, two replies expected
			Assert.True(rr.RequestRooms(new string[] { "Plenary1", "ExecComm", "PanelA1" }, new double[] { 3, 1, 2 }));
			Assert.True(da.RoomsRequested);
			// A second batch is refused while a round is open.
			Assert.False(rr.RequestRooms(new string[] { "Plenary1" }, new double[] { 1 }));
			RoomRequest[] requests = rr.GetRoomRequests();
			Assert.Equal(2, requests.Length);
			// The requests are handed out only once; the next call finds none.
			Assert.Empty(rr.GetRoomRequests());
			// PanelA1: 1 hour as minutes; its start window (13:00-17:00) within the rooms' availability
			Assert.Equal(60, Field(requests[1], "m__duration"));
			CertainPlf window = (CertainPlf)Field(requests[1], "m__startPref");
			Assert.Equal(new double[] { 1773662400, 1773676800 }, new double[] { window.GetX(1), window.GetX(2) });

			// William Penn Ballroom the next day at 200 an hour; nothing for the other request
			rr.SubmitRoomReservation(new Reservation("WilliamPennBallroom", 1773734400, 1773741600, "cost", 200));
			Assert.True(da.RoomsRequested);
			// The null reply closes the round and marks the world as changed.
			rr.SubmitRoomReservation(null);
			Assert.False(da.RoomsRequested);
			Assert.True(da.RoomsRequestWorldChanged);
			Assert.Single(rr.GetReservations());
			SpaceTimeNode room = da.GetNodeById("WilliamPennBallroom");
			// A cost of 200 is stored as the money value 20000.
			Assert.Equal(20000, room.GetProperty("PerHourCost").MoneyValue);
			CertainPlf available = room.GetProperty("resourceLimit").GetCertainPlf();
			Assert.Same(room, room.GetProperty("resourceLimit").OwnerNode);
			// Eight points make two four-point intervals, and the reservation is the second, at
			// points 4 to 7.
			Assert.Equal(8, available.Size());
			Assert.Equal(1773734400, available.GetX(4));
			Assert.Equal(1, available.GetY(5));
			Assert.Equal(1773741600, available.GetX(7));

			// availability [1,3] [5,7] [8,11] [12,14] under a start preference at 1 from 1 to 11
			ArrayList avail = new ArrayList();
			foreach (double[] i in new double[][] { new double[] { 1, 3 }, new double[] { 5, 7 }, new double[] { 8, 11 }, new double[] { 12, 14 } })
				avail.AddRange(new double[] { i[0], 0, i[0], 1, i[1], 1, i[1], 0 });
			// The preference is 1 throughout 1..11. Expected: 2 lies in [1,3] and gives 1; 4 lies
			// between intervals and gives 0; 5.5 and 10 give 1; 12.5 lies in [12,14] past the
			// preference and gives 0.
			CertainPlf windows = PlfUtils.IntersectAvailabilities(new CertainPlfImpl(avail),
				new CertainPlfImpl(new ArrayList { 1.0, 1.0, 3.0, 1.0, 4.0, 1.0, 6.0, 1.0, 9.0, 1.0, 11.0, 1.0 }));
			Assert.Equal(new double[] { 1, 0, 1, 1, 0 }, new double[] { windows.GetYatX(2), windows.GetYatX(4),
				windows.GetYatX(5.5), windows.GetYatX(10), windows.GetYatX(12.5) });
		}

		[Fact]
		public void ClusterRoomsGroupsEachRoomClassByProperties()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			// Clusters rooms by their projectors property.
			RoomClusterizer clusterizer = new RoomClusterizer(da, "projectors");
			Assert.False(clusterizer.IsAlreadyClustered());
			clusterizer.ClusterRooms();
			Assert.True(clusterizer.IsAlreadyClustered());
			SpaceTimeNode cluster = da.GetNodeById("ballroomCluster0");
			Assert.Same(da.GetNodeById("ballroom"), cluster.Parent);
			// The ballroom class now holds only the cluster, and the cluster holds both ballrooms.
			Assert.Equal(1, da.GetNodeById("ballroom").GetChildrenCount());
			Assert.Same(cluster, da.GetNodeById("GrandBallroom").Parent);
			Assert.Same(cluster, da.GetNodeById("WilliamPennBallroom").Parent);
			Assert.Same(da.GetNodeById("meetingroomCluster0"), da.GetNodeById("ParlorD").Parent);
			// Cluster nodes are not counted as rooms.
			Assert.Equal(4, da.GetRooms().Count());

			// a last element like no other forms a cluster of its own
			ArrayList clusters = Clusterizer.Cluster(new ArrayList { new ClusterElement("a", new FeatureVector(new ArrayList { 1.0 })),
				new ClusterElement("b", new FeatureVector(new ArrayList { 2.0 })), new ClusterElement("c", new FeatureVector(new ArrayList { 1.0 })),
				new ClusterElement("d", new FeatureVector(new ArrayList { 3.0 })) });
			Assert.Equal(3, clusters.Count);
			Assert.Equal("d", ((ClusterElement)((ArrayList)clusters[2])[0]).GetObject());
		}

		[Fact]
		public void RoomsWhoseCostRangesDifferStayApart()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			// Parlor D: 3000 to 4000 an hour; Conference A: 4000
			da.GetNodeById("ParlorD").GetProperty("PerHourCost").SetUncertaintyData(
				new UncertaintyDistributionDataImpl(new ArrayList { new ItemImpl(1, "3000", "4000", null) }));
			new RoomClusterizer(da, "PerHourCost").ClusterRooms();
			// No meeting-room cluster is formed when the cost ranges differ.
			Assert.Null(da.GetNodeById("meetingroomCluster0"));
		}
	}
}
