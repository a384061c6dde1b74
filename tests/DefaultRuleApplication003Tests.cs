/*
 * Tests the rule engine SpaceTimeMain.DefaultRuleApplication, which applies room, event, cost and
 * bumping rules from XML onto a loaded world, using the functions in db/RuleFunctions.cs. The
 * tests cover defaults with priorities, rules without a priority, products of uncertain values,
 * effects that cannot be computed, and preconditions on uncertain properties. WorldFolder.Edit
 * patches the copied files before the world is loaded, because the files are only read at load
 * time.
 */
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
			// The engine takes the rule-function source file, the class name RuleFunctions and the
			// namespace SpaceTimeMain.
			return new SpaceTimeMain.DefaultRuleApplication(da, world + "/db/RuleFunctions.cs", "RuleFunctions", "SpaceTimeMain");
		}

		[Fact]
		public void RoomAndEventRulesSetDefaults()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);
			// The call returns true once the rules have been applied to the listed rooms.
			Assert.True(dra.applyRoomRules(da, Rules(), new ArrayList { "GrandBallroom", "WilliamPennBallroom", "ConferenceA" }));
			SpaceTimeProperty max = da.GetNodeById("GrandBallroom").GetProperty("maxCapacity");
			Assert.Equal(500, max.IntValue);
			Assert.True(max.IsDefault);
			// The stored value is flagged as a default and carries the priority of the rule that
			// wrote it, 4.
			Assert.Equal(4, max.Priority);
			// a meeting room is no ballroom; an uncertain rate gives an uncertain cost
			Assert.Null(da.GetNodeById("ConferenceA").GetProperty("maxCapacity"));
			Assert.Equal(8000, da.GetNodeById("ConferenceA").GetProperty("currentRoomCost").MoneyValue);
			UncertaintyDistributionData cost = da.GetNodeById("WilliamPennBallroom").GetProperty("currentRoomCost").GetUncertaintyData();
			// The first piece of the rate, 15000 to 18000, doubled, gives 30000 to 36000.
			Assert.Equal("30000-36000", cost.GetItem(0).Low + "-" + cost.GetItem(0).High);

			Assert.True(dra.applyEventRules(da, Rules(), new ArrayList { "ExecComm" }));
			Assert.Equal(18, da.GetNodeById("ExecComm").GetProperty("minCapacity").IntValue);

			// a rule with no priority fills a missing value once
			XmlDocument spare = new XmlDocument();
			spare.LoadXml("<rules><rule id='spare' type='room'><p type='defaults'><x type='maxCapacity'><value>40</value></x></p></rule></rules>");
			// The spare rule has no priority tag. ConferenceA had no maxCapacity, so the rule
			// fills it in.
			Assert.True(dra.applyRoomRules(da, spare.DocumentElement, new ArrayList { "ConferenceA" }));
			Assert.Equal(40, da.GetNodeById("ConferenceA").GetProperty("maxCapacity").IntValue);
		}

		[Fact]
		public void ProductOfTwoUncertainValuesHasTheProductOfTheirMeans()
		{
			// William Penn Ballroom: PerHourCost half 15000-18000, half 18000-22000 (mean 18250); seats 10-20 (mean 15)
			string world = WorldFolder.Copy();
			// Replaces a fixed ClassroomCapacity of 180 with a single uniform piece from 10 to 20.
			WorldFolder.Edit(world + "/db/worldstate.stp",
				"<p type=\"ClassroomCapacity\">180</p>", "<p type=\"ClassroomCapacity\"><pud><piece prob=\"1\" low=\"10\" high=\"20\"/></pud></p>");
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			XmlDocument rules = new XmlDocument();
			// A computation with v1 and v2 children stands for the product of the two named
			// variables.
			rules.LoadXml("<rules><rule id='seatHourCost' type='room'><p type='priority'>3</p>" +
				"<p type='variables'><x name='ClassroomCapacity'/><x name='PerHourCost'/></p><p type='defaults'><x type='currentRoomCost'>" +
				"<computation id='c1'><v1>ClassroomCapacity</v1><v2>PerHourCost</v2></computation><value>c1</value></x></p></rule></rules>");
			Assert.True(Engine(da, world).applyRoomRules(da, rules.DocumentElement, new ArrayList { "WilliamPennBallroom" }));
			UncertaintyDistributionData cost = da.GetNodeById("WilliamPennBallroom").GetProperty("currentRoomCost").GetUncertaintyData();
			// The expected mean is 15 × 18250 = 273750, with a tolerance of 1% either way.
			Assert.InRange(cost.GetAverage(), 15 * 18250 * 0.99, 15 * 18250 * 1.01);
			// The product's support must lie between 10 × 15000 = 150000 and 20 × 22000 = 440000.
			Assert.True(cost.GetMin() >= 150000 && cost.GetMax() <= 440000);
		}

		[Fact]
		public void CostAndBumpingRulesSetFunctionsOfTheHighestPriority()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);
			// The argument 2 is the priority the function currently holds; the highest rule above
			// it sets the cost function and its priority, 4.
			Assert.True(dra.applyCostRules(da, Rules(), 2));
			VendorsManager vm = da.GetVendorsManager();
			Assert.Equal(5000000, vm.GetCostFunction().GetX(1));
			Assert.Equal(4, vm.GetCostFunctionPriority());

			// a rule applies only above the function's present priority
			Assert.False(dra.applyBumpingRules(da, Rules(), 5));
			Assert.True(dra.applyBumpingRules(da, Rules(), 2));
			Assert.Equal(1000000, da.BumpingPenaltyFunction.GetX(1));
			// The stored priority is that of the rule that won, 5, not the argument passed in.
			Assert.Equal(5, da.BumpingPenaltyFunctionPriority);
		}

		[Fact]
		public void EffectsThatCannotBeComputedAreSkippedAndLeaveValuesInPlace()
		{
			// seats() gives no number; granularity 0 lets no uncertain value into a v1 tag
			string world = WorldFolder.Copy();
			// Adds a function seats that returns text instead of a number. It is inserted before
			// max2 so the new source stays inside the class.
			WorldFolder.Edit(world + "/db/RuleFunctions.cs", "public static int max2(", "public static string seats(string a) { return \"many\"; }\n    public static int max2(");
			WorldFolder.Edit(world + "/db/params.txt", "defaultRuleGranularity,5", "defaultRuleGranularity,0");
			// Makes crisisBudget uncertain, split evenly between two pieces, so the bump rule
			// based on it gets an uncertain value.
			WorldFolder.Edit(world + "/db/worldstate.stp", "<p type=\"crisisBudget\">500000</p>",
				"<p type=\"crisisBudget\"><pud><piece prob=\".5\" low=\"400000\" high=\"500000\"/><piece prob=\".5\" low=\"500000\" high=\"600000\"/></pud></p>");
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			XmlDocument rules = new XmlDocument();
			rules.LoadXml("<rules><rule id='base' type='room'><p type='priority'>2</p><p type='variables'><x name='TheaterCapacity'/></p>" +
				"<p type='defaults'><x type='maxCapacity'><computation id='c1'>TheaterCapacity</computation><value>c1</value></x></p></rule>" +
				"<rule id='partly' type='room'><p type='priority'>6</p><p type='variables'><x name='estimatedAttendance'/><x name='TheaterCapacity'/></p><p type='defaults'>" +
				"<x type='maxCapacity'><computation id='c1'>estimatedAttendance</computation><value>c1</value></x>" +
				"<x type='projectors'><computation id='c2'>TheaterCapacity</computation></x>" +
				"<x type='ClassroomCapacity'><computation id='c3'><function name='seats'><arg name='TheaterCapacity'/></function></computation><value>c3</value></x>" +
				"<x type='currentRoomCost'><computation id='c4'><v1>100</v1><v2>TheaterCapacity</v2></computation><value>c4</value></x></p></rule>" +
				"<rule id='pudInV1' type='room'><p type='priority'>7</p><p type='variables'><x name='ClassroomCapacity'/></p><p type='defaults'><x type='resourceLimit'>" +
				"<computation id='c1'>ClassroomCapacity</computation><value><plf><v1>c1</v1><v2>1</v2></plf></value></x></p></rule>" +
				"<rule id='pudBump' type='bump'><p type='priority'>7</p><p type='variables'><x name='crisisBudget'/></p><p type='defaults'><x type='bumpingPenalty'>" +
				"<computation id='c1'>crisisBudget</computation><value><plf><v1>c1</v1><v2>-5</v2></plf></value></x></p></rule>" +
				"<rule id='noBump' type='bump'><p type='priority'>6</p><p type='variables'><x name='estimatedAttendance'/></p><p type='defaults'><x type='bumpingPenalty'>" +
				"<computation id='c1'>estimatedAttendance</computation><value><plf><v1>c1</v1><v2>-5</v2></plf></value></x></p></rule>" +
				"<rule id='flatBump' type='bump'><p type='priority'>3</p><p type='defaults'><x type='bumpingPenalty'><value><plf><v1>0</v1><v2>-1</v2></plf></value></x></p></rule></rules>");
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);

			Assert.True(dra.applyRoomRules(da, rules.DocumentElement, new ArrayList { "GrandBallroom" }));
			SpaceTimeNode room = da.GetNodeById("GrandBallroom");
			// The test expects these four values to stay as they are; none of the effects of
			// 'partly' that cannot be computed writes over them.
			Assert.Equal(500, room.GetProperty("maxCapacity").IntValue);
			Assert.Equal(2, room.GetProperty("projectors").IntValue);
			Assert.Equal(2, room.GetProperty("ClassroomCapacity").GetUncertaintyData().Size());
			Assert.Equal(50000, room.GetProperty("currentRoomCost").MoneyValue);

			// the rules that fail give way to the next lower one
			Assert.True(dra.applyBumpingRules(da, rules.DocumentElement, 0));
			// pudBump at priority 7 and noBump at 6 fail, so flatBump at 3 wins. Its function's
			// first y is -1.
			Assert.Equal(3, da.BumpingPenaltyFunctionPriority);
			Assert.Equal(-1, da.BumpingPenaltyFunction.GetY(0));

			// at a finer granularity the uncertain effect is a <pud>, which is no function either
			((ParametersImpl)da.GetParameters()).SetParameter("defaultRuleGranularity", "5");
			// With granularity 5 the uncertain rule still cannot yield a function, so the priority
			// stays at flatBump's 3.
			Assert.True(Engine(da, world).applyBumpingRules(da, rules.DocumentElement, 0));
			Assert.Equal(3, da.BumpingPenaltyFunctionPriority);
		}

		[Fact]
		public void PreconditionsReadEveryPieceAndResultsOfOneUncertainPieceAreStored()
		{
			string world = WorldFolder.Copy();
			// ClassroomCapacity becomes one uncertain piece from 150 to 200.
			WorldFolder.Edit(world + "/db/worldstate.stp", "<p type=\"ClassroomCapacity\">180</p>",
				"<p type=\"ClassroomCapacity\"><pud><piece prob=\"1\" low=\"150\" high=\"200\"/></pud></p>");
			// capacityType becomes half classroom, half banquet.
			WorldFolder.Edit(world + "/db/worldstate.stp", "<p type=\"capacityType\">classroom</p>",
				"<p type=\"capacityType\"><pud><piece prob=\".5\" nominal=\"classroom\"/><piece prob=\".5\" nominal=\"banquet\"/></pud></p>");
			SpaceTimeDataAdapterImpl da = SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world);
			XmlDocument rules = new XmlDocument();
			// 'seats' requires TheaterCapacity to be known and between 100 and 1000. 'seated'
			// requires capacityType to be classroom or theater.
			rules.LoadXml("<rules><rule id='seats' type='room'><p type='priority'>3</p><p type='property' property='TheaterCapacity'>known</p>" +
				"<p type='property' property='TheaterCapacity'><range type='numeric'><x low='100' high='1000'/></range></p><p type='variables'><x name='ClassroomCapacity'/></p>" +
				"<p type='defaults'><x type='maxCapacity'><computation id='c1'>ClassroomCapacity</computation><value>c1</value></x></p></rule>" +
				"<rule id='seated' type='event'><p type='priority'>3</p><p type='property' property='capacityType'><range type='nominal'><x>classroom</x><x>theater</x></range></p>" +
				"<p type='variables'><x name='estimatedAttendance'/></p><p type='defaults'><x type='minCapacity'><computation id='c1'>estimatedAttendance</computation><value>c1</value></x></p></rule></rules>");
			SpaceTimeMain.DefaultRuleApplication dra = Engine(da, world);

			Assert.True(dra.applyRoomRules(da, rules.DocumentElement, new ArrayList { "WilliamPennBallroom" }));
			UncertaintyDistributionData max = da.GetNodeById("WilliamPennBallroom").GetProperty("maxCapacity").GetUncertaintyData();
			// A result made of one uncertain piece is stored with its bounds, 150 to 200.
			Assert.Equal("150-200", max.GetItem(0).Low + "-" + max.GetItem(0).High);

			// a banquet is not among the seatings the rule asks for
			Assert.True(dra.applyEventRules(da, rules.DocumentElement, new ArrayList { "ExecComm", "PanelA1" }));
			// A precondition must hold for every piece of the property, so the banquet half keeps
			// 'seated' off ExecComm.
			Assert.Null(da.GetNodeById("ExecComm").GetProperty("minCapacity"));
			// PanelA1 meets the range, and its estimatedAttendance, 30, becomes its minCapacity.
			Assert.Equal(30, da.GetNodeById("PanelA1").GetProperty("minCapacity").IntValue);
		}
	}
}
