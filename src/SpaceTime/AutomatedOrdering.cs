/*
 * Turns vendor order requests into HTTP GET calls against quote servlets and paces them so that at
 * most one request goes out per timer tick. PlaceOrder, ConfirmOrder and CancelOrder wrap their
 * arguments in a Request, and ProcessIncoming either sends it at once or queues it; TimerElapsed
 * then sends one queued request per interval, always under the requestQueue lock. A placement
 * fills a NameValueCollection of form fields for its vendor family through a Fill method and
 * shared Add helpers, and BuildURLfromNVC joins those fields into a query string. Security
 * placements read a quote id from the response and queue its confirmation, and emailed quote links
 * can queue confirmations too. A counter of open placements and cancellations tells the data
 * adapter when everything is confirmed, and ProcessAllOrderChanges feeds pending changes from the
 * adapter into these calls, highest utility first.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;

using System.Net;

namespace SpaceTime {
	/// <summary>
	/// The timer raises Elapsed on a thread-pool thread, so every field below is shared between
	/// callers and that thread; requestQueue doubles as the lock object.
	/// </summary>
	public class AutomatedOrdering {
		/// <summary>
		/// counter goes up in PlaceOrder and CancelOrder and goes down after a confirmation or
		/// cancellation request is sent; maxCounter keeps the highest value counter has reached and
		/// only DisableOrdering resets it.
		/// </summary>
		private int counter, maxCounter;
		/// <summary>
		/// enabled gates all incoming requests and is cleared by setVendorDBinfo; safeToGo allows
		/// one immediate send until the timer finds the queue empty; allowConfirming gates
		/// EmailArrived; notification decides whether counter reaching zero re-enables ordering.
		/// </summary>
		private bool enabled, allowOrdering, allowConfirming, notification, safeToGo;
		
		// timer for periodically dequeuing requests
		private System.Timers.Timer timer;

		// filled with mysql database access info
		private string dbHostname, dbPort, dbUsername, dbPassword, dbDatabase;

		/// <summary>
		/// Supplies the orders manager for ProcessAllOrderChanges and receives the placed/confirmed
		/// notifications.
		/// </summary>
		private SpaceTimeDataAdapterImpl dAdapt;
		/// <summary>
		/// One WebClient serves every request; the sends reached through ProcessRequest all run
		/// inside the requestQueue lock, so this instance never handles two of them at once.
		/// </summary>
		private WebClient webClient;
		
		// strings containing the longer forms of rooms, events, and months
		// for example, rooms["CarnegieI"] returns "Carnegie I"
		private NameValueCollection rooms, events, months;

		// hashtables used to look up sizes or servlet info based on floral id
		private Hashtable floralItemsTable, vendorTable;

		// lookups for current quote identification methods
		private Lookup quoteIDLookup, eventSourcesLookup;

		// table filled with indexes corresponding to av item arrays and quantities
		private string[,] avItems;
		// table filled with indexes corresponding to meal types and quantities
		private string[,] cateringMealTypes;
		// table filled with indexes corresponding to other catering items
		private string[,] cateringItems;

		// input queue for processing incoming requests
		private Queue requestQueue;

		/// <summary>
		/// A queued vendor request: placements use the event, item, room and timing fields, while
		/// confirmations and cancellations carry only quoteID and vendorID.
		/// </summary>
		internal class Request {
			public enum Type { placement, confirmation, cancellation };

			public string eventID, vendorID, itemID, roomID, quoteID;
			/// <summary>
			/// start is a Unix timestamp in seconds and duration is in seconds, because GetDateTime
			/// adds both as seconds.
			/// </summary>
			public long start;
			public int quantity, duration;
			public Type type;

			public Request(string _eventID, string _vendorID, string _itemID, string _roomID, int _quantity, long _start, int _duration, Type _type) {
				type = _type;
				eventID = _eventID;
				vendorID = _vendorID;
				itemID = _itemID;
				roomID = _roomID;
				quantity = _quantity;
				start = _start;
				duration = _duration;
			}				

			/// <summary>
			/// Used for confirmations and cancellations; the placement fields stay null or zero.
			/// </summary>
			public Request(string _quoteID, string _vendorID, Type _type) {
				type = _type;
				quoteID = _quoteID;
				vendorID = _vendorID;
			}
		}
		
		// lookup table class for handling case insensitive lookups easier.
		internal class Lookup {
			/// <summary>
			/// Both get and set lowercase the key, so "AV1" and "av1" reach the same entry; a
			/// missing key returns null, and a null key throws at ToLower.
			/// </summary>
			public object this[string key] {
				get {
					return table[key.ToLower()];
				}
				set {
					table[key.ToLower()] = value;
				}
			}
			
			/// <summary>
			/// Holds only lowercased keys, written through the indexer above.
			/// </summary>
			private Hashtable table = new Hashtable();
		   
			public Lookup(){}
		}

		// Constructor
		// creates internal tables for all constant info
		public AutomatedOrdering(SpaceTimeDataAdapterImpl adapter, int requestFrequency) {
			dAdapt = adapter;
			counter = 0;
			maxCounter = 0;
			enabled = true;
			safeToGo = true;
			notification = true;
			allowOrdering = true;
			// Confirming from email stays off until EnableConfirming is called.
			allowConfirming = false;
			webClient = new WebClient();
			requestQueue = new Queue();
			
			// The interval is in milliseconds; a requestFrequency of zero or less makes the Timer
			// constructor throw.
			timer = new System.Timers.Timer(requestFrequency);
			timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsed);
			// The timer starts before the lookup tables are built; a tick that comes this early
			// finds the queue empty and only sets safeToGo.
			timer.Start();

			// The Fill methods, EmailArrived and ProcessOrderChange read these tables, so they
			// must exist before any order call arrives.
			InitializeRooms();
			InitializeEvents();
			InitializeMonths();
			InitializeAVItems();
			InitializeFloralItemsTable();
			InitializeCateringItems();
			InitializeEventSourcesLookup();
			InitializeVendorTable();
			InitializeQuoteIDLookup();
		}

		// if we are not limiting the rate incoming requests, process them as soon as we get them
		private void ProcessIncoming(Request r) {
			// When enabled is false, the request is dropped without notice, even though PlaceOrder
			// and CancelOrder have already counted it.
			if (enabled) {
				// The timer thread sends from the same queue with the same WebClient.
				lock (requestQueue) {
					// Example with a 1000 ms timer: a first PlaceOrder on an idle queue is sent at
					// once, and a second call made before the next tick is queued and sent on that
					// tick.
					if (safeToGo && requestQueue.Count == 0) {
						// Blocks a second immediate send, the confirmation a security placement
						// triggers included, until the next tick finds the queue empty again.
						safeToGo = false;
						requestQueue.Enqueue(r);
						// Sending happens inside the lock. When a security placement calls
						// ConfirmOrder, it re-enters ProcessIncoming on the same thread, and
						// because Monitor locks are reentrant this does not deadlock.
						DequeueAndProcess();
					} else {
						requestQueue.Enqueue(r);
					}
				}
			}
		}

		// process the first thing in the queue and dequeue it once it went out
		private void DequeueAndProcess() {
			// Throws if the queue is empty; callers check Count or enqueue first.
			try {
				// Peek comes before Dequeue so that the request stays at the head until it has
				// been sent; any exception other than WebException passes to the caller and leaves
				// the request at the head.
				ProcessRequest(requestQueue.Peek() as Request);
				// This removes the request that was just peeked, because nothing else can dequeue
				// while the lock is held.
				requestQueue.Dequeue();
			} catch (WebException e) {
				// A request that failed on the network stays first in the queue for the next tick.
				Console.WriteLine("vendor request failed, sent again later: {0}", e.Message);
			}
		}

		// call appropriate method depending on type of request
		// in this case, placement, confirmation, or cancellation
		private void ProcessRequest(Request r) {
			// A placement does not touch the counter here; the count that PlaceOrder added comes
			// off only when a confirmation is later sent.
			if (r.type == Request.Type.placement) {
				PlaceOrderFromQueue(r.eventID, r.vendorID, r.itemID, r.roomID, r.quantity, r.start, r.duration);
			} else if (r.type == Request.Type.confirmation) {
				// these next two don't require user interaction
				ConfirmOrCancelFromQueue(r.quoteID, r.vendorID, "http://quotes.example:8080/myapp/QuoteAcceptedServlet?");
				// signal to dec internal query counter
				DecrementCounter();
			} else if (r.type == Request.Type.cancellation) {
				// Takes off the count that CancelOrder added.
				ConfirmOrCancelFromQueue(r.quoteID, r.vendorID, "http://quotes.example:8080/myapp/QuoteCancelServlet?");
				// signal to dec internal query counter
				DecrementCounter();
			}
		}

		// called by public place order when receiving a new request
		private void IncrementCounter() {
			// DecrementCounter takes no lock of its own; it is reached only through
			// ProcessRequest, which runs inside this same lock.
			lock (requestQueue) {
				++counter;
				// update our count of the maximum concurrent queries at a given time
				maxCounter = Math.Max(maxCounter, counter);
			}
		}
		
		// dec counter from entered values
		private void DecrementCounter() {
			--counter;
			// Example: a security PlaceOrder raises counter from 0 to 1, its automatic
			// confirmation brings it back to 0, and EnableOrdering then notifies the adapter.
			if (notification && counter == 0) {
				EnableOrdering();
			}
		}
		
		/// <summary>
		/// Counts the order first, then hands it to ProcessIncoming, which may send on the calling
		/// thread and block on network I/O.
		/// </summary>
		public void PlaceOrder(string eventID, string vendorID, string itemID, string roomID, int quantity, long start, int duration) {
			IncrementCounter();
			ProcessIncoming(new Request(eventID, vendorID, itemID, roomID, quantity, start, duration, Request.Type.placement));
		}

		/// <summary>
		/// Does not raise counter, yet sending the confirmation lowers it; this balances the count
		/// added by an earlier PlaceOrder.
		/// </summary>
		public void ConfirmOrder(string quoteID, string vendorID) {
			ProcessIncoming(new Request(quoteID, vendorID, Request.Type.confirmation));
		}
		
		public void CancelOrder(string quoteID, string vendorID) {
			IncrementCounter();
			
			ProcessIncoming(new Request(quoteID, vendorID, Request.Type.cancellation));
		}

		public enum ChangeType { Placement, Modification, Cancellation };

		/// <summary>
		/// Collects every pending cancellation, modification and placement from the orders manager,
		/// sorts them by utility and issues each one through ProcessOrderChange.
		/// </summary>
		public void ProcessAllOrderChanges() {
			// get an order manager
			OrdersManager om = dAdapt.GetOrdersManager();
			int numPlacements = om.PlacementsCount();
			int numModifications = om.ModificationsCount();
			int numCancellations = om.CancellationsCount();
			ArrayList orderChanges = new ArrayList(numPlacements + numModifications + numCancellations);

			// go through all cancellations
			for (int i = 0; i < numCancellations; i++) {
				OrderChange oc = om.CancellationAt(i);
				orderChanges.Add(new OrderChangeHolder('c', oc));
			}

			// go through all modifications
			for (int i = 0; i < numModifications; i++) {
				OrderChange oc = om.ModificationAt(i);
				orderChanges.Add(new OrderChangeHolder('m', oc));
			}

			// go through all placements
			for (int i = 0; i < numPlacements; i++) {
				OrderChange oc = om.PlacementAt(i);
				orderChanges.Add(new OrderChangeHolder('p', oc));
			}

			// Uses OrderChangeHolder.CompareTo, which gives descending utility, so utilities 2, 5
			// and 3 are processed as 5, 3, 2. ArrayList.Sort is not stable, so changes with equal
			// utility need not keep the cancellation-modification-placement order of the loops
			// above.
			orderChanges.Sort();

			// go through this sorted list of all order changes
			foreach (OrderChangeHolder och in orderChanges) {
				// The letters 'p', 'm' and 'c' are the ones assigned in the three loops above.
				if (och.changeType == 'p') {
					ProcessOrderChange(och.oc, ChangeType.Placement);
				} else if (och.changeType == 'm') {
					ProcessOrderChange(och.oc, ChangeType.Modification);
				} else if (och.changeType == 'c') {
					ProcessOrderChange(och.oc, ChangeType.Cancellation);
				}
			}
		}

		/// <summary>
		/// Pairs an order change with its kind letter so the combined list can be sorted by
		/// utility.
		/// </summary>
		internal class OrderChangeHolder : IComparable {
			public char changeType;
			public OrderChange oc;

			public OrderChangeHolder(char changeType, OrderChange oc) {
				this.changeType = changeType;
				this.oc = oc;
			}

			public int CompareTo(object other) {
				// Compares the other holder against this one, which reverses the order to highest
				// utility first; a non-holder argument throws InvalidCastException.
				return ((OrderChangeHolder) other).oc.Utility.CompareTo(oc.Utility);
			}
		}

		/// <summary>
		/// Placements become PlaceOrder, cancellations become CancelOrder, and a modification
		/// becomes a cancel of the old order followed by a placement of the new one.
		/// </summary>
		public void ProcessOrderChange(OrderChange oc, ChangeType changeType) {
			Console.WriteLine("Utility: {0} ...", oc.Utility);

			if (changeType == ChangeType.Placement) {
				Order newOrder = oc.GetNewOrder();
				Console.WriteLine("PlaceOrder({0}, {1}, {2}, {3}, {4}, {5}, {6})", newOrder.EventId, newOrder.VendorId, newOrder.ItemId, newOrder.RoomId, newOrder.Count, newOrder.StartTime, newOrder.Duration);
				PlaceOrder(newOrder.EventId, newOrder.VendorId, newOrder.ItemId, newOrder.RoomId, newOrder.Count, newOrder.StartTime, newOrder.Duration);
				return;
			} else if (changeType == ChangeType.Modification) {
				Order oldOrder = oc.GetOldOrder();
				Order newOrder = oc.GetNewOrder();

				// The quote string is the vendor's prefix followed by the external id, for example
				// "audioVisual" + 17 gives "audioVisual17"; the lookup ignores case, and for an
				// unknown vendor the null prefix joins as empty.
				string oldQuoteString = (string) quoteIDLookup[oldOrder.VendorId] + oldOrder.ExternalId;
				Console.WriteLine("CancelOrder({0}, {1})", oldQuoteString, oldOrder.VendorId);
				// The cancellation is issued before the new placement, and both pass through the
				// same FIFO queue, so the vendor receives the cancel first.
				CancelOrder(oldQuoteString, oldOrder.VendorId);
				
				Console.WriteLine("PlaceOrder({0}, {1}, {2}, {3}, {4}, {5}, {6})", newOrder.EventId, newOrder.VendorId, newOrder.ItemId, newOrder.RoomId, newOrder.Count, newOrder.StartTime, newOrder.Duration);
				PlaceOrder(newOrder.EventId, newOrder.VendorId, newOrder.ItemId, newOrder.RoomId, newOrder.Count, newOrder.StartTime, newOrder.Duration);
				return;
			} else if (changeType == ChangeType.Cancellation) {
				Order oldOrder = oc.GetOldOrder();

				string oldQuoteString = (string) quoteIDLookup[oldOrder.VendorId] + oldOrder.ExternalId;

				Console.WriteLine("CancelOrder({0}, {1})", oldQuoteString, oldOrder.VendorId);
				CancelOrder(oldQuoteString, oldOrder.VendorId);
				return;
			}
		}

		// standard date time <-> unix timestamp functions
		private static DateTime GetDateTime(long timestamp) {
			// Counts from the Unix epoch without any time-zone conversion, so the result shows UTC
			// wall-clock time with an unspecified Kind; 5400 gives 01:30 on the epoch day.
			DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			return d.AddSeconds(timestamp);
		}

		private string MonthNumToName(int num) {
			// Keys are the strings "1" to "12"; any other number returns null.
			return (string) months[num.ToString()];
		}
		
		// get disp value from translation, or just the key if there's no translation
		private string GetValueFromNVC(NameValueCollection nvc, string key) {
			// A code missing from the table passes through unchanged, so an unknown room code such
			// as "RoomX" is sent as "RoomX".
			string s = nvc[key];
			return s != null ? s : key;
		}

		/// <summary>
		/// Matching of vendor IDs is case-sensitive, so "AV1" fits no branch here; for an unmatched
		/// vendor nothing is filled, and the URL becomes the base without its trailing '?'.
		/// </summary>
		public void PlaceOrderFromQueue(string eventID, string vendorID, string itemID, string roomID, int quantity, long start, int duration) {
			NameValueCollection nvc = new NameValueCollection();
			
			DateTime startTime = GetDateTime(start);
			// Example: start 0 with duration 5400 gives a window from 00:00 to 01:30.
			DateTime endTime = GetDateTime(start + duration);

			// security order puts together nvc for a security vendor order
			if (vendorID.Equals("security")) {
				FillSecurityOrder(nvc, eventID, vendorID, itemID, roomID, quantity, startTime, endTime);
			} else if (vendorID.Equals("av1") || vendorID.Equals("av2") || vendorID.Equals("av3") ) {
				FillAVOrder(nvc, eventID, vendorID, itemID, roomID, quantity, startTime, endTime);
			} else if (vendorID.Equals("catering1") || vendorID.Equals("catering2") || vendorID.Equals("catering3")) {
				FillCateringOrder(nvc, eventID, vendorID, itemID, roomID, quantity, startTime, endTime);
			} else if (vendorID.Equals("rental1") || vendorID.Equals("rental2") || vendorID.Equals("rental3")) {
				FillRentalOrder(nvc, eventID, vendorID, itemID, roomID, quantity, startTime, endTime);
			} else if (vendorID.Equals("floral1") || vendorID.Equals("floral2") || vendorID.Equals("floral3")) {
				FillFloralOrder(nvc, eventID, vendorID, itemID, roomID, quantity, startTime, endTime);
			}

			string url = BuildURLfromNVC("http://quotes.example:8080/myapp/TestHarnessServlet?", nvc);
			// A network or HTTP failure raises WebException here, and DequeueAndProcess catches it
			// so the placement stays queued.
			TextReader tr = new StreamReader(webClient.OpenRead(url));
			string content = tr.ReadToEnd();
			tr.Close();

			// if we're doing ordering, we're going to also send back a conf if it comes back positive
			if (vendorID.Equals("security")) {
				// match quote id out of page
				Match m = Regex.Match(content, "formName.quoteID.value = \"(?<quoteID>security\\d+)\"");
				
				string unique = "";
				// if match success, get quote id
				if (m.Success) {
					unique = m.Groups["quoteID"].Value;
				}
				// otherwise it's scewed and will remain the default of "" and never get used

				// submit confirmation
				ConfirmOrder(unique, "security");
			}
		}

		// either confirm or send a cancel, the urls are dif
		public void ConfirmOrCancelFromQueue(string quoteID, string vendorID, string urlBase) {
			// The event source is looked up before vendorID is uppercased; the lookup ignores
			// case, so both forms find the same entry.
			NameValueCollection nvc = new NameValueCollection();

			string eventSource = (string) eventSourcesLookup[vendorID];			

			// fixes for current hack
			if (vendorID.StartsWith("av")) {
				// AV vendors are sent in upper case, so "av2" becomes "AV2"; every other vendor ID
				// is sent unchanged.
				vendorID = vendorID.ToUpper();
			}

			FillConfirmOrCancel(nvc, quoteID, vendorID, eventSource);
			
			string url = BuildURLfromNVC(urlBase, nvc);
			// The response body is not read; opening the stream sends the request, and a failure
			// raises WebException.
			webClient.OpenRead(url).Close();
		}

		// handler for incoming email messages
		public void EmailArrived(string xml) {
			// Only &amp; is decoded, so that the literal & in the pattern below can match query
			// strings inside escaped mail text.
			xml = xml.Replace("&amp;", "&");

			if (allowConfirming) {
				// extract links from emails
				// match quoteServlet & uniqueID
				string pattern = @"/myapp/webForms/(?<quoteServlet>[a-zA-Z/.]+)\?eventSource=[a-zA-Z/.]+\&uniqueID=(?<uniqueID>\d+)";
				// Only the first link is used. For example,
				// ".../myapp/webForms/Security/SecurityQuote.jsp?eventSource=x&uniqueID=12" gives
				// the servlet path "Security/SecurityQuote.jsp" and the uniqueID "12", which leads
				// to quote "security12" for vendor "security".
				Match m = Regex.Match(xml, pattern);
				
				// if match success, get quoteServlet & uniqueID
				string vendorID = "";
				string uniqueID = "";
				if (m.Success) {
					vendorID = m.Groups["quoteServlet"].Value;
					uniqueID = m.Groups["uniqueID"].Value;
					// lookup the quote id
					string[] tempArray = (string[]) vendorTable[vendorID];
					
					// A servlet path missing from vendorTable makes tempArray null, and this line
					// then throws NullReferenceException.
					string quoteID = tempArray[0] + uniqueID;
					string vendor = tempArray[1];

					Console.WriteLine("confirming order {0} from vendor {1}", quoteID, vendor);
					
					// send confirmation
					ConfirmOrder(quoteID, vendor);
				}
			}
		}

		// Start of filling NVC methods
		public void FillConfirmOrCancel(NameValueCollection nvc, string quoteID, string vendorID, string eventSource) {
			// timing
			AddCurrentTimeInfo(nvc);

			// Each value is set by key, so the vendor, quote and event-source fields hold one
			// value each.
			nvc["eventSource"] = eventSource;
			nvc["vendorID"] = vendorID;
			nvc["quoteID"] = quoteID;
			// ex, security3 => uniqueID == 3
			Match m = Regex.Match(quoteID, @"[a-zA-Z]+(?<uniqueID>\d+)");
			if (m.Success) {
				nvc["uniqueID"] = m.Groups["uniqueID"].Value;
			}
		}

		public void FillAVOrder(NameValueCollection nvc, string eventID, string vendorID, string itemID, string roomID, int quantity, DateTime start, DateTime end) {
			nvc["requestType"] = "audioVisual";

			// timing
			AddCurrentTimeInfo(nvc);
			AddContactInfo(nvc);
			AddLocationInfo(nvc, eventID, roomID);
			AddEventDayInfo(nvc, start);
			AddEventTimeInfo(nvc, start, end);

			// vendorID slightly off value
			nvc[vendorID.ToUpper()] = "Yes";

			// Every one of the AV rows is written: only the row whose first column equals itemID
			// exactly gets "Yes" and the quantity, and all others get "No" with an empty quantity.
			// Example: "computerProjector" with quantity 2 sets compProj=Yes and quantCompProj=2.
			for (int i = 0 ; i <= avItems.GetUpperBound(0); i++) {
				if (itemID.Equals(avItems[i,0])) {
					nvc[avItems[i,1]] = "Yes";
					nvc[avItems[i, 2]] = quantity.ToString();
				} else {
					nvc[avItems[i, 1]] = "No";
					nvc[avItems[i, 2]] = "";
				}
			}
		}

		/// <summary>
		/// Strips suffixes from itemID in a fixed order (Alcohol, Regular, meal type) and then
		/// matches what is left. Example: "boxLunchVeganRegular" with quantity 5 sets quantMeals=5,
		/// vegan=Yes and quantVegan=5, leaves "boxLunch", and sets selection to "lunchBox".
		/// </summary>
		public void FillCateringOrder(NameValueCollection nvc, string eventID, string vendorID, string itemID, string roomID, int quantity, DateTime start, DateTime end) {
			nvc["requestType"] = "catering";
			
			// timing
			AddCurrentTimeInfo(nvc);
			AddContactInfo(nvc);
			AddLocationInfo(nvc, eventID, roomID);
			AddEventDayInfo(nvc, start);
			AddEventTimeInfo(nvc, start, end);

			nvc[vendorID] = "Yes";

			if (itemID.EndsWith("Alcohol")) {
				// Replace removes every occurrence of the word, not only the suffix.
				itemID = itemID.Replace("Alcohol", "");
			}
			
			if (itemID.EndsWith("Regular")) {
				nvc["quantMeals"] = quantity.ToString();
				itemID = itemID.Replace("Regular", "");
			} else {
				// Without the Regular suffix, quantMeals is "0" and the quantity appears only in a
				// matching meal-type field.
				nvc["quantMeals"] = "0";
			}
			
			for (int i = 0 ; i <= cateringMealTypes.GetUpperBound(0); i++) {
				// A matched meal type is removed from itemID, so later rows and the item lookup
				// below see the shortened id.
				if (itemID.EndsWith(cateringMealTypes[i,0])) {
					nvc[cateringMealTypes[i, 1]] = "Yes";
					nvc[cateringMealTypes[i, 2]] = quantity.ToString();
					itemID = itemID.Replace(cateringMealTypes[i, 0], "");
				} else {
					nvc[cateringMealTypes[i, 1]] = "No";
					nvc[cateringMealTypes[i, 2]] = "0";
				}
			}

			for (int i = 0; i <= cateringItems.GetUpperBound(0); i++) {
				if (itemID.Equals(cateringItems[i,0])) {
					// The chained assignment sets both "selection" and a field named by the form
					// code to that code; if no item matches, neither field is set.
					nvc["selection"] = nvc[cateringItems[i,1]] = cateringItems[i, 1];
				}
			}
		}

		public void FillRentalOrder(NameValueCollection nvc, string eventID, string vendorID, string itemID, string roomID, int quantity, DateTime start, DateTime end) {
			nvc["requestType"] = "rentals";

			// timing
			AddCurrentTimeInfo(nvc);
			AddContactInfo(nvc);
			AddLocationInfo(nvc, eventID, roomID);
			// This form takes single-day date fields instead of AddEventDayInfo.
			AddEventTimeInfo(nvc, start, end);
			
			// Example: a start in month 3 gives "March".
			nvc["singleMonth"] = MonthNumToName(start.Month);
			nvc["singleDay"] = start.Day.ToString();
			nvc["singleYear"] = start.Year.ToString();
			nvc["rentalType"] = "singleDay";

			nvc[vendorID] = "Yes";
		}

		/// <summary>
		/// Security uses its own startTime/endTime fields in place of AddEventTimeInfo, and it
		/// sends a fixed set of yes/no answers.
		/// </summary>
		public void FillSecurityOrder(NameValueCollection nvc, string eventID, string vendorID, string itemID, string roomID, int quantity, DateTime start, DateTime end) {
			nvc["requestType"] = "security";

			AddCurrentTimeInfo(nvc);
			AddContactInfo(nvc);
			AddLocationInfo(nvc, eventID, roomID);
			AddEventDayInfo(nvc, start);

			nvc["startTime"] = FormatTime(start);
			nvc["endTime"] = FormatTime(end);

			nvc["numberSecurityStaff"] = quantity.ToString();

			// Only the exact id "plainClothes" selects plain clothes; any other itemID is sent as
			// uniformed.
			if (itemID.Equals("plainClothes")) {
				nvc["securityClothing"] = "Plain Clothes";
			} else {
				nvc["securityClothing"] = "Uniformed";
			}

			// fudge assume no

			nvc["crowdControl"] = "Yes";
			// These answers are fixed and do not depend on the order.
			nvc["parkingAssistance"] = "No";
			nvc["alcohol"] = "No";
			nvc["trafficControl"] = "No";
			nvc["vip"] = "No";
			
			// functions

			nvc["funcMaintainPerimeter"] = "Yes";
			nvc["funcServeAlcohol"] = "No";
			nvc["funcOpenGarage"] = "No";
			nvc["funcGuardValuables"] = "No";
			nvc["funcMonitorTraffic"] = "No";
			nvc["funcMaintainPresence"] = "No";
		}

		public void FillFloralOrder(NameValueCollection nvc, string eventID, string vendorID, string itemID, string roomID, int quantity, DateTime start, DateTime end) {
			nvc["requestType"] = "floral";
			AddCurrentTimeInfo(nvc);
			AddContactInfo(nvc);
			AddLocationInfo(nvc, eventID, roomID);
			AddEventDayInfo(nvc, start);
			AddEventTimeInfo(nvc, start, end);

			nvc["vendorID"] = vendorID;

			// Item numbers 1 to 4 index the vendor's array, whose index 0 is an empty placeholder,
			// so the positions line up with form fields item1 to item4.
			for (int i = 1; i < 5; i++) {
				string iString = i.ToString();
				nvc["item" + iString] = "No";
				nvc["quantItem" + iString] = "";
				nvc["sizeItem" + iString] = "Please Select One";
				nvc["flowerTypeItem" + iString] = "";

				foreach (String size in (string[]) floralItemsTable["_sizes"]) {
					// itemID must be an item name followed by a size. Example: "crystalVaseLarge"
					// sets item2=Yes, quantItem2 to the quantity, sizeItem2=Large and
					// flowerTypeItem2=Roses; an unknown vendorID throws NullReferenceException
					// here.
					if (itemID.Equals(((string[]) floralItemsTable[vendorID])[i] + size)) {
						nvc["item" + iString] = "Yes";
						nvc["quantItem" + iString] = quantity.ToString();
						nvc["sizeItem" + iString] = size;
						nvc["flowerTypeItem" + iString] = "Roses";
					}
				}
			}
		}

		// room codenames -> display names
		private void InitializeRooms() {
			rooms = new NameValueCollection();
			rooms.Add("CarnegieI", "Carnegie I");
			rooms.Add("CarnegieII", "Carnegie II");
			rooms.Add("ConferenceA", "Conference A");
			rooms.Add("ConferenceB", "Conference B");
			rooms.Add("ConferenceC", "Conference C");
			rooms.Add("ConferenceD", "Conference D");
			rooms.Add("ConferenceE", "Conference E");
			rooms.Add("ConferenceFoyer", "Conference Foyer");
			rooms.Add("FoxChapel", "Fox Chapel");
			rooms.Add("GrandBallroom", "Grand Ballroom");
			rooms.Add("GrantSuiteA", "Grant Suite A");
			rooms.Add("GrantSuiteB", "Grant Suite B");
			rooms.Add("GrantSuiteC", "Grant Suite C");
			rooms.Add("GrantSuiteBar", "Grant Suite Bar");
			rooms.Add("GrantSuiteFoyer", "Grant Suite Foyer");
			rooms.Add("MtLebanon", "Mt. Lebanon");
			rooms.Add("PaneledOval", "Paneled/Oval");
			rooms.Add("ParkviewEast", "Parkview East");
			rooms.Add("ParkviewWest", "Parkview West");
			rooms.Add("ParkviewWestFoyer", "Parkview West Foyer");
			rooms.Add("ParlorD", "Parlor D");
			rooms.Add("ParlorEF", "Parlor E/F");
			rooms.Add("ParlorG", "Parlor G");
			rooms.Add("ThreeRivers", "Three Rivers");
			rooms.Add("WilliamPennBallroom", "William Penn Ballroom");
			rooms.Add("Mehrabian1001", "Mehrabian 1001");
			rooms.Add("Mehrabian1501", "Mehrabian 1501");
			rooms.Add("Mehrabian2005", "Mehrabian 2005");
			rooms.Add("Mehrabian2015", "Mehrabian 2015");
			rooms.Add("Mehrabian2505", "Mehrabian 2505");
			rooms.Add("Mehrabian2515", "Mehrabian 2515");
			rooms.Add("Stever1250", "Stever 1250");
			rooms.Add("Stever1260", "Stever 1260");
			rooms.Add("Stever1265", "Stever 1265");
			rooms.Add("Stever1270", "Stever 1270");
			rooms.Add("Stever1340", "Stever 1340");
			rooms.Add("Stever1345", "Stever 1345");
			rooms.Add("Stever1350", "Stever 1350");
			rooms.Add("Stever1420", "Stever 1420");
			rooms.Add("Stever1435", "Stever 1435");
			rooms.Add("Stever1440", "Stever 1440");
			rooms.Add("Stever2255", "Stever 2255");
			rooms.Add("Stever2260", "Stever 2260");
			rooms.Add("Stever2355", "Stever 2355");
			rooms.Add("Stever2420", "Stever 2420");
			rooms.Add("Stever2455", "Stever 2455");
			rooms.Add("Stever2450A", "Stever 2450 A");
			rooms.Add("Stever2450B", "Stever 2450 B");
			rooms.Add("Stever2450C", "Stever 2450 C");
			rooms.Add("CostaAuditorium", "Costa Auditorium");
			rooms.Add("DowdAuditorium", "Dowd Auditorium");
			rooms.Add("LandisAuditorium", "Landis Auditorium");
			rooms.Add("ReceptionFoyer", "Reception Foyer");
			rooms.Add("ReceptionI", "Reception I");
			rooms.Add("ReceptionII", "Reception II");
			rooms.Add("ReceptionIIIIV", "Reception III/IV");
			rooms.Add("UC1987", "UC 1987");
			rooms.Add("McConomyAuditorium", "McConomy Auditorium");
			rooms.Add("Rangos12", "Rangos 1/2");
			rooms.Add("Rangos3", "Rangos 3");
			rooms.Add("SchatzAtrium", "Schatz Atrium");
			rooms.Add("SchatzDiningRoom", "Schatz Dining Room");
			rooms.Add("SkiboCoffeehouse", "Skibo Coffeehouse");
		}

		// event codenames -> display names
		private void InitializeEvents() {
			events = new NameValueCollection();
			events.Add("SessionA1", "Session A1");
			events.Add("SessionC1", "Session C1");
			events.Add("SessionP1", "Session P1");
			events.Add("SessionP2", "Session P2");
			events.Add("SessionT1", "Session T1");
			events.Add("SessionT2", "Session T2");
			events.Add("SessionA2", "Session A2");
			events.Add("SessionA3", "Session A3");
			events.Add("SessionC2", "Session C2");
			events.Add("SessionM1", "Session M1");
			events.Add("SessionO1", "Session O1");
			events.Add("SessionT3", "Session T3");
			events.Add("SessionT4", "Session T4");
			events.Add("SessionA4", "Session A4");
			events.Add("SessionM2", "Session M2");
			events.Add("SessionC3", "Session C3");
			events.Add("SessionC4", "Session C4");
			events.Add("SessionO2", "Session O2");
			events.Add("ExecComm", "Exec Comm");
			events.Add("SpecialInterest1", "Special Interest 1");
			events.Add("SpecialInterest2", "Special Interest 2");
			events.Add("SpecialInterest3", "Special Interest 3");
			events.Add("RegistrationandBreakfastMon", "Registration and Breakfast (Mon)");
			events.Add("RegistrationandBreakfastTue", "Registration and Breakfast (Tue)");
			events.Add("RegistrationandBreakfastWed", "Registration and Breakfast (Wed)");
			events.Add("RegistrationandBreakfastThu", "Registration and Breakfast (Thu)");
			events.Add("ConferenceCommitteeMon", "Conference Committee (Mon)");
			events.Add("ConferenceCommitteeTue", "Conference Committee (Tue)");
			events.Add("ConferenceCommitteeWed", "Conference Committee (Wed)");
			events.Add("ConferenceCommitteeThu", "Conference Committee (Thu)");
			events.Add("Workshop1a", "Workshop 1a");
			events.Add("Workshop1b", "Workshop 1b");
			events.Add("Workshop1c", "Workshop 1c");
			events.Add("Workshop1d", "Workshop 1d");
			events.Add("Workshop2a", "Workshop 2a");
			events.Add("Workshop2b", "Workshop 2b");
			events.Add("Workshop2c", "Workshop 2c");
			events.Add("Workshop2d", "Workshop 2d");
			events.Add("DemoA1", "Demo A1");
			events.Add("DemoM1", "Demo M1");
			events.Add("DemoT1", "Demo T1");
			events.Add("DemoM2", "Demo M2");
			events.Add("PanelA1", "Panel A1");
			events.Add("PanelC1", "Panel C1");
			events.Add("PanelT1", "Panel T1");
			events.Add("PanelA2", "Panel A2");
			events.Add("PanelO1", "Panel O1");
			events.Add("PanelO2", "Panel O2");
			events.Add("Plenary1", "Plenary 1");
			events.Add("Plenary2", "Plenary 2");
			events.Add("Plenary3", "Plenary 3");
			events.Add("BreakMonAM", "Break (Mon AM)");
			events.Add("BreakMonPM", "Break (Mon PM)");
			events.Add("BreakTueAM", "Break (Tue AM)");
			events.Add("BreakTuePM", "Break (Tue PM)");
			events.Add("BreakWedAM", "Break (Wed AM)");
			events.Add("BreakWedPM", "Break (Wed PM)");
			events.Add("BreakThuAM", "Break (Thu AM)");
			events.Add("BreakThuPM", "Break (Thu PM)");
			events.Add("StudentSocial", "Student Social");
			events.Add("ExhibitorSocial1", "Exhibitor Social 1");
			events.Add("ExhibitorSocial2", "Exhibitor Social 2");
			events.Add("ExhibitorSocial3", "Exhibitor Social 3");
			events.Add("SponsorSocial", "Sponsor Social");
			events.Add("PosterC1", "Poster C1");
			events.Add("PosterM1", "Poster M1");
			events.Add("PosterP1", "Poster P1");
			events.Add("PosterA1", "Poster A1");
			events.Add("Tutorial1a", "Tutorial 1a");
			events.Add("Tutorial1b", "Tutorial 1b");
			events.Add("Tutorial2a", "Tutorial 2a");
			events.Add("Tutorial2b", "Tutorial 2b");
			events.Add("Tutorial3a", "Tutorial 3a");
			events.Add("Tutorial3b", "Tutorial 3b");
			events.Add("Tutorial4a", "Tutorial 4a");
			events.Add("Tutorial4b", "Tutorial 4b");
			events.Add("ExhibitsSetup", "Exhibits Setup");
			events.Add("ExhibitsTue", "Exhibits (Tue)");
			events.Add("ExhibitsWed", "Exhibits (Wed)");
			events.Add("ExhibitsThu", "Exhibits (Thu)");
			events.Add("ExhibitTeardown", "Exhibit Teardown");
		}

		// month number -> month name
		private void InitializeMonths() {
			// Keys are strings, so lookups must use the month number's ToString.
			months = new NameValueCollection();
			months.Add("1", "January");
			months.Add("2", "February");
			months.Add("3", "March");
			months.Add("4", "April");
			months.Add("5", "May");
			months.Add("6", "June");
			months.Add("7", "July");
			months.Add("8", "August");
			months.Add("9", "September");
			months.Add("10", "October");
			months.Add("11", "November");
			months.Add("12", "December");
		}

		// makes sure fills all locations in table
		private void InitializeAVItems() {
			// Each row holds the item id from the order, the form's checkbox field and the form's
			// quantity field; FillAVOrder writes all 25 rows every time.
			avItems = new string[25, 3] {{ "cdPlayer", "cdPlayer", "quantCDPlayer" }, { "wirelessMic", "wirelessMic", "quantWirelessMic"}, {"lavalierMic", "lavalierMic", "quantLavalierMic"}, {"podiumMic", "podiumMic", "quantPodiumMic"}, {"panelMic", "panelMic", "quantPanelMic"}, {"podLaptopCon", "podLaptopCon", "quantPodLaptopCon"}, {"externalSpeakers", "externalSpeakers", "quantExternalSpeakers"}, {"videoProjector", "videoProj", "quantVideoProj"}, {"computerProjector", "compProj", "quantCompProj" }, { "tvVCRDVD", "tvVCRDVD", "quantTVVCR" }, { "TV", "TV", "quantTV" }, {"slideProjector", "slideProj", "quantSlideProj" }, { "overheadProjector", "overheadProj", "quantOverheadProj"}, { "easel", "easel", "quantEasel" }, { "pcLaptop", "pcLaptop", "quantPCLaptop" }, { "appleLaptop", "appleLaptop", "quantAppleLaptop" }, { "flipCharts", "flipCharts", "quantFlipCharts" }, { "screen", "screen", "quantScreen" }, { "phones", "phones", "quantPhones" }, { "faxMachine", "faxMachine", "quantFax" }, { "computerConnection", "computerCon", "quantComputerCon"}, {"podium", "podium", "quantPodium"}, {"lecturn", "lecturn", "quantLecturn"}, {"videotaping", "videotaping", "quantVideotaping"}, {"laserPointer", "laserPointer", "quantLaserPointer"}};
		}

		private void InitializeFloralItemsTable() {
			floralItemsTable = new Hashtable();
			// "_sizes" shares the table with the vendor keys; the sizes are appended to item names
			// to form item ids.
			floralItemsTable.Add("_sizes", new string[] {"Small", "Medium", "Large"});
			floralItemsTable.Add("floral1", new string[] {"", "plainVase", "crystalVase", "centerpiece", "decorativePlant"});
			floralItemsTable.Add("floral2", new string[] {"", "plainVase", "crystalVase", "centerpiece", "decorativePlant"});
			floralItemsTable.Add("floral3", new string[] {"", "plainVase", "crystalVase", "centerpiece", "decorativePlant"});
		}

		private void InitializeCateringItems() {
			// Meal-type rows hold the id suffix, the checkbox field and the quantity field; item
			// rows hold the item id and the form code sent as the selection.
			cateringMealTypes = new string[,]{{"Vegetarian", "vegetarian", "quantVegetarian"}, {"Vegan", "vegan", "quantVegan"}, {"Atkins", "atkins", "quantAtkins"}, {"Kosher", "kosher", "quantKosher"}};
			cateringItems = new string[,]{{"smallBuffetBreakfast", "breakfastSmallBuffet"}, {"largeBuffetBreakfast", "breakfastLargeBuffet"}, {"continental", "breakfastContinental"}, {"smallBuffetLunch", "lunchSmallBuffet"}, {"largeBuffetLunch", "lunchLargeBuffet"}, {"soupSandwich", "lunchSoup"}, {"boxLunch", "lunchBox"}, {"lightBanquetLunch", "lunchLightBanquet"}, {"mediumBanquetLunch", "lunchMediumBanquet"}, {"fancyBanquetLunch", "lunchFancyBanquet"}, {"reception", "dinnerReception"}, {"lightBanquetDinner", "dinnerLightBanquet"}, {"mediumBanquetDinner", "dinnerMediumBanquet"}, {"fancyBanquetDinner", "dinnerFancyBanquet"}, {"cheeseFruit", "snackCheeseFruit"}, {"pizzaParty", "snackPizza"}, {"giftBasket", "giftBasket"}, {"drinksPastry", "drinksPastry"}};
		}

		private void InitializeEventSourcesLookup() {
			eventSourcesLookup = new Lookup();
			// Keyed by vendor ID; because Lookup lowercases keys, the "AV1" entries are also found
			// for "av1".
			eventSourcesLookup["security"] = "SecurityAcceptQuote.jsp";
			eventSourcesLookup["catering1"] = "MaximalAcceptQuote.jsp";
			eventSourcesLookup["catering2"] = "PghAcceptQuote.jsp";
			eventSourcesLookup["catering3"] = "BBreakAcceptQuote.jsp";
			eventSourcesLookup["AV1"] = "CMUAVAcceptQuote.jsp";
			eventSourcesLookup["AV2"] = "ConferAcceptQuote.jsp";
			eventSourcesLookup["AV3"] = "FlagstaffAVAcceptQuote.jsp";
			eventSourcesLookup["rental1"] = "SpeedyAcceptQuote.jsp";
			eventSourcesLookup["rental2"] = "RentFromUsAcceptQuote.jsp";
			eventSourcesLookup["rental3"] = "ClassicAcceptQuote.jsp";
			eventSourcesLookup["floral1"] = "AdamsAcceptQuote.jsp";
			eventSourcesLookup["floral2"] = "CanalAcceptQuote.jsp";
			eventSourcesLookup["floral3"] = "LilliAcceptQuote.jsp";
		}

		private void InitializeVendorTable() {
			vendorTable = new Hashtable();
			// Keyed case-sensitively by the servlet path taken from email links; each value holds
			// the quote prefix and then the vendor ID that the confirmation is sent under.
			vendorTable["Security/SecurityQuote.jsp"] = new string[] {"security", "security"};
			vendorTable["Catering/MaximalQuote.jsp"] = new string[] {"catering", "catering1"};
			vendorTable["Catering/PghQuote.jsp"] = new string[] {"catering", "catering2"};
			vendorTable["Catering/BBreakQuote.jsp"] = new string[] {"catering", "catering3"};
			vendorTable["AV/CMUAVQuote.jsp"] = new string[] { "audioVisual", "AV1" };
			vendorTable["AV/ConferQuote.jsp"] = new string[] { "audioVisual", "AV2" };
			vendorTable["AV/FlagstaffAVQuote.jsp"] = new string[] { "audioVisual", "AV3" };
			vendorTable["Rental/SpeedyQuote.jsp"] = new string[] {"rentals", "rental1"};
			vendorTable["Rental/RentFromUsQuote.jsp"] = new string[] {"rentals", "rental2"};
			vendorTable["Rental/ClassicQuote.jsp"] = new string[] {"rentals", "rental3"};
			vendorTable["Floral/AdamsQuote.jsp"] = new string[] {"floral", "floral1"};
			vendorTable["Floral/CanalQuote.jsp"] = new string[] {"floral", "floral2"};
			vendorTable["Floral/LilliQuote.jsp"] = new string[] {"floral", "floral3"};
		}

		private void InitializeQuoteIDLookup() {
			quoteIDLookup = new Lookup();
			// Prefixes for the quote strings built in ProcessOrderChange; they match the first
			// column of vendorTable.
			quoteIDLookup["security"] = "security";
			quoteIDLookup["catering1"] = "catering";
			quoteIDLookup["catering2"] = "catering";
			quoteIDLookup["catering3"] = "catering";
			quoteIDLookup["av1"] = "audioVisual";
			quoteIDLookup["av2"] = "audioVisual";
			quoteIDLookup["av3"] = "audioVisual";
			quoteIDLookup["rental1"] = "rentals";
			quoteIDLookup["rental2"] = "rentals";
			quoteIDLookup["rental3"] = "rentals";
			quoteIDLookup["floral1"] = "floral";
			quoteIDLookup["floral2"] = "floral";
			quoteIDLookup["floral3"] = "floral";
		}

		private string FixDigits(string s) {
			// Pads only single characters: "7" becomes "07", and "12" is returned unchanged.
			if (s.Length == 1) {
				return "0" + s;
			}
			return s;
		}
		
		// need to pad w/ 0 if ex 8:02
		private string FormatTime(DateTime t) {
			// Example: 8:02 becomes "08:02".
			return FixDigits(t.Hour.ToString()) + ":" + FixDigits(t.Minute.ToString());
		}
		
		// need to pad w/ 0 if ex 8:02:03
		private string FormatTimeSeconds(DateTime t) {
			// The hour is not padded: 8:02:03 becomes "8:02:03".
			return t.Hour + ":" + FixDigits(t.Minute.ToString()) + ":" + FixDigits(t.Second.ToString());
		}

		// method for outputting to the server using a get request
		private string BuildURLfromNVC(string urlBase, NameValueCollection nvc) {
			string tempString;
			
			// Keys come out in insertion order as key=value&, and values are not URL-encoded.
			// Example: a base ending in '?' with a=1 and b="Grand Ballroom" gives
			// "?a=1&b=Grand+Ballroom".
			foreach (string key in nvc.Keys) {
				tempString = nvc[key];
				// A key whose value is null is sent with an empty value.
				if (nvc[key] == null) {
					tempString = "";
				}
				urlBase += key + "=" + tempString + "&";
			}

			// remove last &
			urlBase = urlBase.Remove(urlBase.Length - 1, 1);

			// Spaces are replaced throughout the whole URL, base included; no other character is
			// escaped.
			urlBase = urlBase.Replace(" ", "+");
			
			Console.WriteLine(urlBase);
			return urlBase;
		}
		
		// just stick in some general values for time
		private void AddCurrentTimeInfo(NameValueCollection nvc) {
			// pageLoad is set one second before pageSubmit, for example 14:05:09 and 14:05:10. Add
			// would append a second value under the same key, so each Fill method calls this once.
			nvc.Add("pageLoad", FormatTimeSeconds((DateTime.Now) - new TimeSpan(0, 0, 1)));
			nvc.Add("pageSubmit", FormatTimeSeconds(DateTime.Now));
		}
		
		// currently all orders use the same contact info
		private void AddContactInfo(NameValueCollection nvc) {
			// Every order carries the same fixed contact fields.
			nvc.Add("contactFirstName", "Jane");
			nvc.Add("contactLastName", "Doe");
			nvc.Add("contactEmail", "jane.doe@mail.example");
		}
		
		// convert codenames -> displaynames w/ the tables from above (just do a lookup)
		// spaceID to long form room name
		// eventID to long form event name
		private void AddLocationInfo(NameValueCollection nvc, string eventID, string roomID) {
			// Display names come from the events and rooms tables, and unknown codes are sent as
			// given.
			nvc.Add("eventTitle", GetValueFromNVC(events, eventID));
			nvc.Add("eventLocation", GetValueFromNVC(rooms, roomID));
		}
		
		// event date -> month, day, and year
		private void AddEventDayInfo(NameValueCollection nvc, DateTime start) {
			// The month is sent by name, and the day and year as plain numbers.
			nvc.Add("eventMonth", MonthNumToName(start.Month));
			nvc.Add("eventDayOfMonth", start.Day.ToString());
			nvc.Add("eventYear", start.Year.ToString());
		}
		
		// translate start/end -> times {8:00; 10:00}
		private void AddEventTimeInfo(NameValueCollection nvc, DateTime start, DateTime end) {
			// The start time is sent as setup complete and the end time as breakdown start, both
			// in HH:MM.
			nvc.Add("setupComplete", FormatTime(start));
			nvc.Add("breakdownStart", FormatTime(end));
		}

		public void setVendorDBinfo(string hostname, string port, string username, string password, string database) {
			
			// If any argument is null, enabled is cleared and ProcessIncoming drops every later
			// request; a later call with all values present leaves enabled as it is.
			if (hostname != null && port != null && username != null && password != null && database != null) {
				dbHostname = hostname;
				dbPort = port;
				dbUsername = username;
				dbPassword = password;
				dbDatabase = database;
			} else {
				enabled = false;
			}
		}

		// Enable/Disable internal counting
		public void DisableNotification() {
			this.notification = false;
		}
		
		public void EnableNotification() {
			this.notification = true;
			
			// Turning notification back on when nothing is outstanding re-enables ordering at
			// once.
			if (counter == 0) {
				EnableOrdering();
			}
		}

		public void DisableOrdering() {
			// Resets the peak count, clears allowOrdering and turns off notification, so counter
			// reaching zero does not re-enable ordering until EnableNotification; only then is the
			// adapter told that orders were placed.
			maxCounter = 0;
			
			this.allowOrdering = false;
			
			DisableNotification();
			dAdapt.NotifyVendorOrdersPlaced();
		}
		
		public void EnableOrdering() {
			// Also tells the adapter that the vendor orders are confirmed.
			this.allowOrdering = true;
			
			dAdapt.NotifyVendorOrdersConfirmed();
		}

		public void DisableConfirming() {
			// x &= false always yields false and x |= true always yields true, so these two
			// methods are plain assignments.
			allowConfirming &= false;
		}
		
		public void EnableConfirming() {
			allowConfirming |= true;
		}

		public bool AllowOrdering {
			get {
				return this.allowOrdering;
			}
			// Setting this property changes the flag without notifying the adapter, unlike
			// EnableOrdering and DisableOrdering.
			set {
				this.allowOrdering = value;
			}
		}

		// Timer Events
		private void TimerElapsed(object o, System.Timers.ElapsedEventArgs e) {
			lock (requestQueue) {
				// An empty queue at a tick re-arms immediate sending for the next incoming
				// request.
				if (requestQueue.Count == 0) {
					safeToGo = true;
				} else {
					DequeueAndProcess();
					// After a send, an incoming request waits in the queue instead of going out
					// within the same interval. Example: three queued requests with a 500 ms timer
					// go out on three ticks in a row.
					safeToGo = false;
				}
			}
		}
	}
}
