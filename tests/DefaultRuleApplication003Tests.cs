using System.Collections;
using System.Xml;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using Xunit;

namespace SpaceTime.Tests
{
	public class DefaultRuleApplication003Tests
	{
		static XmlNode Rules()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(WorldFolder.Repository + "/tests/data/rules003.xml");
			return doc.DocumentElement;
		}

		static SpaceTimeMain.DefaultRuleApplication Engine(SpaceTimeDataAdapter da, string world)
		{
			return new SpaceTimeMain.DefaultRuleApplication(da, world + "/db/RuleFunctions.cs", "RuleFunctions", "SpaceTimeMain");
		}

		[Fact]
		public void RoomAndEventRulesSetDefaults()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);
			Assert.True(dra.applyRoomRules(da, Rules(), new ArrayList { "GrandBallroom", "WilliamPennBallroom", "ConferenceA" }));
			SpaceTimeProperty max = da.GetNodeById("GrandBallroom").GetProperty("maxCapacity");
			Assert.Equal(500, max.IntValue);
			Assert.True(max.IsDefault);
			Assert.Equal(4, max.Priority);
			// a meeting room is no ballroom; an uncertain rate gives an uncertain cost
			Assert.Null(da.GetNodeById("ConferenceA").GetProperty("maxCapacity"));
			Assert.Equal(8000, da.GetNodeById("ConferenceA").GetProperty("currentRoomCost").MoneyValue);
			UncertaintyDistributionData cost = da.GetNodeById("WilliamPennBallroom").GetProperty("currentRoomCost").GetUncertaintyData();
			Assert.Equal("30000-36000", cost.GetItem(0).Low + "-" + cost.GetItem(0).High);

			Assert.True(dra.applyEventRules(da, Rules(), new ArrayList { "ExecComm" }));
			Assert.Equal(18, da.GetNodeById("ExecComm").GetProperty("minCapacity").IntValue);
		}

		[Fact]
		public void ProductOfTwoUncertainValuesHasTheProductOfTheirMeans()
		{
			// William Penn Ballroom: PerHourCost half 15000-18000, half 18000-22000 (mean 18250); seats 10-20 (mean 15)
			string world = WorldFolder.Copy();
			WorldFolder.Edit(world + "/db/worldstate.stp",
				"<p type=\"ClassroomCapacity\">180</p>", "<p type=\"ClassroomCapacity\"><pud><piece prob=\"1\" low=\"10\" high=\"20\"/></pud></p>");
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			XmlDocument rules = new XmlDocument();
			rules.LoadXml("<rules><rule id='seatHourCost' type='room'><p type='priority'>3</p>" +
				"<p type='variables'><x name='ClassroomCapacity'/><x name='PerHourCost'/></p><p type='defaults'><x type='currentRoomCost'>" +
				"<computation id='c1'><v1>ClassroomCapacity</v1><v2>PerHourCost</v2></computation><value>c1</value></x></p></rule></rules>");
			Assert.True(Engine(da, world).applyRoomRules(da, rules.DocumentElement, new ArrayList { "WilliamPennBallroom" }));
			UncertaintyDistributionData cost = da.GetNodeById("WilliamPennBallroom").GetProperty("currentRoomCost").GetUncertaintyData();
			Assert.InRange(cost.GetAverage(), 15 * 18250 * 0.99, 15 * 18250 * 1.01);
			Assert.True(cost.GetMin() >= 150000 && cost.GetMax() <= 440000);
		}

		[Fact]
		public void CostAndBumpingRulesSetFunctionsOfTheHighestPriority()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);
			Assert.True(dra.applyCostRules(da, Rules(), 2));
			VendorsManager vm = da.GetVendorsManager();
			Assert.Equal(5000000, vm.GetCostFunction().GetX(1));
			Assert.Equal(4, vm.GetCostFunctionPriority());

			// a rule applies only above the function's present priority
			Assert.False(dra.applyBumpingRules(da, Rules(), 5));
			Assert.True(dra.applyBumpingRules(da, Rules(), 2));
			Assert.Equal(1000000, da.BumpingPenaltyFunction.GetX(1));
			Assert.Equal(5, da.BumpingPenaltyFunctionPriority);
		}
	}
}
