/*
 * Tests the world-state data adapter end to end on fresh copies of a test world. It covers loading
 * nodes, properties, vendors and orders; change notifications to listeners; derived costs and
 * budgets; the background backup and its reload; plugins listed in plugins.sys; the remoted
 * server; edges on nodes added after loading; and culture-independent numbers. Each test copies
 * the world first, because loading and changes write files into it. The class joins the "Remoting"
 * collection, so xUnit never runs it in parallel with other members of that collection; channel
 * registration in .NET Remoting is process-wide.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Threading;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ch.Elca.Iiop;
using Microsoft.CSharp;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using Xunit;

namespace SpaceTime.Tests
{
	[Collection("Remoting")]
	public class DataModelTests
	{
		/// <summary>
		/// Listener that records each node change with its summary and each global score. Both
		/// lists are locked because a test polls GlobalScores with WaitFor while notifications may
		/// come from another thread.
		/// </summary>
		class Recorder : ChangeListener
		{
			public ArrayList Changes = new ArrayList();
			public ArrayList GlobalScores = new ArrayList();
			public void WorldStateNodeChanged(SpaceTimeNode node, NodeChangeSummary summary) { lock (Changes) Changes.Add(new object[] { node, summary }); }
			public void WorldStateNodeAdded(SpaceTimeNode node) { }
			public void WorldStateGlobalScoreUpdated(double score) { lock (GlobalScores) GlobalScores.Add(score); }
			public void WorldStateNodeScoreUpdated(string nodeId, double score) { }
		}

		[Fact]
		public void LoadsWorldWithNodesValuesVendorsAndOrderChanges()
		{
			// without a backup in save/ the vendor orders come from db/vendorOrders.xml
			string world = WorldFolder.Copy();
			// Deleting the .ord backups from save/ makes the orders manager fall back to the db
			// file.
			foreach (string f in Directory.GetFiles(world + "/save", "*.ord"))
				File.Delete(f);
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeNode room = da.GetNodeById("ConferenceA");
			Assert.True(room.IsA("meetingroom") && room.IsA("room"));
			Assert.Equal(4000, room.GetProperty("PerHourCost").MoneyValue);
			Assert.Equal("Conference A", room.GetDisplayName());
			// WilliamPennBallroom's rate is stored as an uncertain distribution rather than a
			// plain money value.
			Assert.Equal(SpaceTimePropertyImpl.STOREDDATA_PUD, da.GetNodeById("WilliamPennBallroom").GetProperty("PerHourCost").StoredDataType);
			Assert.Equal(3, da.GetNodeById("Plenary1").GetProperty("startPref").GetCertainPlf().Size());
			Assert.Equal(7200, da.GetNodeById("Plenary1").GetEdge("assignTo").GetProperty("assignedDuration").IntValue);
			Assert.Null(da.GetNodeById("nowhere"));
			Assert.Equal(4, da.GetRooms().Count());
			Assert.Equal(5, da.GetRequests().Count());

			Assert.Equal(3, da.GetVendorsManager().GetAllVendorIds().Length);
			OrdersManager om = da.GetOrdersManager();
			// 11 orders and the 2 split from the multiorder
			Assert.Equal(11, om.GetAllConfirmedOrderIds().Length);
			Assert.Empty(om.GetAllOrderIds());
			Assert.Equal(1, om.CancellationsCount());
			Assert.Equal("security", om.CancellationAt(0).GetOldOrder().Service);
			// grass totalCurrentCost = rooms + vendors
			SpaceTimeNode grass = da.GetNodeById("grass");
			Assert.Equal(grass.GetProperty("currentRoomsCost").MoneyValue + grass.GetProperty("currentVendorsCost").MoneyValue,
				grass.GetProperty("totalCurrentCost").MoneyValue);
		}

		[Fact]
		public void ChangeReachesListenerWithSummary()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			Recorder r = new Recorder();
			da.AddGlobalChangeListener(r);
			SpaceTimeNode ev = da.GetNodeById("ExecComm");
			ev.GetProperty("estimatedAttendance").SetIntValue(14);
			// The world's default rules write minCapacity too; the notification of the change itself comes last.
			object[] change = (object[])r.Changes[r.Changes.Count - 1];
			Assert.Same(ev, change[0]);
			NodeChangeSummary s = (NodeChangeSummary)change[1];
			// The first changed property in the summary is the one whose setter raised the
			// notification.
			Assert.Equal("estimatedAttendance", s._propertiesChanged[0]._sourceId);
		}

		[Fact]
		public void CostsAndBudgetFollowChanges()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			SpaceTimeNode grass = da.GetNodeById("grass");
			int rooms = grass.GetProperty("currentRoomsCost").MoneyValue;
			int total = grass.GetProperty("totalCurrentCost").MoneyValue;
			// Plenary1: GrandBallroom at 20000 an hour, 7200 s -> 3600 s saves 20000
			da.GetNodeById("Plenary1").GetEdge("assignTo").GetProperty("assignedDuration").SetIntValue(3600);
			// 20000 an hour for 3600 s fewer is 20000 less. The drop reaches both grass's rooms
			// total and its overall total at once, without any explicit recompute call.
			Assert.Equal(rooms - 20000, grass.GetProperty("currentRoomsCost").MoneyValue);
			Assert.Equal(total - 20000, grass.GetProperty("totalCurrentCost").MoneyValue);
			// The room's own cost now covers only the one hour still booked.
			Assert.Equal(20000, da.GetNodeById("GrandBallroom").GetProperty("currentRoomCost").MoneyValue);
			// ParlorD rate 3000 -> 5000 with 7200 s booked adds 4000
			da.GetNodeById("ParlorD").GetProperty("PerHourCost").SetMoneyValue(5000);
			// Measured against the figure saved before both changes: minus 20000 for the shorter
			// plenary, plus 4000 for ParlorD's higher rate, giving minus 16000.
			Assert.Equal(rooms - 16000, grass.GetProperty("currentRoomsCost").MoneyValue);

			grass.GetProperty("crisisBudget").SetMoneyValue(700000);
			// totalBudget is derived, and reads the new crisis budget as soon as the setter
			// returns.
			Assert.Equal(5200000, grass.GetProperty("totalBudget").MoneyValue);
		}

		[Fact]
		public void BackupIsWrittenAfterChangesAndReadBack()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			((VendorImpl)da.GetVendorsManager().GetVendor("av1")).SetItemCost("computerProjector", "7777");
			((VendorsManagerImpl)da.GetVendorsManager()).ItemsHierarchy.supportsService("avItem", "catering", ServiceSupport.No);
			((VendorsManagerImpl)da.GetVendorsManager()).ItemsHierarchy.supportsService("computerProjector", "security", ServiceSupport.No);
			da.GetNodeById("ExecComm").GetProperty("estimatedAttendance").SetIntValue(19);
			// Polls until the backup file exists and the adapter no longer reports that a backup
			// is required.
			Assert.True(WorldFolder.WaitFor(() => File.Exists(world + "/save/worldstate.stp") && !da.BackupRequired));
			// Taking and releasing the lock waits out a write still in progress, so the file is
			// complete before it is parsed.
			lock (da) { }	// the backup is written under the adapter's lock

			SpaceTimeDataAdapterImpl restored = SpaceTimeDataAdapterImpl.Load(world + "/save/worldstate.stp", world);
			Assert.Equal("7777", restored.GetVendorsManager().GetVendor("av1").GetItemCost("computerProjector"));
			Assert.Equal(ServiceSupport.No, ((VendorsManagerImpl)restored.GetVendorsManager()).ItemsHierarchy.supportsService("avItem", "catering"));
			// Only catering was switched off for avItem, so its av support must come back
			// unchanged as Yes.
			Assert.Equal(ServiceSupport.Yes, ((VendorsManagerImpl)restored.GetVendorsManager()).ItemsHierarchy.supportsService("avItem", "av"));
			Assert.Equal(ServiceSupport.No, ((VendorsManagerImpl)restored.GetVendorsManager()).ItemsHierarchy.supportsService("computerProjector", "security"));
			Assert.Equal(19, restored.GetNodeById("ExecComm").GetProperty("estimatedAttendance").IntValue);
			Assert.Equal(3, restored.GetNodeById("Plenary1").GetProperty("startPref").GetCertainPlf().Size());
			Assert.Equal(da.GetOrdersManager().GetAllConfirmedOrderIds().Length, restored.GetOrdersManager().GetAllConfirmedOrderIds().Length);
		}

		[Fact]
		public void ChangesAfterRescoreReachEveryListenerAndScoresStay()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			Recorder r = new Recorder();
			da.AddGlobalChangeListener(r);
			SpaceTimeNodeImpl ev = (SpaceTimeNodeImpl)da.GetNodeById("Plenary1");
			// The score is set by hand before the change below triggers a rescore, so the test can
			// check that it survives.
			ev.Score = 0.5;
			da.GetNodeById("ExecComm").GetProperty("estimatedAttendance").SetIntValue(14);
			// At least one global score notification shows that a rescore has run.
			Assert.True(WorldFolder.WaitFor(() => { lock (r.GlobalScores) return r.GlobalScores.Count > 0; }));
			// Plenary1: GrandBallroom at 20000 an hour, 7200 s -> 9000 s adds 10000
			SpaceTimeNode grass = da.GetNodeById("grass");
			int rooms = grass.GetProperty("currentRoomsCost").MoneyValue;
			ev.GetEdge("assignTo").GetProperty("assignedDuration").SetIntValue(9000);
			Assert.Equal(rooms + 10000, grass.GetProperty("currentRoomsCost").MoneyValue);
			// After the rescore and a further change, Plenary1 still carries the score set above.
			Assert.Equal(0.5, ev.Score);
		}

		[Fact]
		public void PluginFromPluginsFileIsRegistered()
		{
			string world = WorldFolder.Copy();
			// Compiles a listener plugin against the data model's assembly, straight into the
			// world's lib folder, where plugins.sys refers to it by file and class name.
			CompilerParameters p = new CompilerParameters(new string[] { typeof(SpaceTimeDataAdapter).Assembly.Location },
				world + "/lib/Counter.dll");
			CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(p,
				"using SpaceTime.DataModel; public class Counter : ChangeListener {" +
				" SpaceTimeDataAdapter _da; public Counter(SpaceTimeDataAdapter da) { _da = da; }" +
				" public void WorldStateNodeChanged(SpaceTimeNode n, NodeChangeSummary s) { System.IO.File.WriteAllText(_da.WorkingPath + \"/temp/changed.txt\", n.Name); }" +
				" public void WorldStateNodeAdded(SpaceTimeNode n) {} public void WorldStateGlobalScoreUpdated(double s) {}" +
				" public void WorldStateNodeScoreUpdated(string id, double s) {} }");
			Assert.False(res.Errors.HasErrors);
			// plugins.sys is written before Load, because plugins are registered while the world
			// loads.
			File.WriteAllText(world + "/db/plugins.sys", "<plugins><plugin source=\"Counter.dll\" className=\"Counter\"/></plugins>");
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			da.GetNodeById("ParlorD").GetProperty("TheaterCapacity").SetIntValue(40);
			// The file is read right after the setter, so the plugin must be notified before
			// SetIntValue returns.
			Assert.Equal("ParlorD", File.ReadAllText(world + "/temp/changed.txt"));
		}

		[Fact]
		public void ServerResumesFromBackedUpWorldState()
		{
			string world = WorldFolder.Copy();
			// The backup in save/ differs from the db file only in a capacity of 35 raised to 41,
			// so reading 41 proves the server started from the backup.
			File.WriteAllText(world + "/save/worldstate.stp", File.ReadAllText(world + "/db/worldstate.stp")
				.Replace("<p type=\"TheaterCapacity\">35</p>", "<p type=\"TheaterCapacity\">41</p>"));
			IiopClientChannel client = new IiopClientChannel();
			// The client channel is registered process-wide; unregistering it in finally lets
			// later remoting tests register one again.
			ChannelServices.RegisterChannel(client, false);
			Process server = WorldFolder.StartProgram("SpaceTimeDataModel", world);
			try
			{
				// Reading the first output line blocks until the server announces it is published,
				// so the connection is not attempted too early.
				Assert.Contains("published", server.StandardOutput.ReadLine());
				SpaceTimeDataAdapter remote = (SpaceTimeDataAdapter)RemotingServices.Connect(typeof(SpaceTimeDataAdapter),
					"iiop://localhost:8087/SpaceTimeDataModel");
				Assert.Equal(41, remote.GetNodeById("ParlorD").GetProperty("TheaterCapacity").IntValue);
			}
			finally
			{
				server.Kill();
				ChannelServices.UnregisterChannel(client);
			}
		}

		/// <summary>A node object of another class than SpaceTimeNodeImpl; every call returns null.</summary>
		class OtherNode : RealProxy
		{
			public OtherNode() : base(typeof(SpaceTimeNode)) { }
			public override IMessage Invoke(IMessage msg) { return new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg); }
		}

		[Fact]
		public void EdgeChangesOfARequestAddedLaterAndOfAnotherNodeObject()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			SpaceTimeNode grass = da.GetNodeById("grass");
			int rooms = grass.GetProperty("currentRoomsCost").MoneyValue;
			// a request added after the load, booked into ParlorD (3000 an hour) for 3600 s, then moved to ConferenceA (4000)
			SpaceTimeNodeImpl talk = new SpaceTimeNodeImpl(da, "LateTalk");
			da.GetNodeById("request").AddChild(talk);
			SpaceTimeEdgeImpl booking = new SpaceTimeEdgeImpl("ParlorD", "assignTo");
			SpaceTimeProperty duration = da.CreateProperty("assignedDuration");
			duration.SetIntValue(3600);
			booking.AddProperty(duration);
			talk.AddEdge(booking);
			// A request added after loading is still followed: 3600 s at ParlorD's 3000 an hour
			// adds 3000.
			Assert.Equal(rooms + 3000, grass.GetProperty("currentRoomsCost").MoneyValue);
			booking.Target = "ConferenceA";
			// Retargeting the edge replaces the old room's share rather than adding to it: the
			// total rises by 4000 instead of 3000.
			Assert.Equal(rooms + 4000, grass.GetProperty("currentRoomsCost").MoneyValue);

			SpaceTimeEdgeImpl edge = new SpaceTimeEdgeImpl("ParlorD", "assignTo");
			// The owner is of a foreign class whose every call returns null. Setting Type and
			// Target must still store the values as given.
			edge.OwnerNode = (SpaceTimeNode)new OtherNode().GetTransparentProxy();
			edge.Type = "fixTo";
			edge.Target = "ConferenceA";
			Assert.Equal("fixTo", edge.Type);
			Assert.Equal("ConferenceA", edge.Target);
		}

		[Fact]
		public void NumbersReadAndComputedAlikeUnderACommaCulture()
		{
			string world = WorldFolder.Copy();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under de-DE the comma is the decimal separator. These values come out right only if
			// parsing and formatting do not depend on the thread culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(0.5, new ParametersImpl(world).movingPenaltyValue);
				// Two breakpoints at x 0 and 3600, whose y values are given as the texts "1.5" and
				// "-2".
				YUncertainPlfImpl y = new YUncertainPlfImpl(new ArrayList { 0.0, 3600.0 },
					new ArrayList { new UncertaintyDistributionDataImpl("1.5"), new UncertaintyDistributionDataImpl("-2") });
				Assert.Equal(1.5, y.ConvertToCertainPlf().GetY(0));
				// y = x + 2 from 0 to 10; half the mass at 0, the function's first x, half at 2.5
				CertainPlfImpl plf = new CertainPlfImpl(new ArrayList { 0.0, 2.0, 10.0, 12.0 });
				UncertaintyDistributionData d = new UncertaintyDistributionDataImpl(new ArrayList {
					new ItemImpl(0.5f, "0", "0", null), new ItemImpl(0.5f, "2.5", "2.5", null) });
				// The mean is 0.5 × (0 + 2) + 0.5 × (2.5 + 2) = 3.25. Each of the two values lies
				// 1.25 from that mean, so the standard deviation is 1.25.
				Assert.Equal(3.25, plf.Mean(d), 6);
				Assert.Equal(1.25, plf.StDev(d), 6);
				// With only negative y values, the maximum is the larger of them, -2.
				Assert.Equal(-2, new CertainPlfImpl(new ArrayList { 0.0, -3.0, 3600.0, -2.0 }).GetMaxY());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
