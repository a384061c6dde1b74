/*
 * Tests the rule engine under SpaceTimeMain.DefaultRuleApp as it runs alongside the data adapter.
 * It covers rules from the world's .rul, .ord and .cmr files reacting to property changes, values
 * read regardless of culture, rules that fail without writing values or stopping the engine, and
 * queued applications with learned effects. It also runs two console programs. The rule functions
 * come from db/RuleFunctions.cs, which tests extend by inserting source in front of the sum2
 * declaration.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.Def;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;
using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using Xunit;

namespace SpaceTime.Tests
{
	public class DefaultRulesTests
	{
		[Fact]
		public void WorldRulesSetDefaultsAndFunctionsAsTheWorldChanges()
		{
			string world = WorldFolder.Copy();
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeNode ev = da.GetNodeById("ExecComm");
			// event.rul: capValThree(45) = ceil(49.5) = 50, compiled from db/RuleFunctions.cs
			ev.GetProperty("estimatedAttendance").SetIntValue(45);
			SpaceTimeProperty min = ev.GetProperty("minCapacity");
			Assert.Equal(50, min.IntValue);
			Assert.True(min.IsDefault);
			// The value is flagged as a default and carries event.rul's priority, 5.
			Assert.Equal(5, min.Priority);
			// global.rul: from 100 on the rule of priority 6 wins, div09(200) = 223
			ev.GetProperty("estimatedAttendance").SetIntValue(200);
			Assert.Equal(223, ev.GetProperty("minCapacity").IntValue);
			Assert.Equal(6, ev.GetProperty("minCapacity").Priority);

			// room.rul: max2 calls SpaceTime.Utilities
			SpaceTimeNode room = da.GetNodeById("ParlorD");
			room.GetProperty("TheaterCapacity").SetIntValue(40);
			// maxCapacity follows TheaterCapacity through max2, giving 40.
			Assert.Equal(40, room.GetProperty("maxCapacity").IntValue);

			// costFunction.ord: the cost function follows the total budget; bumpFunction.cmr sets the penalty
			da.GetNodeById("grass").GetProperty("totalBudget").SetMoneyValue(6000000);
			CertainPlf cost = da.GetVendorsManager().GetCostFunction();
			Assert.Equal(6000000, cost.GetX(1));
			// The cost function's breakpoints sit at the total budget and at twice it.
			Assert.Equal(12000000, cost.GetX(2));
			Assert.Equal(-5, da.BumpingPenaltyFunction.GetY(2));

			// the engine's log holds each line as it is written
			using (StreamReader log = new StreamReader(new FileStream(world + "/debug/fastRules.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				Assert.Contains("minCapacity", log.ReadToEnd());
		}

		/// <summary>
		/// Anchor text in RuleFunctions.cs: source inserted before it lands inside the class.
		/// </summary>
		const string Functions = "    public static int sum2(";

		[Fact]
		public void RuleValuesKeepFunctionResultsAndDecimalPoints()
		{
			string world = WorldFolder.Copy();
			WorldFolder.Edit(world + "/db/RuleFunctions.cs", Functions,
				"    public static float half(string a) { return System.Int32.Parse(a) / 2f; }\n" +
				"    public static string tenfold(string a) { return a + \"0\"; }\n" + Functions);
			// one rule, three defaults: a plf, a pud and an int from chained functions
			File.WriteAllText(world + "/temp/values.rul", "<rules><rule id=\"values\"><p type=\"priority\">5</p>" +
				"<p type=\"property\" property=\"estimatedAttendance\"><range type=\"numeric\"><interval low=\"40.5\" high=\"50.5\"/></range></p>" +
				"<p type=\"variables\"><var name=\"estimatedAttendance\"/></p><p type=\"defaults\">" +
				"<default type=\"resourceLimit\"><computation id=\"half\"><function name=\"half\"><arg name=\"estimatedAttendance\"/></function></computation>" +
				"<value><plf><v1>0</v1><v2>0.5</v2><v1>10</v1><v2>half</v2></plf></value></default>" +
				"<default type=\"projectors\"><value><pud><piece prob=\"0.25\" low=\"1\" high=\"2\"/><piece prob=\"0.75\" low=\"2\" high=\"4\"/></pud></value></default>" +
				"<default type=\"requestedDuration-Minutes\"><computation id=\"ten\"><function name=\"tenfold\"><arg name=\"estimatedAttendance\"/></function></computation>" +
				"<computation id=\"sum\"><function name=\"sum2\"><arg name=\"ten\"/><arg name=\"estimatedAttendance\"/></function></computation><value>sum</value></default>" +
				"</p></rule></rules>");
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			// the rules are read on a machine that writes decimals with a comma
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The rules are loaded under a comma culture, and their decimal points must still be
			// read as decimals.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { da.LoadEventDefaultRules(world + "/temp/values.rul"); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }

			SpaceTimeNode ev = da.GetNodeById("ExecComm");
			ev.GetProperty("estimatedAttendance").SetIntValue(45);
			CertainPlf limit = ev.GetProperty("resourceLimit").GetCertainPlf();
			Assert.Equal(0.5, limit.GetY(0));
			// The plf's points are (0, 0.5) and (10, half(45)), and half(45) = 22.5.
			Assert.Equal(22.5, limit.GetY(1));
			Assert.Equal(0.25f, ev.GetProperty("projectors").GetUncertaintyData().GetItem(0).Uncertainty);
			// sum2("450", "45"): the text result of tenfold is passed on as it is
			Assert.Equal(495, ev.GetProperty("requestedDuration-Minutes").IntValue);

			// a one-piece result whose bounds differ takes the place of its id in the value
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<rule id=\"range\"><p type=\"defaults\"><default type=\"minCapacity\">" +
				"<computation id=\"c\">x</computation><value>c</value></default></p></rule>");
			// Maps variable x to a single piece from 3 to 5, written as pud text.
			Hashtable known = new Hashtable { { "x", "<pud><piece prob=\"1\" low=\"3\" high=\"5\"/></pud>" } };
			string changed = null;
			Assert.StartsWith("<pud><piece prob=\"1\" low=\"3\" high=\"5\"",
				EventRule.extractRule(doc.DocumentElement, null).computeRuleEffect(6, -1, known, new ArrayList(), ref changed));
		}

		[Fact]
		public void FaultyRulesWriteNoMadeUpValueAndLeaveTheEngineRunning()
		{
			string world = WorldFolder.Copy();
			// a literal precondition on catering, which ExecComm lacks
			WorldFolder.Edit(world + "/db/event.rul", "</rules>",
				"<rule id=\"buffet\"><p type=\"priority\">4</p><p type=\"property\" property=\"estimatedAttendance\">known</p>" +
				"<p type=\"property\" property=\"catering\">buffet</p><p type=\"variables\"><var name=\"estimatedAttendance\"/></p>" +
				"<p type=\"defaults\"><default type=\"cateringWeight\"><computation id=\"w\">estimatedAttendance</computation><value>w</value></default></p></rule>" +
				"<rule id=\"seated\"><p type=\"priority\">4</p><p type=\"property\" property=\"capacityType\"><range type=\"nominal\"><value>classroom</value></range></p>" +
				"<p type=\"variables\"><var name=\"estimatedAttendance\"/></p>" +
				"<p type=\"defaults\"><default type=\"cateringWeight\"><computation id=\"w\">estimatedAttendance</computation><value>w</value></default></p></rule></rules>");
			// and a nominal range on the seating, which the theater events meet only in a tenth
			WorldFolder.Edit(world + "/db/worldstate.stp", "<p type=\"capacityType\">theater</p>",
				"<p type=\"capacityType\"><pud><piece prob=\"0.1\" nominal=\"classroom\"/><piece prob=\"0.9\" nominal=\"theater\"/></pud></p>");
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeNode ev = da.GetNodeById("ExecComm");
			ev.GetProperty("estimatedAttendance").SetIntValue(45);
			// minCapacity still comes from the base rule. The buffet rule's precondition on
			// catering is not met, so it writes nothing.
			Assert.Equal(50, ev.GetProperty("minCapacity").IntValue);
			da.GetNodeById("PanelA1").GetProperty("estimatedAttendance").SetIntValue(33);
			// Classroom holds only a tenth of PanelA1's capacityType, so 'seated' does not apply
			// and cateringWeight reads 0.
			Assert.Equal(0, da.GetNodeById("PanelA1").GetProperty("cateringWeight").IntValue);

			// a function argument that names no variable of the rule
			File.WriteAllText(world + "/temp/seats.rul", "<rules><rule id=\"projectorSeats\"><p type=\"priority\">9</p>" +
				"<p type=\"property\" property=\"projectors\">known</p><p type=\"variables\"><var name=\"projectors\"/></p>" +
				"<p type=\"defaults\"><default type=\"maxCapacity\"><computation id=\"c\"><function name=\"capValThree\"><arg name=\"seats\"/></function></computation>" +
				"<value>c</value></default></p></rule></rules>");
			// Room rules can be loaded from a further file after the world is loaded.
			da.LoadRoomDefaultRules(world + "/temp/seats.rul");
			SpaceTimeNode room = da.GetNodeById("ParlorD");
			// The argument 'seats' names no variable of the rule, so applying it throws out of
			// SetIntValue; the test accepts any exception.
			Assert.ThrowsAny<Exception>(() => room.GetProperty("projectors").SetIntValue(2));
			// maxCapacity keeps its earlier value of 35.
			Assert.Equal(35, room.GetProperty("maxCapacity").IntValue);
			// the failed rule leaves the engine following changes
			ev.GetProperty("estimatedAttendance").SetIntValue(200);
			Assert.Equal(223, ev.GetProperty("minCapacity").IntValue);
		}

		class Learner : ApplicabilityChangeListener, DefaultRuleLearning
		{
			public void ApplicabilityStarted(Node node, SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule) {}
			public void ApplicabilityStopped(Node node, SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule) {}
			public UncertaintyDistributionData getLearnedEffect(SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule, string propName)
			{
				return new UncertaintyDistributionDataImpl(new ArrayList { new ItemImpl(1, "2", "3", null) });
			}
		}

		[Fact]
		public void EngineLoadsEachWorldObjectOnceAndWritesLearnedEffects()
		{
			string world = WorldFolder.Copy();
			string calls = world + "/temp/calls.txt";
			// The constants block gives a rule the variable 'log', holding the path of calls.txt,
			// which is passed as the first argument of logged.
			string constants = "<p type=\"constants\"><var name=\"log\">" + calls + "</var></p>";
			WorldFolder.Edit(world + "/db/params.txt", "defaultRules,true", "defaultRules,false");
			// logged appends each argument to the log and returns it as an int, so the lines in
			// calls.txt count the applications of the patched rules.
			WorldFolder.Edit(world + "/db/RuleFunctions.cs", Functions,
				"    public static int logged(string log, string a) { System.IO.File.AppendAllText(log, a + \"\\n\"); return System.Int32.Parse(a); }\n" + Functions);
			WorldFolder.Edit(world + "/db/costFunction.ord", "<function name=\"prod2\"><arg name=\"totalBudget\"/>",
				"<function name=\"logged\"><arg name=\"log\"/><arg name=\"totalBudget\"/>");
			WorldFolder.Edit(world + "/db/costFunction.ord", "<p type=\"defaults\">", constants + "<p type=\"defaults\">");
			WorldFolder.Edit(world + "/db/event.rul", "<function name=\"capValThree\"><arg name=\"estimatedAttendance\"/>",
				"<function name=\"logged\"><arg name=\"log\"/><arg name=\"estimatedAttendance\"/>");
			WorldFolder.Edit(world + "/db/event.rul", "<p type=\"defaults\">", constants + "<p type=\"defaults\">");
			SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTimeMain.DefaultRuleApp.DefaultRuleApplication dra = new SpaceTimeMain.DefaultRuleApp.DefaultRuleApplication(da, world + "/db/RuleFunctions.cs", "RuleFunctions", "SpaceTimeMain");

			// the first change is on grass, before any rule ran
			da.GetNodeById("grass").GetProperty("totalBudget").SetMoneyValue(6000000);
			// The lines written so far come from the cost rule reacting to the grass change, each
			// holding the new budget.
			int costCalls = File.ReadAllLines(calls).Length;
			Assert.All(File.ReadAllLines(calls), line => Assert.Equal("6000000", line));
			// the 84th call applies what is still queued, once for each request and not again on grass;
			// from 100 on the global rule of priority 6 sets minCapacity instead
			for (int i = 0; i < 84; i++)
				dra.applyEventRules(da, null, null);
			// Each request's attendance, 12, 25 and 30, is logged exactly once. The lines are
			// sorted because the order in which requests are processed is not fixed.
			Assert.Equal(new[] { "12", "25", "30" }, File.ReadAllLines(calls).Skip(costCalls).OrderBy(l => l));

			// a rule whose effect is learned writes it into a new local property
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<rule id=\"learned\"><p type=\"defaults\"><default type=\"projectors\"><value>0</value></default></p></rule>");
			EventRule rule = EventRule.extractRule(doc.DocumentElement, null);
			foreach (Defaults d in rule.getDefaultValues().Values)
				d.UnknownEffect = true;
			dra.AddApplicabilityChangeListener(new Learner());
			SpaceTimeNode ev = da.GetNodeById("ExecComm");
			int priority = 5;
			// WorldObject wraps the node by reference with the type "request". The priority is
			// passed by reference, so applyRule can change it.
			dra.applyRule(new WorldObject(ref ev, "request"), rule, ref priority, new Hashtable(), new ArrayList(), da);
			// The learned piece's lower bound, 2, appears in the new property's first piece.
			Assert.Equal("2", ev.GetProperty("projectors").GetUncertaintyData().GetItem(0).Low);
		}

		static string Run(string program, string args)
		{
			Process p = WorldFolder.StartProgram(program, args);
			// Reading stdout to the end before WaitForExit keeps the child from blocking on a full
			// output pipe.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
			return output;
		}

		[Fact]
		public void ProgramsLoadTheWorldAndPrintTheMaximum()
		{
			Run("TestDefaultRuleApplication", WorldFolder.Copy());
			// MathUtilities prints the largest of its arguments: 9 for 3, 9 and 4.
			Assert.Equal("9", Run("MathUtilities", "3 9 4").Trim());
		}
	}
}
