/*
 * Tests the bumping calendar, which is built from a copied world and a calendar file. The tests
 * cover two directions: exporting the requestable entries as the optimizer's XML slot list, and
 * turning the optimizer's output back into room requests. Processing that output marks the slots
 * it touches as pending. A second pass therefore yields nothing until the test sets those slots
 * back to requestable.
 */
using System.Collections;
using System.Reflection;
using System.Xml;
using SpaceTime.DataModel;
using Xunit;

namespace SpaceTime.Tests
{
	public class BumpingCalendarTests
	{
		static string Data(string file) { return WorldFolder.Repository + "/tests/data/" + file; }

		static BumpingCalendar Calendar(string world)
		{
			// Each call loads the given world statically and reads the shared calendar file from
			// the repository's test data, so every test gets its own calendar.
			return new BumpingCalendar(SpaceTimeDataAdapterImpl.LoadStatic(world + "/db/worldstate.stp", world), Data("bumpCalendar.xml"));
		}

		static object Field(RoomRequest r, string name)
		{
			// Reads a private instance field by reflection, since RoomRequest does not expose
			// these values; a field name that does not exist makes GetField return null and the
			// call throw.
			return typeof(RoomRequest).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);
		}

		[Fact]
		public void ExportsEachRequestableEntryOnceInEveryRoom()
		{
			string world = WorldFolder.Copy();
			Calendar(world).exportBumpOptFile(world + "/temp/slots.xml");
			XmlDocument doc = new XmlDocument();
			doc.Load(world + "/temp/slots.xml");
			// GrandBallroom's first entry starts where ConferenceA's does
			Assert.Equal("<slotlist><room id=\"ConferenceA\"><slot prob=\"0.5\" sCost=\"230\" fCost=\"230\" start=\"1773648000\" duration=\"1800\" /></room>" +
				"<room id=\"GrandBallroom\"><slot prob=\"0.2\" sCost=\"1250\" fCost=\"1250\" start=\"1773648000\" duration=\"3600\" />" +
				"<slot prob=\"0.4\" sCost=\"1525\" fCost=\"1525\" start=\"1773658800\" duration=\"3600\" /></room></slotlist>",
				doc.DocumentElement.OuterXml);
		}

		[Fact]
		public void OptimizerOutputBecomesRoomRequestsOnRequestableSlotsOnly()
		{
			BumpingCalendar bc = Calendar(WorldFolder.Copy());
			ArrayList requests = bc.processRoomRequests(Data("bumpOptOutput.xml"));
			Assert.Equal(2, requests.Count);
			RoomRequest r = (RoomRequest)requests[0];
			// The last value is the first breakpoint x of the certain start-preference function:
			// 1773649800, which is 1800 s after the slot's start of 1773648000.
			Assert.Equal(new object[] { "Plenary1", "Room:GrandBallroom", 1800, 2.5, 1773649800.0 }, new object[] { Field(r, "m__eventId"),
				Field(r, "m__configuration"), Field(r, "m__duration"), Field(r, "m__gain"), ((CertainPlf)Field(r, "m__startPref")).GetX(0) });
			// the whole entry holding the slot is pending, and a pending slot refuses the file
			Assert.Equal(BumpingCalendar.BCStatus.Pending, bc.getStatus("GrandBallroom", 1773648000));
			Assert.Empty(bc.processRoomRequests(Data("bumpOptOutput.xml")));
			// Both rooms must be set back to requestable; only then does the same file produce its
			// two requests again.
			bc.setStatus("GrandBallroom", 1773648000, BumpingCalendar.BCStatus.Requestable);
			bc.setStatus("ConferenceA", 1773648000, BumpingCalendar.BCStatus.Requestable);
			Assert.Equal(2, bc.processRoomRequests(Data("bumpOptOutput.xml")).Count);
		}
	}
}
