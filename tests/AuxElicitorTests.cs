/*
 * Runs AuxElicitor on a fresh copy of the test world and checks the files it writes: the learning
 * model and the appended question list. Both tests change the process's current directory, so they
 * share the CurrentDirectory collection, which xUnit runs one test at a time.
 */
using System;
using System.IO;
using SpaceTime.DataModel;
using SpaceTimeMain;
using Xunit;

namespace SpaceTime.Tests
{
	[Collection("CurrentDirectory")]
	public class AuxElicitorTests
	{
		// The elicitor reads ../temp/elicit.txt, ../db/ and the parameters of ".." from the current directory.
		static void InTemp(string world, Action run)
		{
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = world + "/temp";
			// finally restores the directory even when an assertion inside run fails.
			try { run(); }
			finally { Environment.CurrentDirectory = cwd; }
		}

		[Fact]
		public void LearningStartsFromBlankModelOfUnknownRoomPropertiesThenAverages()
		{
			string world = WorldFolder.Copy();
			string model = world + "/db/defaultAuxElicitLearning.model";
			InTemp(world, () =>
			{
				File.WriteAllText("../temp/elicit.txt", "[Administrator][PerHourCost][WilliamPennBallroom][SponsorSocial][0.75][property]\n");
				AuxElicitor.learnElicitation("../db/worldstate.stp", new ParametersImpl(world));
				// After one answer of 0.75, the learned room's line reads 0.75 with count 1, and
				// the room never answered reads 0 and 0.
				Assert.Equal(new[] { "GrandBallroom,ballroom,ClassroomCapacity,0,0", "WilliamPennBallroom,ballroom,PerHourCost,0.75,1" },
					File.ReadAllLines(model));
				File.WriteAllText("../temp/elicit.txt", "[Administrator][PerHourCost][WilliamPennBallroom][SponsorSocial][0.25][property]\n");
				AuxElicitor.learnElicitation("../db/worldstate.stp", new ParametersImpl(world));
			});
			// A second answer of 0.25 gives (0.75 + 0.25) / 2 = 0.5 with count 2.
			Assert.Equal("WilliamPennBallroom,ballroom,PerHourCost,0.5,2", File.ReadAllLines(model)[1]);
		}

		[Fact]
		public void LearnedQuestionsAboutSimilarRoomsAreAppendedOnce()
		{
			string world = WorldFolder.Copy();
			string list = world + "/temp/questions.txt";
			// The copy in temp is the list that generateQuestions appends to.
			File.Copy(WorldFolder.Repository + "/tests/data/auxQuestions.txt", list);
			InTemp(world, () => AuxElicitor.generateQuestions(world + "/db/worldstate.stp", new ParametersImpl(world), list,
				WorldFolder.Repository + "/tests/data/auxElicit.model"));
			// ParlorD, a meeting room, is not like the listed ballroom
			Assert.Equal(new[] { "[Administrator][PerHourCost][WilliamPennBallroom][SponsorSocial][0.5][property]",
				"[Administrator][ClassroomCapacity][GrandBallroom][][0.7][property]" }, File.ReadAllLines(list));
		}
	}
}
