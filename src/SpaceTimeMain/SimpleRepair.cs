using System;
using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;


namespace SpaceTimeMain
{
  class SimpleRepair
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      
      bool isCurrentWorld=true;
      SpaceTimeDataAdapterImpl dAdapt = SpaceTimeDataAdapterImpl.Load("../db/worldstate.stp", "D:/blaze/simpleRepair/simpleRepair/simpleRepair/bin/");
      //Order's id
      long orderID = 11;
      repairSimple(dAdapt, isCurrentWorld, orderID);
    }
    

    /// <summary>
    /// Fills fields of the confirmed order that read "unknown" (or -1 for numbers) from events,
    /// items and vendors; each step writes back through the order's setters.
    /// </summary>
    public static void repairSimple(SpaceTimeDataAdapterImpl dAdapt, bool isCurrentWorld, long orderID) {
      
      //- we need to repair only those confirmedOrders for which all information is available
      //as events are used to determine duration of the order. To calculate cost we also need
      //items. We also need to know which service voters used

      //- so we have blanks of 4 types:
      //1. Event
      //2. ItemId
      //3. Service
      //4. Vendor
      //For each of them repair is performed only of the rest of the relevant 
      //information is present

      VendorsManagerImpl vMan = (VendorsManagerImpl)dAdapt.GetVendorsManager();
      OrdersManagerImpl oMan = (OrdersManagerImpl)dAdapt.GetOrdersManager();
      ParametersImpl param = (ParametersImpl)dAdapt.GetParameters();

      int debugMode=0;
      if (param.debugModeOn) debugMode = 1;

      if (debugMode == 1) System.Console.WriteLine("Starting repair algorithm");

      DMArrayList events;
      String[] vendorIds, itemIds;
      int eventsCount;

      events = dAdapt.GetRequests();

      vendorIds = vMan.GetAllVendorIds();
      itemIds = vMan.GetAllResourceItemIds();
      
      eventsCount = events.Count();
      int currentAmountCands=0;
      // Holds the event indices still marked as candidates, packed from the front;
      // currentAmountCands is its length.
      int[] indexOfCandsOfEvents = new int[eventsCount];
      bool[] candsOfEvents = new bool[eventsCount]; 

      DMArrayList requests = events;
      OrderImpl conf = (OrderImpl)oMan.GetConfirmedOrder (orderID);

      String evId = conf.EventId;
      
      int cost = conf.Cost;
      int count = conf.Count;
      int duration = conf.Duration;
      String itemId = conf.ItemId;
      String roomId = conf.RoomId;
      String service = conf.Service;
      long startTime = conf.StartTime;
      String vendorId = conf.VendorId;
      
        if (evId.ToLower() == "unknown") {

          if (isCurrentWorld) {

            /*We'll set array of booleans to try to determine events by series of
             * criterion. After each criterion has been applied the ones left are
             * candidated. In this array true-->candidate*/
            for(int i=0; i<eventsCount; i++) candsOfEvents[i]=true;

            /*if roomId for an event is "grass", we won't come up with this event anyway*/
            for(int i=0; i<eventsCount; i++) {
          
              String neededRoomId1; 
              neededRoomId1 = getEventRoom (dAdapt, requests.GetAt(i).ToString());
          
              // An event placed in room grass can never match, so it is dropped first.
              if (neededRoomId1 == "grass")
                candsOfEvents[i]=false;
              else
              {
                /*Check whether room Ids were equal*/
                String currRoomId = roomId;
                if (currRoomId.ToLower() != "unknown")
                  {
                    if(currRoomId == neededRoomId1){}
                    else
                      candsOfEvents[i]=false;
                  }
              int neededDuration1;
              neededDuration1 = getEventDuration (dAdapt, requests.GetAt(i).ToString());
              /*if confirmedOrders' duration doesn't equal
                duration of an event i and confirmedOrders' duration isn't "unknown"*/
              int currDuration = duration;
              // A negative duration or start time means unknown and does not narrow the
              // candidates.
              if(currDuration>=0)
                if(currDuration==neededDuration1){}
                else
                  candsOfEvents[i]=false;

              long neededcurrTime1;
              neededcurrTime1 = getEventStart(dAdapt, requests.GetAt(i).ToString());
              
              long currTime1 = startTime;
              if(currTime1>=0)
                if(currTime1==neededcurrTime1){}
                else
                  candsOfEvents[i]=false;
              }//each event   
            
            }//for

            /*If we found only one such an event, we set confirmedOrders' event equal to event's. Otherwise,
             * we proceed depending on service type. We try to find events that supported the needed service
             * type. If only one such event was found, we'll set this one to the event*/

            currentAmountCands = 0;
            // Repacks candidates after filtering; this must repeat after every filter so later
            // steps see the current list.
            for(int j=0; j<eventsCount; j++) if (candsOfEvents[j]) indexOfCandsOfEvents[currentAmountCands++] = j;
            /*We should leave only events which worked on the correct service*/
            if(currentAmountCands>1 && service.ToLower() != "unknown") {
              for(int contFwrd=0; contFwrd<currentAmountCands; contFwrd++) {

                String neededService = service;
                SpaceTimeProperty p = dAdapt.GetNodeById(events.GetAt(indexOfCandsOfEvents[contFwrd]).ToString()).GetProperty(neededService + "Weight"); 
                  int weight = p.IntValue;
                // An event whose weight for the order's service is 0 did not use that service and
                // is dropped.
                if (weight == 0) candsOfEvents[indexOfCandsOfEvents[contFwrd]]=false;
              }
              currentAmountCands = 0;
              for(int j=0; j<eventsCount; j++) if (candsOfEvents[j]) indexOfCandsOfEvents[currentAmountCands++] = j;
            }//if

            // The event is fixed only when exactly one candidate is left.
            if (currentAmountCands == 1) {
              evId = events.GetAt(indexOfCandsOfEvents[0]).ToString();
              conf.SetEventId(evId);
            }
          }//if conf == uknown and is current world
        /*If we didn't get event the first time, we try to use rooms. The reason for calculating
         * amount of candidates once is that 
         * we could have changed event's ID in the previous step, so, just to avoid confusions*/
      
      }//if
  
      // Uses the candidates left by the first pass to fill values they all share.
      if (evId.ToLower() == "unknown")
        {
          if (isCurrentWorld) {

            currentAmountCands = 0;

            for(int j=0; j<eventsCount; j++) if (candsOfEvents[j]) indexOfCandsOfEvents[currentAmountCands++] = j;
        
            if (currentAmountCands > 0) {
            /*If all candidate events have the same start/duration/room (only one is
             * necessary to know, the others can be equal to "unknown"), we simply
             * take this value*/
             String needRoom0;
             long needStart0;

             int needDuration;

             bool isSameRooms = true;
             bool isSameStarts = true;

             needRoom0 = getEventRoom (dAdapt, requests.GetAt(indexOfCandsOfEvents[0]).ToString());

             needStart0 = getEventStart(dAdapt, requests.GetAt(indexOfCandsOfEvents[0]).ToString());

             needDuration = getEventDuration(dAdapt, requests.GetAt(indexOfCandsOfEvents[0]).ToString());


             // A first candidate with unknown room or start -1 cannot supply a shared value.
             if (needRoom0.ToLower() == "unknown")
               isSameRooms = false;
  
             if (needStart0 == -1)
               isSameStarts = false;

             // Rooms and durations must both match across all candidates before the duration is
             // copied.
             for(int contFwrd=1; isSameRooms && contFwrd<currentAmountCands; contFwrd++)
          {

            String needRoomK;  
            
            needRoomK = getEventRoom (dAdapt, requests.GetAt(indexOfCandsOfEvents[contFwrd]).ToString());

            if(needRoom0 != needRoomK) 
                isSameRooms = false;

            int needDurationK;

            needDurationK = getEventDuration(dAdapt, requests.GetAt(indexOfCandsOfEvents[contFwrd]).ToString());

            if (needDuration!=needDurationK) 
                isSameRooms = false;
          } //cycle 

         if(isSameRooms) { 
           duration = getEventDuration (dAdapt, requests.GetAt(indexOfCandsOfEvents[0]).ToString());
           conf.SetDuration(duration);
           }

             for(int contFwrd=1; isSameStarts && contFwrd<currentAmountCands; contFwrd++)
          {

            long needStartK;

            needStartK = getEventStart(dAdapt, requests.GetAt(indexOfCandsOfEvents[contFwrd]).ToString());

            if (needStart0 != needStartK) 
                isSameStarts = false;

            int needDurationK;

            needDurationK = getEventDuration(dAdapt, requests.GetAt(indexOfCandsOfEvents[contFwrd]).ToString());

            if (needDuration!=needDurationK) 
                isSameStarts = false;
          } //cycle 

         if(isSameStarts) { 
           startTime = getEventStart (dAdapt, requests.GetAt(indexOfCandsOfEvents[0]).ToString());
           conf.SetStartTime(startTime);
         }
            }

          } //if
        }//if

      /*If event's id was determined before, we proceed with 
       * determing room, start-time and duration. If event's id is still "unknown
       * we neither can't determine cost nor answer if performer didn't specified cost  And this job reduces to
       * determining unknown*/      

      if (evId.ToLower() != "unknown"){
        // With a known event, missing room, duration and start are taken from it.
        if (isCurrentWorld) { 
          if(roomId.ToLower() == "unknown") {
            roomId = getEventRoom(dAdapt, evId);
            conf.SetRoomId(roomId);
          }

          if(duration == -1) {
            duration = getEventDuration(dAdapt, evId);
            conf.SetDuration(duration);
          }
          if(startTime == -1) {
            startTime =  getEventStart(dAdapt, evId); 
            conf.SetStartTime(startTime);
         }
        } //if
      }//if

             /*Method. If cheduling service is known, we simply take this one from the itemId, if
              * only one service supports this resource. Otherwise, it's necesary to examine all of them
              * by an event to find the one with non-zero score*/
             /*We should perform these steps only if itemId is known*/
      if(service.ToLower() == "unknown" && itemId.ToLower() != "unknown") 
          if(vMan.GetResourceItem(itemId).ServicesCount() == 1) {
            service = vMan.GetResourceItem(itemId).ServiceAt(0); 
            conf.SetService(service);
          }
          else if (vendorId.ToLower() != "unknown" && vMan.GetVendor(vendorId) != null) {

            SpaceTime.DataModel.VendorOrders.Tuple[] tupleArr = vMan.GetVendor(vendorId).AllItemsAndCosts();
            
            int tupleArrLength = tupleArr.Length;
            int itemCount=0;
            String[] itemsForVendor=new String[tupleArrLength];
            String[] servicesForItem=new String[tupleArrLength];

            /*Since cost on ES hasn't been determined for that vendor, but item- can take
             * any cost, we should include these items in spite of it*/
            for(int i=0; i<tupleArrLength; i++)
              if (tupleArr[i].cost != "absent" && tupleArr[i].cost != "indefinite" &&
                  tupleArr[i].cost != "keepAbsent" && tupleArr[i].cost != "keepIndefinite") 
                  itemsForVendor[itemCount++]=tupleArr[i].itemId;
            
            if (itemCount == 1 && vMan.GetResourceItem(itemsForVendor[0]).ServicesCount() == 1) {
              service = vMan.GetResourceItem(itemsForVendor[0]).ServiceAt(0);
              conf.SetService(service);
            }
                else

                  if(evId.ToLower() != "unknown")
                { 
                // For each item, a service counts only when the event scored it above 0; it is set
                // when exactly one does.
                for (int i = 0; i<itemCount; i++){
                  int servicesCount = vMan.GetResourceItem(itemsForVendor[i]).ServicesCount();
                  bool[] hasScore = new bool[servicesCount];
                  for (int k = 0; k < servicesCount; k++) {

                  String curService; 
                  curService = vMan.GetResourceItem(itemsForVendor[i]).ServiceAt(k);
                
                  SpaceTimeProperty p = dAdapt.GetNodeById(evId).GetProperty(curService + "Weight"); 
                  int score = p.IntValue;

                  if(score == 0) hasScore[k] = false;
                  else hasScore[k] = true;
                     
                  }//nested for
                
                  int amountNonZeroScores=0;
                  int lastNonZeroServiceIndex=0;
                  for (int h = 0; h < servicesCount; h++) {
                      if (hasScore[h]) {
                         amountNonZeroScores++;
                         lastNonZeroServiceIndex=h;
                       }
                     }
                     if (amountNonZeroScores == 1)
                       {
                         service = vMan.GetResourceItem(itemsForVendor[i]).ServiceAt(lastNonZeroServiceIndex);
                         conf.SetService(service);
                       }
                }//for                  
              }//else
        }//if tupleArr
   
        
           /*Having vendor and service gives in most of the situations can tell what
            * resource item has been used. However, it's not true
            * if there are more than one resource item which offers this
            * known service*/
          if(service.ToLower() != "unknown" && itemId.ToLower() == "unknown"
             && vendorId.ToLower() != "unknown")
            {

              int tupleCount = 0;
              if (vMan.GetVendor(vendorId)!=null) {

                SpaceTime.DataModel.VendorOrders.Tuple[] tupleArr1 = vMan.GetVendor(vendorId).AllItemsAndCosts();
            
                tupleCount = tupleArr1.Length;
                bool[] supportThisService = new bool[tupleCount];
                int supportingCount=0;
                for(int j=0; j<tupleCount; j++) {
                  int servicesNumber = vMan.GetResourceItem(tupleArr1[j].itemId).ServicesCount();
                  supportThisService[j]=false;
                  for(int k=0; k<servicesNumber; k++) {
                    if (vMan.GetResourceItem(tupleArr1[j].itemId).ServiceAt(k) == service) supportThisService[j]=true;
                  }
                  if(supportThisService[j]) supportingCount++;
                }//for

                if (supportingCount == 1) {
                  int index=-1;
                  for(int j=0; j<tupleCount; j++) if(supportThisService[j]==true) index = j;
                  if(index>=0) { 
                    itemId = tupleArr1[index].itemId; 
                    conf.SetItemId(itemId);
                  } //cnd 
                }
              }//if cnd null
            }//if

        /*Or we could examine which vendors were able to provide this service
         * and check only those*/
        if (vendorId.ToLower() == "unknown") {

           bool[] canHaveThisService = new bool[vendorIds.Length];

           for(int i=0; i<canHaveThisService.Length; i++) canHaveThisService[i]=true;

           if (conf.ItemId.ToLower () != "unknown")
              for(int i=0; i<vendorIds.Length; i++) {

                  if (vMan.GetVendor(vendorIds[i])!=null) { 

                  String curCost;

                  curCost = vMan.GetVendor(vendorIds[i]).GetItemCost(vMan.GetResourceItem(conf.ItemId).Id);
                  if(curCost.IndexOf("absent")>=0 || curCost.IndexOf("indefinite")>=0) canHaveThisService[i]=false;
            
              }//if
          }//for
        

        int amountCanHaveThis=0;
        int index = 0;
        for(int k=0; k<canHaveThisService.Length; k++) if (canHaveThisService[k]) {amountCanHaveThis++; index = k;} 
        // The vendor is set only when exactly one stays possible, which also holds when there is a
        // single vendor.
        if (amountCanHaveThis == 1){
          vendorId = vendorIds[index];
          conf.SetVendorId(vendorId);
        }
       }
     
      // Reloads values that the steps above may have changed through the order's setters.
      cost = conf.Cost;
      count = conf.Count;
      duration = conf.Duration;
      itemId = conf.ItemId;
      vendorId = conf.VendorId;

      /*If by now is has been determined vendorId and ItemId, we can try to
        determine cost or count or duration*/
      if(vendorId.ToLower()!= "unknown" && itemId.ToLower() != "unknown" && vMan.GetVendor(vendorId) != null){
	
        String strCost = vMan.GetVendor(vendorId).GetItemCost(itemId);
	int numCost = 0;        

        bool numeric = true;
        try {
           // A non-numeric cost string leaves numeric false and skips all cost arithmetic.
           numCost = Convert.ToInt32(strCost);
        }
        catch (Exception) {
              numeric = false;
              numCost = 0;
            }

     if(numeric && vMan.GetResourceItem(itemId)!=null) {
        // Cost type 0 charges per hour: cost = count * rate * seconds / 3600, e.g. 2 * 50 * 7200 /
        // 3600 = 200.
        if(vMan.GetResourceItem(itemId).CostType == 0) 
          if (duration >= 0) {

            if(cost == -1 && count >0) {
              
              cost = count * numCost * duration / 3600;
              conf.SetCost(cost);
          
            }//if
            
          if(cost>=0 && count==-1 && numCost > 0 && duration > 0) {
           
                // Divides last, so a part-hour booking counts right: cost 75, rate 50, duration
                // 1800 gives 75 * 3600 / 50 / 1800 = 3.
                count = (int)((long)cost * 3600 / numCost / duration);
                conf.SetCount(count);

              }     
         }
          else
            if (count >0 && cost >= 0  && numCost > 0) {
              // Duration = 3600 * cost / count / rate, e.g. 3600 * 200 / 2 / 50 = 7200.
              duration = 3600 * cost / count / numCost;
              conf.SetDuration(duration);
            } 

        /*Items specified in scheduling requests by default have duration
          equal to 0, so we have to change formulae */
         if(vMan.GetResourceItem(itemId).CostType == 1) {
            if (cost == -1 && count >=0) {
              cost = count*numCost;  
              conf.SetCost(cost);
            }
            if (cost >= 0 && count == -1 && numCost > 0) {
              count = cost / numCost;
              conf.SetCount(count);
            }

          }
        }//if
      } //if all information about vendorId, ItemID is known, we can try to calculate cost
    }//main

    /// <summary>
    /// Prefers the assignTo edge, falling back to fixTo; an event with neither, or a null
    /// target, reads as unknown.
    /// </summary>
    private static String getEventRoom(SpaceTimeDataAdapterImpl dAdapt, String eventName) {
      SpaceTimeEdge edge = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
      if (edge == null) edge = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
      if (edge == null) return "unknown";
      String target = edge.Target;
      if (target != null) return target;
      else return "unknown";
    }

    /// <summary>
    /// Reads assignedStart, falling back to fixedStart on the same edge; -1 for an event with
    /// no edge.
    /// </summary>
    private static long getEventStart(SpaceTimeDataAdapterImpl dAdapt, String eventName) {
      SpaceTimeEdge edge = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
      if (edge == null) edge = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
      if (edge == null) return -1;
      SpaceTimeProperty p = edge.GetProperty("assignedStart");
      if (p == null) p = edge.GetProperty("fixedStart");
      long start = p.IntValue;
      return start;
    }

    /// <summary>
    /// Reads assignedDuration, falling back to fixedDuration on the same edge; -1 for an event
    /// with no edge.
    /// </summary>
    private static int getEventDuration(SpaceTimeDataAdapterImpl dAdapt, String eventName) {
      SpaceTimeEdge edge = dAdapt.GetNodeById(eventName).GetEdge("assignTo");
      if (edge == null) edge = dAdapt.GetNodeById(eventName).GetEdge("fixTo");
      if (edge == null) return -1;
      SpaceTimeProperty p = edge.GetProperty("assignedDuration");
      if (p == null) p = edge.GetProperty("fixedDuration");
      int eventDuration = p.IntValue;
      return eventDuration;
    }
  }//class
}//namespace
