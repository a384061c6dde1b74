/*
 * Tests the vendor orders review window Form1, order repair and multiorder splitting, catalogue
 * publishing, and the cost totals of confirmed orders. Form1 reads the world from a remoted data
 * adapter, so Served publishes the adapter over an IIOP channel on port 8087 under the name
 * SpaceTimeDataModel, runs the body, then disconnects and unregisters. The Remoting collection
 * keeps these tests from running in parallel, so only one of them holds the port at a time.
 * Repairs are run through Run, which calls static methods of SpaceTimeMain types by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;
using System.Xml;
using Ch.Elca.Iiop;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using vendorOrdersUI;
using Xunit;

namespace SpaceTime.Tests
{
	[Collection("Remoting")]
	public class VendorOrdersTests
	{
		/// <summary>Publishes the world the way the data model server does, at the address Form1 connects to.</summary>
		static void Served(SpaceTimeDataAdapterImpl da, Action run)
		{
			// The channel is registered before the adapter is marshalled, and finally undoes both
			// so the next test can bind the port again.
			IiopChannel server = new IiopChannel(8087);
			ChannelServices.RegisterChannel(server, false);
			try
			{
				RemotingServices.Marshal(da, "SpaceTimeDataModel");
				run();
			}
			finally
			{
				RemotingServices.Disconnect(da);
				ChannelServices.UnregisterChannel(server);
			}
		}

		static Panel Rows(Form1 form)
		{
			// Single throws unless the form holds exactly one Panel.
			return form.Controls.OfType<Panel>().Single();
		}

		static Order Confirmed(OrdersManager om, string externalId)
		{
			// The first internal id that the external id maps to.
			return om.GetConfirmedOrder(((OrdersManagerImpl)om).GetIdByExternalId(externalId)[0]);
		}

		static void Run(string type, string method, params object[] args)
		{
			// The type is looked up in the data adapter's assembly, and the args must match the
			// method's parameters exactly.
			typeof(SpaceTimeDataAdapterImpl).Assembly.GetType("SpaceTimeMain." + type).GetMethod(method).Invoke(null, args);
		}

		/// <summary>The world with Plenary 1 not yet placed in a room.</summary>
		static SpaceTimeDataAdapterImpl LoadWithUnplacedEvent()
		{
			string world = WorldFolder.Copy();
			// Removing Plenary1's assignTo edge leaves it without a room or time.
			WorldFolder.Edit(world + "/db/worldstate.stp", "<edge to=\"GrandBallroom\" type=\"assignTo\"><p type=\"assignedStart\">1773651600</p><p type=\"assignedDuration\">7200</p></edge>", "");
			return WorldFolder.Load(world);
		}

		[Fact]
		public void ReviewWindowListsChangesFromServerAndAcceptsAll()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			OrdersManager om = da.GetOrdersManager();
			// Captured before accepting, so the counts can be compared afterwards.
			long[] pending = om.GetAllOrderIds();
			Served(da, () =>
			{
				using (Form1 form = new Form1())
				{
					Control[] rows = Rows(form).Controls.Cast<Control>().ToArray();
					// One row label per change, in add, modify, cancel order.
					Assert.Equal(new[] { "add", "modify", "cancel" }, rows.OfType<Label>().Select(l => l.Text));
					string[] text = rows.OfType<RichTextBox>().Select(r => r.Text.Replace("\n", " ")).ToArray();
					Assert.Equal("Add an order for Uniformed guard from Campus Security. The new order is for Panel A1 in Parlor D on 3/16/2026 from 13:00 to 14:00. The number to order is 2 and the cost is $60.", text[0].Trim());
					Assert.Contains("Computer projector from CMU Audio Visual. The new order is for Workshop 1a in Conference A on 3/16/2026 from 10:00 to 11:30. The number to order is 2.", text[1]);
					Assert.Contains("Plain clothes guard from Campus Security. The order is for Sponsor Social in William Penn Ballroom on 3/16/2026 from 18:00 to 21:00.", text[2]);
					// The default mode shows no per-row check boxes.
					Assert.Empty(Rows(form).Controls.OfType<CheckBox>());

					Label accept = form.Controls.OfType<Label>().Single(l => l.Text == "Accept All Changes");
					// OnClick is protected, so the click on the label is raised by reflection.
					typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(accept, new object[] { EventArgs.Empty });
				}
			});
			// the pending orders (the new schedule) replaced the confirmed ones on the server
			Assert.Empty(om.GetAllOrderIds());
			Order[] confirmed = om.GetAllConfirmedOrderIds().Select(id => om.GetConfirmedOrder(id)).ToArray();
			// The pending orders have become the confirmed set: it includes PanelA1's security and
			// no longer includes SponsorSocial's.
			Assert.Equal(pending.Length, confirmed.Length);
			Assert.Contains(confirmed, o => o.EventId == "PanelA1" && o.Service == "security");
			Assert.DoesNotContain(confirmed, o => o.EventId == "SponsorSocial" && o.Service == "security");
		}

		[Fact]
		public void CheckAllTicksEveryRowWhenOrdersAreNotConfirmedAsAWhole()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			((ParametersImpl)da.GetParameters()).SetParameter("autoOrdering", "full");
			Served(da, () =>
			{
				using (Form1 form = new Form1("partial"))
				{
					form.Controls.OfType<CheckBox>().Single(c => c.Text == "Check All").Checked = true;
					CheckBox[] boxes = Rows(form).Controls.OfType<CheckBox>().ToArray();
					Assert.Equal(3, boxes.Length);
					Assert.All(boxes, b => Assert.True(b.Checked));
				}
			});
		}

		[Fact]
		public void ReviewWindowWithoutServerShowsNoChanges()
		{
			using (Form1 form = new Form1())
				Assert.Equal("No recommended changes", Rows(form).Controls[0].Text);
		}

		[Theory]
		[InlineData("xmlVendorQuestionDisplay", "vendorQuestions.xml", "What does Maximal Catering charge for one Small buffet lunch?")]
		[InlineData("xmlRoomQuestionsDisplay", "roomQuestions.xml", "How many people does Conference A seat theater style?")]
		public void QuestionFileShowsOnePanelPerQuestion(string mode, string file, string first)
		{
			// The mode picks which question file display the form shows.
			using (Form1 form = new Form1(mode, Path.Combine(WorldFolder.Repository, "tests", file)))
			{
				RichTextBox[] questions = Rows(form).Controls.OfType<RichTextBox>().ToArray();
				Assert.Equal(2, questions.Length);
				Assert.Equal(first, questions[0].Text);
			}
		}

		[Fact]
		public void ConfirmedOrderIsRepairedAndCountedThenCompletedFromTheWorld()
		{
			SpaceTimeDataAdapterImpl da = LoadWithUnplacedEvent();
			OrdersManager om = da.GetOrdersManager();
			Order o = Confirmed(om, "1011");
			// confirming filled the vendor (the only one selling the item) and the cost (30 x 1800)
			Assert.Equal("catering1", o.VendorId);
			// 30 × 1800 = 54000.
			Assert.Equal(54000, o.Cost);
			SpaceTimeNode grass = da.GetNodeById("grass");
			// The grass node's vendor cost is the sum of all confirmed order costs.
			Assert.Equal(om.GetAllConfirmedOrderIds().Sum(id => om.GetConfirmedOrder(id).Cost), grass.GetProperty("currentVendorsCost").MoneyValue);
			Assert.Equal("unknown", o.EventId);

			// SimpleRepair's run: the one event in the order's room that uses catering
			Run("SimpleRepair", "repairSimple", da, true, o.Id);
			Assert.Equal("ExecComm", o.EventId);
			Assert.Equal(1773651600, o.StartTime);
			Assert.Equal(3600, o.Duration);

			// confirming fills an unknown (-1) cost or count from the price: per hour (a half hour
			// of 1200 at 800 an hour is 3 microphones) and per item
			Func<Order, Order> confirm = order => om.GetConfirmedOrder(((OrdersManagerImpl)om).AddConfirmedOrder(order));
			Assert.Equal(5000, confirm(new OrderImpl("ExecComm", "av", 2, "av1", "computerProjector", -1, "ParlorD", 1773651600, 3600)).Cost);
			Assert.Equal(3, confirm(new OrderImpl("ExecComm", "av", -1, "av1", "wirelessMic", 1200, "ParlorD", 1773651600, 1800)).Count);
			// 54000 / 1800 = 30 items.
			Assert.Equal(30, confirm(new OrderImpl("ExecComm", "catering", -1, "catering1", "smallBuffetLunchRegular", 54000, "ParlorD", 1773651600, 3600)).Count);

			// with the service unknown, two events left in Parlor D at the same hour give their start and duration
			da.GetNodeById("PanelA1").GetEdge("assignTo").GetProperty("assignedStart").SetIntValue(1773651600);
			Order open = confirm(new OrderImpl("unknown", "unknown", 2, "unknown", "unknown", -1, "ParlorD", -1, -1));
			Run("SimpleRepair", "repairSimple", da, true, open.Id);
			Assert.Equal("unknown", open.EventId);
			Assert.Equal(1773651600, open.StartTime);
			Assert.Equal(3600, open.Duration);
		}

		[Fact]
		public void MultiorderIsRepairedAndSplitIntoDerivedOrders()
		{
			SpaceTimeDataAdapterImpl da = LoadWithUnplacedEvent();
			OrdersManagerImpl om = (OrdersManagerImpl)da.GetOrdersManager();
			Multiorder m = om.GetMultiorder(om.GetAllMultiorderIds().Single());
			Assert.Equal("catering1", m.VendorId);
			// 150 × 1800 + 150 × 600 = 360000, split over derived orders of 270000 and 90000.
			Assert.Equal(150 * 1800 + 150 * 600, m.Cost);
			Assert.Equal(new[] { 90000, 270000 }, om.GetIdByExternalId("1012").Select(id => om.GetConfirmedOrder(id).Cost).OrderBy(c => c));

			// MultiToSimpleOrder's run
			Run("MultiToSimpleOrder", "repairMulti", da, true, -1L);
			Run("MultiToSimpleOrder", "convertToSimple", da, -1L);
			Assert.Equal("SponsorSocial", m.EventId);
			Assert.Equal(1773684000, m.StartTime);
			Assert.Equal(10800, m.Duration);
			// Only the derived orders that now belong to SponsorSocial.
			Order[] split = om.GetIdByExternalId("1012").Select(id => om.GetConfirmedOrder(id)).Where(o => o.EventId == "SponsorSocial").ToArray();
			Assert.Equal(new[] { "drinksPastryRegular", "smallBuffetLunchRegular" }, split.Select(o => o.ItemId).OrderBy(i => i));
			Assert.All(split, o => Assert.Equal(10800, o.Duration));

			// Builds a multiorder in ParlorD, with a start of -1 when the event is unknown; units
			// come as flat triples of service, item and count.
			Func<string, string, int, int, string, string[], Multiorder> add = (ev, vendor, cost, dur, ext, units) =>
			{
				Multiorder mo = om.CreateMultiorder(ev, vendor, cost, "ParlorD", ev == "unknown" ? -1 : 1773651600, dur, ext, "");
				for (int i = 0; i < units.Length; i += 3)
					mo.AddUnit(new MultiorderUnitImpl(units[i], units[i + 1], int.Parse(units[i + 2])));
				om.AddMultiorder(mo);
				return mo;
			};
			// Lists each derived order as item and cost, sorted for stable comparison.
			Func<string, string[]> derived = ext => om.GetIdByExternalId(ext).Select(id => om.GetConfirmedOrder(id)).Select(o => o.ItemId + " " + o.Cost).OrderBy(d => d).ToArray();
			// a unit's unknown item leaves the vendor to the other unit's item
			Multiorder lunch = add("unknown", "unknown", -1, 3600, "2001", new[] { "catering", "unknown", "30", "catering", "smallBuffetLunchRegular", "30" });
			Assert.Equal("catering1", lunch.VendorId);
			// The unit with the unknown item keeps cost -1.
			Assert.Equal(new[] { "smallBuffetLunchRegular 54000", "unknown -1" }, derived("2001"));
			// a half hour of 1200 at 800 an hour is 3 microphones
			Assert.Equal(3, add("ExecComm", "av1", 1200, 1800, "2002", new[] { "av", "wirelessMic", "-1" }).GetUnitAt(0).ItemCount);
			// a unit whose price the vendor does not know takes what is left of the total, even as the second unit
			((VendorImpl)da.GetVendorsManager().GetVendor("catering1")).SetItemCost("drinksPastryRegular", "unknown");
			add("ExecComm", "catering1", 60000, 3600, "2003", new[] { "catering", "smallBuffetLunchRegular", "30", "catering", "drinksPastryRegular", "30" });
			// 60000 − 54000 leaves 6000 for the unpriced drinks unit.
			Assert.Equal(new[] { "drinksPastryRegular 6000", "smallBuffetLunchRegular 54000" }, derived("2003"));

			// with a unit's service unknown, two events left in Parlor D at the same hour give their start and duration
			da.GetNodeById("PanelA1").GetEdge("assignTo").GetProperty("assignedStart").SetIntValue(1773651600);
			Multiorder open = add("unknown", "av1", -1, -1, "2004", new[] { "unknown", "unknown", "2" });
			Run("MultiToSimpleOrder", "repairMulti", da, true, open.Id);
			Assert.Equal("unknown", open.EventId);
			Assert.Equal(1773651600, open.StartTime);
			Assert.Equal(3600, open.Duration);
		}

		[Fact]
		public void PublishWritesTheVendorCatalogueToDb()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			((VendorImpl)da.GetVendorsManager().GetVendor("av1")).SetItemCost("wirelessMic", "950");
			// Writes the vendors file into the world's db folder, including the changed price.
			VendorOrdersLoader.Publish(da.GetVendorsManager(), da.GetOrdersManager(), world);
			XmlDocument doc = new XmlDocument();
			doc.Load(world + "/db/vendors.ord");
			Assert.Equal("950", doc.SelectSingleNode("//vendor[id='av1']/items/item[id='wirelessMic']/cost").InnerText);
		}

		[Fact]
		public void RemovingOrClearingConfirmedOrdersUpdatesTheCosts()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			OrdersManagerImpl om = (OrdersManagerImpl)da.GetOrdersManager();
			SpaceTimeNode grass = da.GetNodeById("grass");
			// Captured before removal, to compare against afterwards.
			int vendors = grass.GetProperty("currentVendorsCost").MoneyValue;
			int total = grass.GetProperty("totalCurrentCost").MoneyValue;
			int cost = Confirmed(om, "1008").Cost;
			om.RemoveConfirmedOrderByExternalId("1008");
			Assert.Equal(vendors - cost, grass.GetProperty("currentVendorsCost").MoneyValue);
			// The removed order's cost comes off both the vendor total and the overall total.
			Assert.Equal(total - cost, grass.GetProperty("totalCurrentCost").MoneyValue);
			// confirming all with no pending orders leaves no confirmed order or multiorder to pay for
			om.ClearOrders();
			// Pending orders are cleared first, so confirming all leaves nothing confirmed.
			om.ConfirmAllOrders();
			Assert.Equal(0, grass.GetProperty("currentVendorsCost").MoneyValue);
			Assert.Empty(om.GetAllMultiorderIds());
		}

		[Fact]
		public void CancellationOfAnOrderInARoomNotInTheWorldIsListed()
		{
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(WorldFolder.Copy());
			((OrderImpl)da.GetOrdersManager().CancellationAt(0).GetOldOrder()).SetRoomId("Annex");
			Served(da, () =>
			{
				using (Form1 form = new Form1())
				{
					string[] text = Rows(form).Controls.OfType<RichTextBox>().Select(r => r.Text.Replace("\n", " ")).ToArray();
					Assert.Contains(text, t => t.Contains("Plain clothes guard from Campus Security. The order is for Sponsor Social in Unknown on 3/16/2026"));
				}
			});
		}
	}
}
