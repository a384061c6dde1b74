/*
 * Runs a command-line pass over the multiorders of a loaded world state. It first fills in unknown
 * fields, then splits each multiorder into simple derived orders. Unknown text fields hold the
 * string "unknown" and unknown numbers hold -1. repairMulti has to run before convertToSimple,
 * because the split copies the event, vendor, item, duration, start and cost that the repair may
 * have inferred. Both take the same id parameter, where -1 selects every multiorder. Inference
 * draws on request nodes and their assignTo/fixTo edges, vendor price strings and resource item
 * service lists, and writes its results straight back into the multiorder objects.
 */
using System;
using SpaceTime.DataModel.VendorOrders;
using SpaceTime.DataModel;

namespace SpaceTimeMain {
class MultiToSimpleOrder
{
	 /// <summary>
	 /// Loads the stored world state and runs repair, then conversion, over every multiorder (id
	 /// -1), with the event-based repair steps enabled.
	 /// </summary>
	 static void Main(string[] args)
	 {
		bool isCurrentWorld=true;
		long orderParam=-1;

        SpaceTimeDataAdapterImpl dAdapt = SpaceTimeDataAdapterImpl.Load("../db/worldstate.stp", "D:/blaze/Backup2/extractor/extractor/bin/");
        DMArrayList requests=dAdapt.GetRequests();
		OrdersManagerImpl om = (OrdersManagerImpl)dAdapt.GetOrdersManager();
		VendorsManagerImpl vm = (VendorsManagerImpl)dAdapt.GetVendorsManager();

        repairMulti(dAdapt,isCurrentWorld,orderParam);
        convertToSimple(dAdapt,orderParam);
	 }

	/// <summary>
	/// Works through each multiorder in a fixed order of steps: event, event timing,
	/// room/duration/start from the event, unit services, unit items, vendor, then cost. A step
	/// fills a field only when exactly one candidate survives, so ambiguous data stays "unknown" or
	/// -1. Later steps read locals such as evId, dur, start, roomId and venId, which earlier steps
	/// update together with the multiorder. Moving a step therefore loses inferences within a
	/// single pass. With isCurrentWorld false, only the service, item, vendor and cost steps run.
	/// </summary>
	public static void repairMulti(SpaceTimeDataAdapterImpl dAdapt, bool isCurrentWorld, long parameter)
	{
		OrdersManagerImpl om = (OrdersManagerImpl)dAdapt.GetOrdersManager();
		VendorsManagerImpl vm = (VendorsManagerImpl)dAdapt.GetVendorsManager();
        int debugMode=0;
        ParametersImpl pim = (ParametersImpl)dAdapt.GetParameters();
        if (pim.debugModeOn) debugMode=1;

        if (debugMode==1)
            System.Console.WriteLine("Starting repair algorithm");

        DMArrayList requests = dAdapt.GetRequests();
        string[] vIds = vm.GetAllVendorIds();
		string[] rIds = vm.GetAllResourceItemIds();
		long[] moIds = om.GetAllMultiorderIds();

		// A specific id narrows the run to that one multiorder; an id the orders manager does not
		// know ends the method without any change.
		if (parameter!=-1)
		{
			// check if parameter is valid
            moIds = new long[1];
            moIds[0]=parameter;
            Multiorder singleMultOrder = om.GetMultiorder(parameter);
            if (singleMultOrder == null)
               return;
		}

		int rCount = moIds.Length;
		int eCount = requests.Count();
        int matchedCount=0;
        // Both arrays are sized to the request list and reused for every multiorder. isMatching is
        // reset at the start of the event-matching step, and the timing step relies on the values
        // that step left for the same multiorder.
        int[] matchedRequests = new int[eCount];
        bool[] isMatching = new bool[eCount];

        for(int k=0; k<rCount; k++)
		{
            DMArrayList events=requests;
			Multiorder mo = om.GetMultiorder(moIds[k]);

			// These locals start from the header and the first unit, and several later steps
			// update local and multiorder in one assignment. GetUnitAt(0) returns null for a
			// multiorder without units, so each multiorder is expected to have at least one.
			string evId = mo.EventId;
			int cost = mo.Cost;
			int quan = mo.GetUnitAt(0).ItemCount;
			int dur = mo.Duration;
			string item = mo.GetUnitAt(0).ItemId;
			string roomId = mo.RoomId;
			string service = mo.GetUnitAt(0).Service;
			long start = mo.StartTime;
			string venId = mo.VendorId;


            // relate to event
			if (evId.ToLower()=="unknown")
			{
                // Every request starts as a candidate. It is struck out when its event room is
                // "grass", or when the multiorder's known room, its duration of 0 or more, or its
                // start above 0 differs from the event's. Example: a multiorder with room
                // "unknown", duration 3600 and start -1 keeps exactly the non-"grass" requests
                // whose event duration is 3600.
                if (isCurrentWorld)
                {
                    // Veel is korrekt, dus begin alles correct
                    for (int j = 0; j < eCount; j++) isMatching[j] = true;
                    for (int j = 0; j < eCount; j++)
                    {
                        // Request nodes are looked up by the string form of each entry in the
                        // request list.
                        string room = getEventRoom(dAdapt, (events.GetAt(j).ToString()));
                        if (room == "grass")
                            isMatching[j] = false;
                        else
                        {
                            if (roomId.ToLower() != "unknown")
                                if (roomId != room)
                                    isMatching[j] = false;
                            int event_dur = getEventDuration(dAdapt, (events.GetAt(j).ToString()));
                            if (dur >= 0)
                                if (dur != event_dur)
                                    isMatching[j] = false;
                            long event_start = getEventStart(dAdapt, (events.GetAt(j).ToString()));
                            if (start > 0)
                                if (start != event_start)
                                    isMatching[j] = false;
                        }
                    }

                    // Compacts the surviving request indexes into the first matchedCount slots of
                    // matchedRequests.
                    matchedCount = 0;
                    for (int j = 0; j < eCount; j++)
                    {
                        if (isMatching[j])
                            matchedRequests[matchedCount++] = j;
                    }
                    // checken of al deze events bij gaan kunnen met deze units...
                    if (matchedCount > 1)
                    {
                        // With several candidates left, a request is also dropped when its node
                        // has a Weight of 0 for any of the multiorder's known services. The
                        // property name is the service name followed by "Weight".
                        for (int i = 0; i < matchedCount; i++)
                        {
                            for (int j = 0; j < mo.Size(); j++)
                            {
                                string theService = mo.GetUnitAt(j).Service;
                                if (theService.ToLower() == "unknown")
                                    continue;

                                SpaceTimeProperty pr = ((dAdapt.GetNodeById(requests.GetAt(matchedRequests[i]).ToString()).GetProperty(theService + "Weight")));
                                int serv_p = pr.IntValue;
                                if (serv_p == 0)
                                    isMatching[matchedRequests[i]] = false;
                            }
                        }
                        matchedCount = 0;
                        for (int j = 0; j < eCount; j++)
                        {
                            if (isMatching[j])
                                matchedRequests[matchedCount++] = j;
                        }

                    }

                    // The event is set only when exactly one request survives; zero or several
                    // leave it "unknown" for the timing step below.
                    if (matchedCount == 1)
                    {
                        evId = mo.EventId = (events.GetAt(matchedRequests[0]).ToString());
                    }
                }
			}

			// nu checken tijden, uit matchende events
            if (evId.ToLower()=="unknown")
            {
                // With no single event found, timing is still taken from the candidates when they
                // agree. Duration is copied when every candidate shares the first one's room and
                // duration and that room is not "unknown". Start is copied when every candidate
                // shares the first one's start and duration and that start is not -1. Example: two
                // candidates in one room, both lasting 5400, with starts 0 and 7200, give the
                // multiorder duration 5400 but leave its start unchanged.
                if (isCurrentWorld)
                {
                    matchedCount = 0;
                    for (int j = 0; j < eCount; j++)
                    {
                        if (isMatching[j])
                            matchedRequests[matchedCount++] = j;
                    }

                    bool durIdentical = true;
                    bool startIdentical = true;
                    if (matchedCount > 0)
                    {
                        string localRoom = getEventRoom(dAdapt, events.GetAt(matchedRequests[0]).ToString());
                        if (localRoom != "grass")
                        {
                            long localStart = getEventStart(dAdapt, events.GetAt(matchedRequests[0]).ToString());
                            int localDur = getEventDuration(dAdapt, events.GetAt(matchedRequests[0]).ToString());

                            if (localRoom.ToLower() == "unknown")
                                durIdentical = false;
                            if (localStart == -1)
                                startIdentical = false;
                            for (int i = 1; durIdentical && i < matchedCount; i++)
                            {
                                if (localRoom != getEventRoom(dAdapt, events.GetAt(matchedRequests[i]).ToString()))
                                    durIdentical = false;
                                if (localDur != getEventDuration(dAdapt, events.GetAt(matchedRequests[i]).ToString()))
                                    durIdentical = false;
                            }
                            if (durIdentical)
                                dur = mo.Duration = getEventDuration(dAdapt, events.GetAt(matchedRequests[0]).ToString());
                            for (int i = 1; startIdentical && i < matchedCount; i++)
                            {
                                if (localStart != getEventStart(dAdapt, events.GetAt(matchedRequests[i]).ToString()))
                                    startIdentical = false;
                                if (localDur != getEventDuration(dAdapt, events.GetAt(matchedRequests[i]).ToString()))
                                    startIdentical = false;
                            }
                            if (startIdentical)
                                start = mo.StartTime = getEventStart(dAdapt, events.GetAt(matchedRequests[0]).ToString());
                        }
                    }
                }
            }


			// er is al gezocht op een specifieke event room, en het is gevonden
            if (evId.ToLower() != "unknown")
            {
                // With the event known and its room not "grass", the multiorder takes the event's
                // room, duration and start, each only where it is still "unknown" or -1.
                if (getEventRoom(dAdapt, evId) != "grass")
                {
                    if (isCurrentWorld)
                    {
                        if (roomId.ToLower() == "unknown")
                            roomId = mo.RoomId = getEventRoom(dAdapt, evId);

                        if (dur == -1)
                            dur = mo.Duration = getEventDuration(dAdapt, evId);
                        if (start == -1)
                            start = mo.StartTime = getEventStart(dAdapt, evId);
                    }
                }
            }

			// Nu checken of de services correct zijn, ALS geplande diensten bekend zijn
            for (int i = 0; i < mo.Size(); i++)
            {
                // For a unit whose service is "unknown" but whose item is known, an item with
                // exactly one service decides the service directly. The following else belongs to
                // that service-count test, so the vendor route runs only for items with zero or
                // several services. That route keeps only the vendor's items whose cost string is
                // none of "absent", "indefinite", "keepAbsent" and "keepIndefinite". A single such
                // item with a single service decides the service.
                service = mo.GetUnitAt(i).Service;
                quan = mo.GetUnitAt(i).ItemCount;
                item = mo.GetUnitAt(i).ItemId;
                if (service.ToLower() == "unknown" && item.ToLower() != "unknown")
                    if (vm.GetResourceItem(item).ServicesCount() == 1)
                        service = mo.GetUnitAt(i).Service = vm.GetResourceItem(item).ServiceAt(0);
                    else
                        // the service has not been set, but try to find it in the presentation
                        if (venId.ToLower() != "unknwon" && vm.GetVendor(venId) != null)
                        {
                            SpaceTime.DataModel.VendorOrders.Tuple[] venItems = vm.GetVendor(venId).AllItemsAndCosts();
                            int venItemCall = venItems.Length;
                            int venItemCount = 0;
                            string[] venItemNames = new string[venItemCall];
                            string[] venCostNames = new string[venItemCall];
                            for (int j = 0; j < venItemCall; j++)
                            {
                                if (venItems[j].cost != "absent" && venItems[j].cost != "indefinite" && venItems[j].cost != "keepAbsent" && venItems[j].cost != "keepIndefinite")
                                    venItemNames[venItemCount++] = venItems[j].itemId;
                            }
                            if (venItemCount == 1 && vm.GetResourceItem(venItemNames[0]).ServicesCount() == 1)
                            {
                                service = mo.GetUnitAt(i).Service = vm.GetResourceItem(venItemNames[0]).ServiceAt(0);
                            }
                            else if (mo.Size() == 1 && evId.ToLower() != "unknown")
                            {
                                // This is the last resort, used only for a one-unit multiorder
                                // with a known event. For each offered item, it counts the
                                // services whose Weight on the event node is nonzero. An item with
                                // exactly one such service sets unit 0's service, and a later item
                                // in the list overwrites an earlier one.
                                for (int j = 0; j < venItemCount; j++)
                                {
                                    int serCount = vm.GetResourceItem(venItemNames[j]).ServicesCount();
                                    bool[] goodService = new bool[serCount];
                                    for (int l = 0; l < serCount; l++)
                                    {
                                        string att_ser = vm.GetResourceItem(venItemNames[j]).ServiceAt(l);
                                        string evName = evId;
                                        SpaceTimeProperty pr = ((dAdapt.GetNodeById(evName).GetProperty(att_ser + "Weight")));

                                        int serv_p = pr.IntValue;
                                        if (serv_p == 0) goodService[l] = false;
                                        else goodService[l] = true;
                                    }
                                    int countSerGood = 0;
                                    int serGoodFound = 0;
                                    for (int l = 0; l < serCount; l++)
                                        if (goodService[l])
                                        {
                                            countSerGood++;
                                            serGoodFound = l;
                                        }
                                    if (countSerGood == 1)
                                    {
                                        service = mo.GetUnitAt(0).Service = vm.GetResourceItem(venItemNames[j]).ServiceAt(serGoodFound);
                                    }
                                }
                            }
                        }
            }

			// Nu checken of de items correct zijn
            for (int i = 0; i < mo.Size(); i++)
            {
                // For a unit whose service is known but whose item is "unknown", and whose vendor
                // is known and present in the vendor manager, all of the vendor's items are
                // checked regardless of their cost strings. An item is marked when its resource
                // item lists this exact service, and the unit's item is set only when exactly one
                // item is marked.
                service = mo.GetUnitAt(i).Service;
                quan = mo.GetUnitAt(i).ItemCount;
                item = mo.GetUnitAt(i).ItemId;
                if (service.ToLower() != "unknown" && item.ToLower() == "unknown")
                    if (venId.ToLower() != "unknown")
                    {
                        int noOfItems = 0;
                        if (vm.GetVendor(venId) != null)
                        {
                            SpaceTime.DataModel.VendorOrders.Tuple[] venItems = vm.GetVendor(venId).AllItemsAndCosts();
                            noOfItems = venItems.Length;
                            bool[] isCorrect = new bool[noOfItems];
                            int found = 0;
                            for (int j = 0; j < noOfItems; j++)
                            {
                                int locP = vm.GetResourceItem(venItems[j].itemId).ServicesCount();
                                isCorrect[j] = false;

                                for (int l = 0; l < locP; l++)
                                {
                                    if (vm.GetResourceItem(venItems[j].itemId).ServiceAt(l) == service)
                                        isCorrect[j] = true;
                                }
                                if (isCorrect[j])
                                    found++;
                            }
                            if (found == 1)
                            {
                                int setItemId = -1;
                                for (int j = 0; j < noOfItems; j++)
                                {
                                    if (isCorrect[j])
                                        setItemId = j;
                                }
                                mo.GetUnitAt(i).ItemId = venItems[setItemId].itemId;
                            }
                        }
                    }
            }
			// Nu checken of de vendor correct is
            if (venId.ToLower()=="unknown")
            {
                // Every vendor id starts as a candidate. It is struck out when its cost string for
                // a known unit item contains "absent" or "indefinite"; ids for which GetVendor
                // returns null stay candidates. The vendor is set only when one candidate is left,
                // so a multiorder whose items are all unknown gets a vendor only when exactly one
                // vendor id exists.
                bool[] isCorrectVendor = new bool[vIds.Length];
                for (int i = 0; i < isCorrectVendor.Length; i++)
                    isCorrectVendor[i] = true;
                for (int i = 0; i < mo.Size(); i++)
                {
                    if (mo.GetUnitAt(i).ItemId.ToLower() != "unknown")
                    {
                        for (int j = 0; j < vIds.Length; j++)
                            if (vm.GetVendor(vIds[j]) != null)
                            {
                                // The price is looked up through the resource item's Id property
                                // rather than the unit's item string.
                                string costOfLocItem = vm.GetVendor(vIds[j]).GetItemCost(vm.GetResourceItem(mo.GetUnitAt(i).ItemId).Id);
                                if (costOfLocItem.IndexOf("absent") >= 0 || costOfLocItem.IndexOf("indefinite") >= 0)
                                    isCorrectVendor[j] = false;
                            }
                    }
                }

                int vUnknown = 0;
                int vThatIsKnown = 0;
                for (int i = 0; i < isCorrectVendor.Length; i++)
                    if (isCorrectVendor[i])
                    {
                        vUnknown++;
                        vThatIsKnown = i;
                    }
                if (vUnknown == 1)
                    venId = mo.VendorId = vIds[vThatIsKnown];
            }

			// LAATSTE STAP: ALS KOSTEN ONBEKEND ZIJN, BEREKEN DAN KOSTEN
            if (mo.Size() > 1)
            {
                // For several units, the total is computed only when the vendor is known, the cost
                // read at the start of this multiorder's pass is -1, and every unit has a known
                // item and a count other than -1. CostType 0 adds count × price × duration / 3600,
                // and CostType 1 adds count × price. Example: 2 units at 30 for 5400 add 90, and 4
                // units at 5 with CostType 1 add 20, so Cost becomes 110.
                bool good = false;
                if (venId.ToLower() != "unknown")
                    if (cost == -1)
                        good = true;

                for (int i = 0; i < mo.Size(); i++)
                    if (mo.GetUnitAt(i).ItemCount == -1 || mo.GetUnitAt(i).ItemId.ToLower() == "unknown")
                        good = false;
                int costUnit = 0;
                if (good)
                {
                    for (int i = 0; i < mo.Size(); i++)
                    {
                        service = mo.GetUnitAt(i).Service;
                        quan = mo.GetUnitAt(i).ItemCount;
                        item = mo.GetUnitAt(i).ItemId;
                        if (debugMode == 1)
                            System.Console.WriteLine("item is " + item);
                        // A missing resource item, any other CostType, a duration of -1, a missing
                        // vendor or an unparsable price clears good. The loop still runs to the
                        // end, but the sum is then discarded and Cost is left as it was.
                        if (vm.GetResourceItem(item) == null)
                            good = false;
                        else
                            if (vm.GetResourceItem(item).CostType == 0)
                        {
                            if (dur != -1 && vm.GetVendor(venId)!=null)
                            {
                                string costStr = vm.GetVendor(venId).GetItemCost(item);
                                int intCost = 0;
                                try
                                {
                                    intCost = Convert.ToInt32(costStr);
                                }
                                catch (Exception exp1)
                                {
                                    good = false;
                                    intCost = 0;
                                }
                                // Multiplication comes before the division, so truncation happens
                                // once per unit: 1 × 25 × 1800 / 3600 gives 12, not 12.5.
                                costUnit = costUnit + quan * intCost * dur / 3600;
                            }
                            else
                            {
                                good = false;
                            }
                        }
                        else
                            if (vm.GetResourceItem(item).CostType == 1)
                        {
                            if (vm.GetVendor(venId) != null)
                            {
                                string costStr = vm.GetVendor(venId).GetItemCost(item);
                                int intCost = 0;
                                try
                                {
                                    intCost = Convert.ToInt32(costStr);
                                }
                                catch (Exception exp1)
                                {
                                    good = false;
                                    intCost = 0;
                                }
                                costUnit = costUnit + quan * intCost;
                            }
                            else
                                good = false;
                        }
                        else
                        {
                            good = false;
                        }
                            
                    }
                }
                if (good)
                    mo.Cost = costUnit;
            }
            else
            {
                // For a single unit, values are read again from the multiorder because the earlier
                // steps may have set them. With a parsable price and a known resource item, a
                // missing cost, count or duration is solved from the others.
                cost = mo.Cost;
                quan = mo.GetUnitAt(0).ItemCount;
                dur = mo.Duration;
                item = mo.GetUnitAt(0).ItemId;
                venId = mo.VendorId;
                if (venId.ToLower() != "unknown" && item.ToLower() != "unknown"&&vm.GetVendor(venId)!=null)
                {
                    string costAsStr = vm.GetVendor(venId).GetItemCost(item);
                    int costAsInt = 0;
                    bool good = true;
                    try
                    {
                        costAsInt = Convert.ToInt32(costAsStr);
                    }
                    catch (Exception exp1)
                    {
                        good = false;
                        costAsInt = 0;
                    }
                    if (good)
                    {
                        if(vm.GetResourceItem(item)!=null)
                        {
                            if (vm.GetResourceItem(item).CostType == 0)
                            {
                                if (dur >= 0)
                                {
                                    // For CostType 0, price 30 and duration 5400 with count 2 give
                                    // cost 2 × 30 × 5400 / 3600 = 90. With cost 90 and count -1,
                                    // the count becomes 90 × 3600 / 30 / 5400 = 2, computed in
                                    // long so that cost × 3600 cannot overflow int.
                                    if (cost == -1)
                                        if (quan >= 0)
                                            cost = mo.Cost = quan * costAsInt * dur / 3600;
                                    if (cost >= 0 && quan == -1 && costAsInt > 0 && dur > 0)
                                        quan = mo.GetUnitAt(0).ItemCount = (int)((long)cost * 3600 / costAsInt / dur);
                                }
                                else
                                {
                                    // Without a duration, it is solved as 3600 × cost / count /
                                    // price; cost 90, count 2 and price 30 give 5400.
                                    if (quan > 0 && cost >= 0 && costAsInt > 0)
                                        dur = mo.Duration = 3600 * cost / quan / costAsInt;
                                }
                            }
                            if (vm.GetResourceItem(item).CostType == 1)
                            {
                                // For CostType 1 the price is per item: count 3 at 30 gives cost
                                // 90, and cost 100 at 30 gives count 3 after integer division.
                                if (cost == -1)
                                    if (quan >= 0)
                                        cost = mo.Cost = quan * costAsInt;
                                if (cost >= 0 && quan == -1 && costAsInt > 0)
                                    quan = mo.GetUnitAt(0).ItemCount = cost / costAsInt;
                            }
                        }
                    }
                }
            }

		}
	
	
	}
	
	/// <summary>
	/// Turns each multiorder into simple orders registered through AddDerivedOrder, with the
	/// multiorder's Id as parent. A one-unit multiorder becomes one order carrying all its fields.
	/// A multiorder with any other unit count becomes one order per unit, and the cost rule depends
	/// on whether the vendor is known and whether the total cost is -1. A multiorder with no units
	/// therefore yields no orders.
	/// </summary>
	public static void convertToSimple(SpaceTimeDataAdapterImpl dAdapt, long parameter)
	{
		OrdersManagerImpl om = (OrdersManagerImpl)dAdapt.GetOrdersManager();
		VendorsManagerImpl vm = (VendorsManagerImpl)dAdapt.GetVendorsManager();
        int debugMode=0;
        ParametersImpl pim = (ParametersImpl)dAdapt.GetParameters();
        if (pim.debugModeOn) debugMode=1;

        if (debugMode==1)
            System.Console.WriteLine("Starting convert algorithm");

		long[] mutOrders = om.GetAllMultiorderIds();
		
		
		// Uses the same id selection as repairMulti.
		if (parameter!=-1)
		{
			// check if parameter is valid
            mutOrders = new long[1];
            mutOrders[0]=parameter;
            Multiorder singleMultOrder = om.GetMultiorder(parameter);
            if (singleMultOrder == null)
               return;
		}

		int mutCount = mutOrders.Length;
		for (int i = 0; i < mutCount; i++)
		{
			int unitCount = om.GetMultiorder(mutOrders[i]).Size();
			// With a single unit, the order copies the header and unit fields as they are,
			// including a cost, count or duration that may still be -1.
			if (unitCount == 1)
			{
				// OKAY, we maken nu het nieuwe ORDER OBJECT
				string source = om.GetMultiorder(mutOrders[i]).URL;
				string sourceId = om.GetMultiorder(mutOrders[i]).ExternalId;

				string eventId = om.GetMultiorder(mutOrders[i]).EventId;
				string roomId = om.GetMultiorder(mutOrders[i]).RoomId;
				string vendorId = om.GetMultiorder(mutOrders[i]).VendorId;
				long time = om.GetMultiorder(mutOrders[i]).StartTime;
				int duration = om.GetMultiorder(mutOrders[i]).Duration;
				int cost = om.GetMultiorder(mutOrders[i]).Cost;
				string servType = om.GetMultiorder(mutOrders[i]).GetUnitAt(0).Service;
				string item = om.GetMultiorder(mutOrders[i]).GetUnitAt(0).ItemId;
				int numberOfItems = om.GetMultiorder(mutOrders[i]).GetUnitAt(0).ItemCount;
				Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);
				if (debugMode==1)
                    System.Console.Write("adding order (1 in m-order)"+eventId+" "+servType);
				long nieuwId = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
				if (debugMode==1)
                    System.Console.WriteLine("added");
			}
			else
			{
				// Dit is een MUlti ORDER

				// Alleen als we precies weten naar wie het gaat, en alles is ingevuld, worden we zo grof.
				// Anders gaat er te veel verloren
                if (om.GetMultiorder(mutOrders[i]).VendorId.ToLower() == "unknown")
                {
                    // Without a known vendor no price can be looked up, so each unit becomes an
                    // order with cost -1 and the multiorder's other header fields.
                    for (int j = 0; j < unitCount; j++)
                    {
                        string source = om.GetMultiorder(mutOrders[i]).URL;
                        string sourceId = om.GetMultiorder(mutOrders[i]).ExternalId;

                        string eventId = om.GetMultiorder(mutOrders[i]).EventId;
                        string roomId = om.GetMultiorder(mutOrders[i]).RoomId;
                        string vendorId = om.GetMultiorder(mutOrders[i]).VendorId;
                        long time = om.GetMultiorder(mutOrders[i]).StartTime;
                        int duration = om.GetMultiorder(mutOrders[i]).Duration;

                        int cost = -1;
                        string servType = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).Service;
                        string item = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemId;
                        int numberOfItems = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemCount;

                        Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);
                        if (debugMode==1)
                            System.Console.Write("adding order (unknown vendor id)"+eventId+" "+servType);
                        long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
                        if (debugMode==1)
                            System.Console.WriteLine("added");
                    }
                }
                else
				if (om.GetMultiorder(mutOrders[i]).Cost == -1)
                {
					// With a known vendor but an unknown total, each unit is priced on its own. A
					// price counts only when the vendor exists, its cost string contains none of
					// "absent", "unknown" and "indefinite", and the string parses as an integer.
					// With a known item and a count of 0 or more, the cost is count × price ×
					// duration / 3600 for CostType 0 with a known duration, and count × price for
					// any other CostType. Every other unit, including CostType 0 with duration -1,
					// gets cost -1.
					string source = om.GetMultiorder(mutOrders[i]).URL;
					string sourceId = om.GetMultiorder(mutOrders[i]).ExternalId;

					string eventId = om.GetMultiorder(mutOrders[i]).EventId;
					string roomId = om.GetMultiorder(mutOrders[i]).RoomId;
					string vendorId = om.GetMultiorder(mutOrders[i]).VendorId;
					long time = om.GetMultiorder(mutOrders[i]).StartTime;
					int duration = om.GetMultiorder(mutOrders[i]).Duration;
					
					// om te testen, halen we de units er allen uit zoals gedaan is
					for (int j = 0; j < unitCount; j++)
					{
						int cost = -1;
						string servType = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).Service;
						string item = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemId;
						int numberOfItems = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemCount;

						int costOfItemInt = -1;
						string costOfItemStr="";
						if (vm.GetVendor(vendorId)!=null)
						{
						 costOfItemStr = vm.GetVendor(vendorId).GetItemCost(item);
						 if (    (costOfItemStr.IndexOf("absent") < 0) &&
							(costOfItemStr.IndexOf("unknown") < 0) &&
							(costOfItemStr.IndexOf("indefinite") < 0) )
						 {
							 try
							 {
								 costOfItemInt = Convert.ToInt32(costOfItemStr);
							 }
							 catch (Exception exp1)
							 {
								 costOfItemInt = -1;
							 }
						 }
						}
						if ((numberOfItems>=0)&&(item.ToLower()!="unknown")&&costOfItemInt>=0)
							if (vm.GetResourceItem(item).CostType==0)
							{
								if (duration==-1) //cost per hour
								{							
									Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);
									if (debugMode==1)
                                        System.Console.Write("adding order (unknown cost)"+eventId+" "+servType);
									long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
									if (debugMode==1)
                                        System.Console.WriteLine("added");
								}
								else
								{
									cost=  numberOfItems*costOfItemInt*duration/3600;
									Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);
									if (debugMode==1)
                                        System.Console.Write("adding order (known cost piece)"+eventId+" "+servType);
									long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
									if (debugMode==1)
                                        System.Console.WriteLine("added");
								}
							}
							else // CostType=1
							{
								cost=  numberOfItems*costOfItemInt;
								Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);
								if (debugMode==1)
                                    System.Console.Write("adding order (known cost hour)"+eventId+" "+servType);
								long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
								if (debugMode==1)
                                    System.Console.WriteLine("added");
							}
						else
						{
							Order order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, cost, roomId, time, duration, sourceId, source);

							if (debugMode==1)
                                System.Console.Write("adding order (other)"+eventId+" "+servType);
							long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
							if (debugMode==1)
                                System.Console.WriteLine("added");
						}
					}
				}
				else
				{
					// Hier moeten we IETS slimmer zoeken...eerst EXTREMES moeten eraf gehaald worden:
					// - orders die niet in cost op te lossen zijn
					// - orders waarvan duration of room ONMOGELIJK is, wegens gebrek aan tijd
					// De rest MOET in cost op te lossen zijn.
					// We gaan als volgt te werk:
					// - 1 voor 1 'exacte' cost orders eraf halen, cost order minusen
					// - vervolgens orders waarvan het overgebleven bedrag nog mag worden gemaakt: -bedrag
					// - 1 orde over waarvan het precieze bedrag nog over is: geen simpele orde, want cost onbekend
					// Probeer heel simpel, maar tis de vraag of we dat moeten doen.
					OrderImpl[] remainingOrders = new OrderImpl[unitCount];
					// With a known vendor and a known total, units are priced in order. Each one
					// that still fits the remaining total is emitted at once with its own cost and
					// subtracted from it. Units that do not fit or cannot be priced are collected
					// with cost -1. Each unit adds at most one entry, so the unitCount-sized array
					// suffices.
					int remainCounter = 0;

					
							string source = om.GetMultiorder(mutOrders[i]).URL;
							string sourceId = om.GetMultiorder(mutOrders[i]).ExternalId;

							string eventId = om.GetMultiorder(mutOrders[i]).EventId;
							string roomId = om.GetMultiorder(mutOrders[i]).RoomId;
							string vendorId = om.GetMultiorder(mutOrders[i]).VendorId;
							long time = om.GetMultiorder(mutOrders[i]).StartTime;
							int duration = om.GetMultiorder(mutOrders[i]).Duration;
							int cost = om.GetMultiorder(mutOrders[i]).Cost;

							for (int j = 0; j < unitCount; j++)
							{
								int costOfOrder = -1;
								string servType = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).Service;
								string item = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemId;
								int numberOfItems = om.GetMultiorder(mutOrders[i]).GetUnitAt(j).ItemCount;

								int costOfItemInt = -1;
								string costOfItemStr="";
								// A vendor missing from the vendor manager makes the price 0. A
								// priced unit then costs 0 and fits whenever the remaining total
								// is 0 or more.
								if (vm.GetVendor(vendorId)==null) costOfItemInt=0;
								else {
								costOfItemStr= vm.GetVendor(vendorId).GetItemCost(item);
								if (    (costOfItemStr.IndexOf("absent") < 0) &&
									(costOfItemStr.IndexOf("unknown") < 0) &&
									(costOfItemStr.IndexOf("indefinite") < 0) )
								{
									try
									{
										costOfItemInt = Convert.ToInt32(costOfItemStr);
									}
									catch (Exception exp1)
									{
										costOfItemInt = -1;
									}
								}
								}
								if ((numberOfItems>=0)&&(item.ToLower()!="unknown")&&costOfItemInt>=0)
									if (vm.GetResourceItem(item).CostType==0)
									{
										if (duration==-1) //cost per hour //'overige'
										{							
											costOfOrder=-1;
											remainingOrders[remainCounter++] = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
										}
										else  //possible make exact
										{
											costOfOrder= numberOfItems*costOfItemInt*duration/3600;
											if (cost>=costOfOrder)
											{
												cost -= costOfOrder;
												OrderImpl order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
												if (debugMode==1)
                                                    System.Console.Write("adding order (known exact cost)"+eventId+" "+servType);
												long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
												if (debugMode==1)
                                                    System.Console.WriteLine("added");
											} 
											else
											{
												costOfOrder = -1;
												remainingOrders[remainCounter++] = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
											}
										}
									}
									else // CostType=1
									{
										costOfOrder=  numberOfItems*costOfItemInt;
										// Example: with total 100, a first unit at 2 × 30 = 60
										// fits and leaves 40; a second at 3 × 20 = 60 no longer
										// fits and waits among the remaining orders.
										if (cost >= costOfOrder)
										{
											cost -= costOfOrder;
											OrderImpl order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
											if (debugMode==1)
                                                System.Console.Write("adding order (reduce cost)"+eventId+" "+servType);
											long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
											if (debugMode==1)
                                                System.Console.WriteLine("added");
										}
										else
										{
											costOfOrder = -1;
											remainingOrders[remainCounter++] = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
										}
									}
								else
								{
									remainingOrders[remainCounter++] = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
								}
							}

							// hoeveel onbekende orders zijn er? Kosten van de overige achterhalen
							// en het probleemgevalletje opvangen waarin er iets niet kan worden opgelost
							// (immers: dan vinden we het nooit terug omdat het nergens staat, hohoo)
							if (remainCounter==1)
							{
								// A single leftover unit receives whatever total is still
								// unassigned, 40 in the example above. The header fields read here
								// are the same as before the loop.
								source = om.GetMultiorder(mutOrders[i]).URL;
								sourceId = om.GetMultiorder(mutOrders[i]).ExternalId;

								eventId = om.GetMultiorder(mutOrders[i]).EventId;
								roomId = om.GetMultiorder(mutOrders[i]).RoomId;
								vendorId = om.GetMultiorder(mutOrders[i]).VendorId;
								time = om.GetMultiorder(mutOrders[i]).StartTime;
								duration = om.GetMultiorder(mutOrders[i]).Duration;
								int costOfOrder = cost;
								string servType = remainingOrders[0].Service;
								string item = remainingOrders[0].ItemId;
								int numberOfItems = remainingOrders[0].Count; 
								OrderImpl order = new OrderImpl(eventId, servType, numberOfItems, vendorId, item, costOfOrder, roomId, time, duration, sourceId, source);
								 
								if (debugMode==1)
                                    System.Console.Write("adding order (last cost)"+eventId+" "+servType);
								long newIdMulti = om.AddDerivedOrder(order, om.GetMultiorder(mutOrders[i]).Id);
								if (debugMode==1)
                                    System.Console.WriteLine("added");
							}
							// With two or more leftovers the remainder cannot be split, so each is
							// added with cost -1. With none, an unassigned remainder is not
							// recorded in any order.
							if (remainCounter > 1)
							{
								for (int j = 0; j < remainCounter; j++)
								{
									if (debugMode==1)
                                        System.Console.Write("adding order (remaining)"+eventId+" "+remainingOrders[j].Service);
									long newIdMulti = om.AddDerivedOrder(remainingOrders[j], om.GetMultiorder(mutOrders[i]).Id);
									if (debugMode==1)
                                        System.Console.WriteLine("added");
								}

							}
				}
				


			}
		}
	}


    /// <summary>
    /// Removes one multiorder by id and does nothing when the orders manager does not know that id.
    /// </summary>
    private static void deleteSingle(SpaceTimeDataAdapterImpl dAdapt, OrdersManagerImpl om, long parameter)
    {
		// check if parameter is valid
        Multiorder singleMultOrder = om.GetMultiorder(parameter);
        if (singleMultOrder == null)
           return;
        singleMultOrder = null;

        om.RemoveMultiorder(parameter);
    }


    /// <summary>
    /// Removes every multiorder whose id GetAllMultiorderIds returned at the start.
    /// </summary>
    private static void deleteAll(SpaceTimeDataAdapterImpl dAdapt, OrdersManagerImpl om)
    {
    	long[] mutOrders = om.GetAllMultiorderIds();

        int mutCount = mutOrders.Length;
        for (int i = 0; i < mutCount; i++)
            om.RemoveMultiorder(mutOrders[i]);
    }

	/// <summary>
	/// An "assignTo" edge is preferred over "fixTo". An event with neither reads as "unknown", and
	/// its start and duration as -1.
	/// </summary>
	private static string getEventRoom(SpaceTimeDataAdapterImpl dAdapt, string eventName)
	{
		SpaceTimeEdge ed = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
		if (ed == null)
        {
			ed = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
        }
        if (ed == null) return "unknown";
        string ret=ed.Target;

		return ret;
	}

	/// <summary>
	/// Within the chosen edge, "assignedStart" is preferred over "fixedStart" by property name,
	/// whichever edge kind was found. One of the two must be present, because the property is read
	/// without a null check.
	/// </summary>
	private static long getEventStart(SpaceTimeDataAdapterImpl dAdapt, string eventName)
	{
		SpaceTimeEdge ed = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
		if (ed == null)
        {
			ed = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
		}
        if (ed == null) return -1;
        SpaceTimeProperty pr=ed.GetProperty("assignedStart");
        if(pr==null)
            pr=ed.GetProperty("fixedStart");
        long ret=pr.IntValue;
		
        return ret;        
	}
	/// <summary>
	/// Uses the same edge and property order as getEventStart, with "assignedDuration" tried before
	/// "fixedDuration".
	/// </summary>
	private static int getEventDuration(SpaceTimeDataAdapterImpl dAdapt, string eventName)
	{
		SpaceTimeEdge ed = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
		if (ed == null)
	    {
			ed = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
		}
        if (ed == null) return -1;
        SpaceTimeProperty pr = ed.GetProperty("assignedDuration");
        if(pr==null)
            pr=ed.GetProperty("fixedDuration");
        int ret=pr.IntValue;

		return ret;
	}



 
}
}
