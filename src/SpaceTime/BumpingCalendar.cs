/*
 * Loads a room calendar from XML into per-room tables of time steps, exports the requestable slots
 * as a sorted slot list, and turns a returned slot file into room requests. The constructor runs
 * readCalendar first, since the other methods all read the rooms table it fills.
 * processRoomRequests moves accepted slots from Requestable to Pending, and setStatus and
 * getStatus later read and change those same shared entries.
 */
using System;
using System.Collections;
using System.Xml;
using SpaceTime.DataModel;

namespace SpaceTime
{
	public class BumpingCalendar
	{
		private SpaceTimeDataAdapterImpl _dAdapt;
		/// <summary>
		/// Maps room id to Room; Hashtable.Add in readCalendar throws if the calendar lists a room
		/// id twice.
		/// </summary>
		private Hashtable	rooms = new Hashtable();

		public BumpingCalendar(SpaceTimeDataAdapterImpl dAdapt, string TalnoTixCalendarFile)
		{
			_dAdapt = dAdapt;
			readCalendar(TalnoTixCalendarFile);
		}

		#region Methods

		// This method exports the calendar info as a bumping optimizer input file
		public void exportBumpOptFile(string bumpOptInput)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
			XmlNode slotList = doc.CreateElement("slotlist");
			doc.AppendChild(slotList);

			XmlNode slot = null, room = null;
			long duration = 0, lastStart = 0;

			// Iterate on rooms (sorted by name)
			string[] keys = new string[rooms.Count];
			rooms.Keys.CopyTo(keys, 0);
			Array.Sort(keys);
			foreach (string key in keys) 
			{
				Room r = rooms[key] as Room;
				room = doc.CreateElement("room");
				slotList.AppendChild(room);
				AddAttribute(doc, room, "id", key);
				// Starting below any non-negative start resets the duplicate check for each room,
				// so an entry starting at 0 is still written.
				lastStart = -1;
				// Iterate on entries (sorted by begin date)
				long[] stepStarts = new long[r.entries.Count];
				r.entries.Keys.CopyTo(stepStarts, 0);
				Array.Sort(stepStarts);
				foreach(long stepStart in stepStarts)
				{
					CalendarEntry ce = r.entries[stepStart] as CalendarEntry;
					// Consecutive keys of one entry share its tsStart, so comparing with the last
					// written start emits each requestable entry once.
					if (ce.status == BCStatus.Requestable && ce.tsStart != lastStart) // duplicate entries
					{
						lastStart = ce.tsStart;
						duration = ce.tsFinish - ce.tsStart;
						slot = doc.CreateElement("slot");
						AddAttribute(doc, slot, "prob", ce.bumpProb.ToString());
						AddAttribute(doc, slot, "sCost", ce.bumpCost.ToString());
						AddAttribute(doc, slot, "fCost", ce.bumpCost.ToString()); // cost stays the same during bump
						AddAttribute(doc, slot, "start", ce.tsStart.ToString());
						AddAttribute(doc, slot, "duration", duration.ToString());
						room.AppendChild(slot);
					}
				}
			}
			doc.Save(bumpOptInput);
		}

		private void readCalendar(string TalnoTixCalendarFile)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(TalnoTixCalendarFile);
			rooms.Clear();
			foreach(XmlNode room in doc.DocumentElement.ChildNodes)
			{
				string roomID = room.Attributes["id"].Value;
				Room r = new Room(roomID);
				foreach (XmlNode entry in room.ChildNodes)
				{
					CalendarEntry ce = new CalendarEntry();
					ce.roomID = roomID;
					// Cost is scaled by 100 and the decimal-to-int cast truncates toward zero: c =
					// 12.345 gives 1234.5 and then 1234.
					ce.bumpCost = (int)((decimal)double.Parse(entry["c"].InnerText) * 100);
					ce.bumpProb = double.Parse(entry["p"].InnerText);
					// A status text not listed here leaves the field at its default, Available.
					switch(entry["s"].InnerText)
					{
						case "requestable"  : 
						case "unknown"      : ce.status = BCStatus.Requestable; break;
						case "unavailable"  : ce.status = BCStatus.NonRequestable; break;
						case "available"    : 
						case "reserved"     : ce.status = BCStatus.Available; break;
					}
					// Start and finish come from attributes named s and f, while the status above
					// comes from a child element also named s.
					ce.tsStart = long.Parse(entry.Attributes["s"].InnerText);
					ce.tsFinish = long.Parse(entry.Attributes["f"].InnerText);
					r.AddEntry(ce);
				}
				rooms.Add(roomID, r);
			}
		}
		
		/// <summary>
		/// The start of each slot may be any 900-step key inside an entry, not only that entry's
		/// start. Because an accepted entry becomes Pending, a second slot that lands on the same
		/// entry fails the Requestable check and rejects the whole file.
		/// </summary>
		public ArrayList processRoomRequests(string bumpOptOutput)
		{
			ArrayList sr = new ArrayList(), pending = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.Load(bumpOptOutput);

			foreach(XmlNode slot in doc.DocumentElement.ChildNodes)
			{
				string roomID = slot.Attributes["room"].Value;
				long tsStart = long.Parse(slot.Attributes["start"].Value);
				int duration = int.Parse(slot.Attributes["duration"].Value);
				float gain = float.Parse(slot.Attributes["gain"].Value);
				string evt = slot.Attributes["event"].Value;
				Room r = rooms[roomID] as Room;
				// An unknown room, or a slot that is missing or not Requestable, discards every
				// request built so far, and the slots this file marked Pending are Requestable again.
				if (r == null) { foreach (CalendarEntry p in pending) p.status = BCStatus.Requestable; return new ArrayList(); }
				CalendarEntry ce = r.entries[tsStart] as CalendarEntry;
				if (ce == null || ce.status != BCStatus.Requestable) { foreach (CalendarEntry p in pending) p.status = BCStatus.Requestable; return new ArrayList(); }
				ce.status = BCStatus.Pending;
				pending.Add(ce);
				CertainPlf match = new CertainPlfImpl();
				match.AddPoint(tsStart, 1d);
				match.AddPoint(tsStart, 1d);
				sr.Add(new RoomRequestImpl(
					evt, 0, 0, "Room:"+roomID, 
					duration, gain, match));
			}
			return sr;
		}

		/// <summary>
		/// All of an entry's step keys share one object, so this changes the status of the whole
		/// entry that covers tsStart. It returns false when the room or the step is unknown.
		/// </summary>
		public bool setStatus(string roomID, long tsStart, BCStatus newStatus)
		{
			Room r = rooms[roomID] as Room;
			if (r == null) { return false; }
			CalendarEntry ce = r.entries[tsStart] as CalendarEntry;
			if (ce == null) { return false; }
			ce.status = newStatus;
			return true;
		}

		public BCStatus getStatus(string roomID, long tsStart)
		{
			Room r = rooms[roomID] as Room;
			// Unknown rooms and steps outside every entry read as Available.
			if (r == null) { return BCStatus.Available; }
			CalendarEntry ce = r.entries[tsStart] as CalendarEntry;
			if (ce == null) { return BCStatus.Available; }
			return ce.status;
		}

		#endregion

		#region Miscelaneous

		private void AddAttribute(XmlDocument doc, XmlNode n, string attribute, string val)
		{
			XmlAttribute a = doc.CreateAttribute(attribute);
			a.Value = val;
			n.Attributes.Append(a);
		}
		#endregion

		/// <summary>
		/// Only Requestable entries are exported, and processRoomRequests accepts only Requestable
		/// entries.
		/// </summary>
		public enum BCStatus { Available, Requestable, NonRequestable, Pending }

	}

	class CalendarEntry
	{
		public long tsStart;
		public long tsFinish;
		public string roomID;
		public double bumpProb;
		/// <summary>
		/// Holds the input c value in hundredths, truncated.
		/// </summary>
		public int bumpCost;
		public BumpingCalendar.BCStatus status;
	}

	class Room
	{
		public string id;
		/// <summary>
		/// Maps each 900-step timestamp inside an entry to that entry.
		/// </summary>
		public Hashtable entries = new Hashtable();
		public Room(string _id)
		{
			id = _id;
		}
		/// <summary>
		/// Adds the keys tsStart, tsStart+900 and onward while below tsFinish: a start of 0 and a
		/// finish of 2700 give 0, 900 and 1800. An entry whose finish is not after its start gets
		/// no key, and overlapping steps in one room make Hashtable.Add throw.
		/// </summary>
		public void AddEntry(CalendarEntry ce)
		{
			for(long i = ce.tsStart; i < ce.tsFinish; i += 900)
				entries.Add(i, ce);
		}
	}
}
