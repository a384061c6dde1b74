using System.Diagnostics;
using System.IO;
using SpaceTime.DataModel;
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
			Assert.Equal(5, min.Priority);
			// global.rul: from 100 on the rule of priority 6 wins, div09(200) = 223
			ev.GetProperty("estimatedAttendance").SetIntValue(200);
			Assert.Equal(223, ev.GetProperty("minCapacity").IntValue);
			Assert.Equal(6, ev.GetProperty("minCapacity").Priority);

			// room.rul: max2 calls SpaceTime.Utilities
			SpaceTimeNode room = da.GetNodeById("ParlorD");
			room.GetProperty("TheaterCapacity").SetIntValue(40);
			Assert.Equal(40, room.GetProperty("maxCapacity").IntValue);

			// costFunction.ord: the cost function follows the total budget; bumpFunction.cmr sets the penalty
			da.GetNodeById("grass").GetProperty("totalBudget").SetMoneyValue(6000000);
			CertainPlf cost = da.GetVendorsManager().GetCostFunction();
			Assert.Equal(6000000, cost.GetX(1));
			Assert.Equal(12000000, cost.GetX(2));
			Assert.Equal(-5, da.BumpingPenaltyFunction.GetY(2));

			// the engine's log holds each line as it is written
			using (StreamReader log = new StreamReader(new FileStream(world + "/debug/fastRules.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				Assert.Contains("minCapacity", log.ReadToEnd());
		}

		static string Run(string program, string args)
		{
			Process p = WorldFolder.StartProgram(program, args);
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Assert.Equal(0, p.ExitCode);
			return output;
		}

		[Fact]
		public void ProgramsLoadTheWorldAndPrintTheMaximum()
		{
			Run("TestDefaultRuleApplication", WorldFolder.Copy());
			Assert.Equal("9", Run("MathUtilities", "3 9 4").Trim());
		}
	}
}
