/*
 * Tests the learner that turns leaf nodes' property values into probability distributions (puds)
 * on their class nodes. It is run both as a command-line program over a copied world file and in
 * memory. The first two tests work on a copy of the world made by WorldFolder. The rest build a
 * small scenario through Learn, in which each leaf hangs by an isa edge under the root r and may
 * carry the integer property x.
 */
using System.IO;
using System.Xml;
using DynamicLearning;
using Xunit;

namespace SpaceTime.Tests
{
	public class DynamicLearningTests
	{
		[Fact]
		public void ProgramWritesLearnedValuesMatchingTheLeaves()
		{
			string world = WorldFolder.Copy();
			// Parlor D's projectors absent: the meeting rooms' learned value is half absent
			WorldFolder.Edit(world + "/db/worldstate.stp",
				"<p type=\"projectors\">1</p>\n    <p type=\"PerHourCost\">3000</p>", "<p type=\"projectors\">absent</p>\n    <p type=\"PerHourCost\">3000</p>");
			// The arguments are the input world file, a pass count, and the output path.
			DynamicLearning.DynamicLearning.Main(new string[] { world + "/db/worldstate.stp", "1", world + "/temp/learned.stp" });
			// the program's own output read again gives the same learned values; one pass when no count is given
			DynamicLearning.DynamicLearning.Main(new string[] { world + "/temp/learned.stp", world + "/temp/learned2.stp" });
			// Comparing the two outputs byte for byte shows that learning is a fixed point:
			// learned values read back in come out unchanged.
			Assert.Equal(File.ReadAllText(world + "/temp/learned.stp"), File.ReadAllText(world + "/temp/learned2.stp"));
			XmlDocument doc = new XmlDocument();
			doc.Load(world + "/temp/learned.stp");
			// meeting rooms cost 3000 and 4000 an hour: one bin of the 3000..22000 grid holds both
			XmlElement piece = (XmlElement)doc.SelectSingleNode("//node[@id='meetingroom']/p[@type='PerHourCost']/pud/piece");
			Assert.Equal("1", piece.GetAttribute("prob"));
			// Only containment of both costs is checked, so the test does not depend on where the
			// grid's bin edges fall.
			Assert.True(int.Parse(piece.GetAttribute("low")) <= 3000 && int.Parse(piece.GetAttribute("high")) >= 4000);
			// The ballrooms' theater capacities land in two separate bins.
			Assert.Equal(2, doc.SelectNodes("//node[@id='ballroom']/p[@type='TheaterCapacity']/pud/piece").Count);
			Assert.Equal("0.5", ((XmlElement)doc.SelectSingleNode("//node[@id='meetingroom']/p[@type='projectors']/pud/piece[@nominal='absent']")).GetAttribute("prob"));
		}

		[Fact]
		public void LearnerOnTheLiveWorldWritesBackWhatAChangeTeaches()
		{
			string world = WorldFolder.Copy();
			// Switching the parameter on makes the loaded world learn live, so a later property
			// change relearns its class.
			WorldFolder.Edit(world + "/db/params.txt", "defaultLearner,false", "defaultLearner,true");
			SpaceTime.DataModel.SpaceTimeDataAdapterImpl da = WorldFolder.Load(world);
			SpaceTime.DataModel.SpaceTimeNode meetingrooms = da.GetNodeById("meetingroom");
			// ConferenceA and ParlorD seat 50 and 35 in theater style: one learned bin holds both
			Assert.Equal(1, meetingrooms.GetProperty("TheaterCapacity").GetUncertaintyData().Size());
			// 480 lies far from 50 and 35, so relearning gives a second bin whose upper end
			// reaches 480.
			da.GetNodeById("ParlorD").GetProperty("TheaterCapacity").SetIntValue(480);
			SpaceTime.DataModel.UncertaintyDistributionData learned = meetingrooms.GetProperty("TheaterCapacity").GetUncertaintyData();
			Assert.Equal(2, learned.Size());
			Assert.True(learned.GetMax() >= 480);
		}

		/// <summary>
		/// Builds a scenario with int pdef x under root r and runs the learner in a fixed order:
		/// read, construct, register the listener, learn, apply the optional change, then flush. It
		/// returns the scenario element so asserts read the pud XML the flush wrote.
		/// </summary>
		private static XmlElement Learn(string nodes, System.Action<DynamicLearning.DynamicLearning, WorldState> change = null)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<scenario><pdef id='x' type='int'/><node id='r'/>" + nodes + "</scenario>");
			WorldState ws = WorldStateImpl.readWorldstate(doc.DocumentElement);
			DynamicLearning.DynamicLearning dl = new DynamicLearning.DynamicLearning(ws);
			// The cast relies on the world state also implementing LearnedValueListener, which
			// lets it receive the learned values.
			dl.registerListener((LearnedValueListener)ws);
			dl.learnInitialPUDs();
			if (change != null) change(dl, ws);
			((WorldStateImpl)ws).flushUpdates(dl);
			return doc.DocumentElement;
		}

		private static string Leaf(string id, string value)
		{
			// A null value omits the p element, so the leaf has no x of its own; for example
			// Leaf("a", "5") gives node a under r with x = 5.
			return "<node id='" + id + "'><edge to='r' type='isa'/>" + (value == null ? "" : "<p type='x'>" + value + "</p>") + "</node>";
		}

		[Fact]
		public void PieceIsSplitOverTheBinsItOverlaps()
		{
			ArrayPUD d = new ArrayPUD(1);
			// One piece over 3..6 holding all of the mass.
			d.addPiece(3, 6, 1);
			// Two bins over 0..9, and the piece straddles their boundary; the asserts expect two
			// pieces, with half the mass in bin 0 and the second piece in bin 1.
			SparseArrayPUD s = new SparseArrayPUD(d.binFixedCountBins(0, 9, 2));
			Assert.Equal(2, s.PieceCount);
			Assert.Equal(0.5, s.getProb(0), 6);
			Assert.Equal(1, s.getBinNum(1));
		}

		[Fact]
		public void AbsentMassDecidesAgainstTheThresholds()
		{
			// 4 of 5 leaves absent (0.8) makes the root's x plain absent text.
			XmlElement mostlyAbsent = Learn(Leaf("a", "absent") + Leaf("b", "absent") + Leaf("c", "absent") + Leaf("d", "absent") + Leaf("e", "5"));
			Assert.Equal("absent", mostlyAbsent.SelectSingleNode("node[@id='r']/p[@type='x']").InnerText);
			// 1 of 5 absent (0.2) leaves no nominal piece at all.
			XmlElement rarelyAbsent = Learn(Leaf("a", "absent") + Leaf("b", "5") + Leaf("c", "6") + Leaf("d", "5") + Leaf("e", "6"));
			Assert.Null(rarelyAbsent.SelectSingleNode("node[@id='r']//piece[@nominal]"));
			// 1 of 2 absent (0.5) falls between the cases above and is kept as a nominal piece of
			// mass 0.5.
			XmlElement halfAbsent = Learn(Leaf("a", "absent") + Leaf("b", "5"));
			Assert.Equal("0.5", ((XmlElement)halfAbsent.SelectSingleNode("node[@id='r']//piece[@nominal='absent']")).GetAttribute("prob"));
		}

		[Fact]
		public void InheritedValueCountsWithTheInheritWeight()
		{
			// c is a class under r with its own x = 0; a (x = 9) and b (no x) hang under c.
			string nodes = "<node id='c'><edge to='r' type='isa'/><p type='x'>0</p></node>"
				+ "<node id='a'><edge to='c' type='isa'/><p type='x'>9</p></node><node id='b'><edge to='c' type='isa'/></node>";
			XmlElement s = Learn(nodes);
			XmlNodeList pieces = s.SelectNodes("node[@id='c']/p[@type='x']/pud/piece");
			// One piece comes from b's inherited 0 and one from a's 9.
			Assert.Equal(2, pieces.Count);
			// b inherits 0 from c with weight 0.2, a holds 9 with weight 1
			Assert.Equal(0.2 / 1.2, double.Parse(((XmlElement)pieces[0]).GetAttribute("prob")), 5);
			// a's own 9 removed: a inherits 0 as b does, and nothing of the 9 is left
			s = Learn(nodes, (dl, ws) => dl.removeIntrinsicPropertyValue((Node)ws.nodes["a"], "x"));
			pieces = s.SelectNodes("node[@id='c']/p[@type='x']/pud/piece");
			// With a's 9 gone, both leaves inherit 0, so a single piece remains.
			Assert.Equal(1, pieces.Count);
			Assert.Equal("0", ((XmlElement)pieces[0]).GetAttribute("low"));
		}
	}
}
