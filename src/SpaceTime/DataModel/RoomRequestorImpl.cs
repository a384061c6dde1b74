using System;
using System.Collections;
using Ch.Elca.Iiop;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel
{

  /// <summary>
  /// Implementation of the RoomRequestor interface
  /// </summary>
  public class RoomRequestorImpl : MarshalByRefObject, RoomRequestor, IIdlEntity
  {
    private static readonly String PROP_DURATION = "requestedDuration-Minutes";
    private static readonly String PROP_CONFIG = "capacityType";
    private static readonly String PROP_START_PREF = "startPref";
    private static readonly String PROP_CAPACITY = "estimatedAttendance";
    private static readonly String PROP_AVAILABILITY = "resourceLimit";
    private static readonly String ROOM_NODE = "room";

    private SpaceTimeDataAdapter _dAdapt;

    private int _repliesPending;
    private bool _worldstateChanged;

    private ArrayList _requests;
    private ArrayList _reservations;

    /// <summary>
    /// Create new instance of the request handler.
    /// </summary>
    /// <param name="dAdapt">The underlying data
    /// adapter</param>
    public RoomRequestorImpl(SpaceTimeDataAdapter dAdapt)
    {
      _dAdapt = dAdapt;

      _repliesPending = 0;
      _worldstateChanged = false;
      _requests = new ArrayList();
      _reservations = new ArrayList();
    }

    /// <summary>
    /// Sets the requests that the scheduler is capable of handling as the observers requests.
    /// </summary>
    /// <param name="eventIds">The ids of the events about which the scheduler would like a room</param>
    /// <param name="expectedGains">The gain expected from each event about which the scheduler would like
    /// a room</param>
    public bool RequestRooms(String[] eventIds, double[] expectedGains)
    {
      Console.WriteLine((eventIds == null ? 0 : eventIds.Length) + " rooms requested");
      // The arrays are paired by index, so a length mismatch rejects the whole call.
      if (eventIds == null || expectedGains == null || eventIds.Length != expectedGains.Length)
      {
	return false;
      }
      else if (_repliesPending != 0)
      {
	return false;
      }	  
      
      for (int i=0; i<eventIds.Length; i++)
      {
	RoomRequest request = ExtractRequest(eventIds[i], expectedGains[i]);
	if (request != null)
	{
	  _requests.Add(request);
	}
      }

      if (_requests.Count == 0)
	return false;
      else
      {
	// One reply is expected per request; events that lacked needed properties were skipped and are
	// not counted.
	_repliesPending = _requests.Count;
	((SpaceTimeDataAdapterImpl) _dAdapt).NotifyRoomsRequested();
	return true;
      }
    }

    /// <summary>
    /// Submits already built room requests, passed as an ArrayList.
    /// </summary>
    /// <param name="requests">An ArrayList containing RoomRequests</param>
    public bool RequestRooms2(ArrayList requests)
    {
      Console.WriteLine((requests == null ? 0 : requests.Count) + " rooms requested");
      if (requests == null || requests.Count == 0)
      {
	return false;
      }
      else if (_repliesPending != 0)
      {
	return false;
      }	  
      
      for (int i=0; i<requests.Count; i++)
      {
	RoomRequest request = (RoomRequest) requests[i];
	if (request != null)
	{
	  _requests.Add(request);
	}
      }

      if (_requests.Count == 0)
	return false;
      else
      {
	_repliesPending = _requests.Count;
	((SpaceTimeDataAdapterImpl) _dAdapt).NotifyRoomsRequested();
	return true;
      }
    }

    /// <summary>
    /// Returns the pending room requests and clears the list of pending requests.
    /// </summary>
    public RoomRequest[] GetRoomRequests()
    {
      int num = _requests.Count;
      RoomRequest[] arr = new RoomRequest[num];
      for (int i=0; i<num; i++)
      {
	arr[i] = (RoomRequest) _requests[i];
      }
      // The requests are handed out once; a second call returns an empty array.
      _requests.Clear();
      return arr;
    }

    /// <summary>
    /// Get the room reservations that have been submitted.
    /// </summary>
    public ArrayList GetReservations()
    {
      // The live list is returned, so callers see later additions until EraseReservations swaps in
      // a new list.
      return _reservations;
    }

    /// <summary>
    /// Clears the list of reservations in preparation for later replanning.
    /// </summary>
    public void EraseReservations()
    {
      _reservations = new ArrayList();
    }

    /// <summary>
    /// Submit a room reservation
    /// </summary>
    /// <param name="reservation">The reserved room</param>
    public void SubmitRoomReservation(RoomReservation reservation)
    {
      Console.WriteLine("reservation submitted");
      // Decremented even for a null reservation, so each reply, reserved or not, counts toward
      // completion; a reply with nothing pending drives the count negative and never finalizes.
      _repliesPending--;
      if (reservation != null)
      {
	Console.WriteLine("not null");
	bool updated = UpdateWorldstate(reservation);
	// Once any reply changed the data model, the flag stays set until FinalizeRequest reports it.
	_worldstateChanged = (_worldstateChanged) ? true : updated;
	_reservations.Add(reservation);
      }
      if (_repliesPending == 0)
	FinalizeRequest();
    }

    /// <summary>
    /// Finalize the requests
    /// </summary>
    private void FinalizeRequest()
    {
      ((SpaceTimeDataAdapterImpl) _dAdapt).NotifyRoomsRequestProcessed(_worldstateChanged);
      _worldstateChanged = false;
    }

    /// <summary>
    /// Bundle the information stored about the event into a room request
    /// </summary>
    private RoomRequest ExtractRequest(String eventId, double expectedGain)
    {
      SpaceTimeNode node = _dAdapt.GetNodeById(eventId);
      if (node == null)
	return null;
      
      // Duration is stored in hours, but we need it in minutes
      SpaceTimeProperty durProp = node.GetProperty(PROP_DURATION);
      if (durProp == null)
	return null;
      // For an uncertain duration the maximum of the distribution is used, so the room is asked
      // for the longest case; the value is then taken as hours, e.g. 2 becomes 120 minutes.
      int duration = (durProp.StoredDataType == CertainDataType.CERTAIN_PDF)
	? (int) durProp.GetUncertaintyData().GetMax() : durProp.IntValue;
      duration *= 60;  // convert to minutes

      // Configuration is an index indicating the room layout desired.  We don't know the significance,
      // but we do know that we have to pass it along to the scheduler as an opaque constraint.
      SpaceTimeProperty confProp = node.GetProperty(PROP_CONFIG);
      if (confProp == null)
	return null;
      String config = confProp.StringValue;

      // Get the start time preference
      SpaceTimeProperty startProp = node.GetProperty(PROP_START_PREF);
      // The preference must be a certain PLF because it is intersected with the room availability
      // below.
      if (startProp == null || startProp.StoredDataType != CertainDataType.CERTAIN_PLF)
	return null;

      // Get the room availability
      SpaceTimeNode roomNode = _dAdapt.GetNodeById(ROOM_NODE);
      SpaceTimeProperty roomTimeProp = roomNode.GetProperty(PROP_AVAILABILITY);
      CertainPlf roomAvailability = PlfUtils.IntersectAvailabilities(roomTimeProp.GetCertainPlf(),
								     startProp.GetCertainPlf());

      // Extract initial guesses for the number of desks and chairs
      SpaceTimeProperty capProp = node.GetProperty(PROP_CAPACITY);
      if (capProp == null)
	return null;
      int estCapacity = (capProp.StoredDataType == CertainDataType.CERTAIN_PDF)
	? (int) capProp.GetUncertaintyData().GetMax() : capProp.IntValue;
      // Desks are set to twice the attendance and chairs to the attendance, e.g. 30 people give 60
      // desks and 30 chairs.
      int estDesks = 2*estCapacity;
      int estChairs = estCapacity;  // assume 2x more desks than chairs

      // Name of the event, made unique with the current time.
      double universalTime = (DateTime.Now - new DateTime(1970,1,1,0,0,0)).TotalSeconds;
      // Appending seconds since 1970 keeps repeated requests for one event distinct.
      return new RoomRequestImpl(eventId+"."+universalTime, estDesks, estChairs, config, duration,
				 expectedGain, roomAvailability);
    }

    /// <summary>
    /// Update the worldstate according to the information in the RoomReservation.
    /// 
    /// This method updates the data model so it has the information in the 
    /// RoomReservation.  In general, the information in RoomReservation should be a subset of the
    /// information already in the data model if wholesale replacements of non-matching
    /// properties is done initially
    /// </summary>
    private bool UpdateWorldstate(RoomReservation r)
    {
      SpaceTimeNode roomNode = _dAdapt.GetNodeById(r.RoomId);
      if (roomNode != null)
      {
	// First update the properties of the room that may have changed
	UpdateProperties(roomNode, r);
	
	// Update the availability
	SpaceTimeProperty availProp = roomNode.GetProperty(PROP_AVAILABILITY);
	CertainPlf availPlf = (availProp != null && availProp.StoredDataType == CertainDataType.CERTAIN_PLF)
	                       ? availProp.GetCertainPlf() : null;
	CertainPlf newPlf = MergeAvailability(availPlf, r.StartTime, r.EndTime);
	
	// Replace the room's own availability PLF, or add a new one if the room
	// does not own the property
	if (availProp != null && availProp.OwnerNode.Name.Equals(roomNode.Name))
	  availProp.SetCertainPlf(newPlf, CertainDataType.CERTAIN_PLF);
	else
	{
	  SpaceTimeProperty newProp = _dAdapt.CreateProperty(PROP_AVAILABILITY);
	  newProp.SetCertainPlf(newPlf, CertainDataType.CERTAIN_PLF);
	  roomNode.AddProperty(newProp);
	}
	return true;
      }
      else
	return false;
    }

    /// <summary>
    /// Update the properties of the indicated node based on the information provided by the 
    /// RoomReservation object.  Any property that in the RR but not in the data model is added.
    /// Any property that's in the data model but not in the RR is left unchanged.  
    /// </summary>
    private void UpdateProperties(SpaceTimeNode room, RoomReservation res)
    {
      for (int i=0; i<res.PropertiesCount(); i++)
      {
	String name = res.PropertyNameAt(i);
	
	// map all property names to the ones used in SpaceTime
	name = MapPropertyName(name);

	int val = (int) res.PropertyValueAt(i);
	// PerHourCost is scaled by 100 after name mapping, so a reported cost of 12 is stored as 1200.
	if ("PerHourCost".Equals(name))
	  val *= 100;
	SpaceTimeProperty prop = room.GetProperty(name);
	if (prop != null && (prop.DataType == CertainDataType.CERTAIN_INT ||
			     prop.DataType == CertainDataType.CERTAIN_MONEY))
	{
	  bool isMoney = (prop.DataType == CertainDataType.CERTAIN_MONEY);
	  // As with availability, an inherited property is overridden by a new one on the room instead
	  // of being edited.
	  if (prop.OwnerNode.Name.Equals(room.Name))
	  {
	    switch (prop.StoredDataType)
	    {
	      case (CertainDataType.CERTAIN_STRING) :
		// A string value is replaced only when it is the placeholder "unknown"; other strings are
		// kept.
		if (prop.StringValue.Equals("unknown"))
		  prop.SetIntValue(val);
		break;
	      case (CertainDataType.CERTAIN_PDF) :
		// Check that the new value falls within the range of the old value
		UncertaintyDistributionData data = prop.GetUncertaintyData();
		float min = data.GetMin();
		float max = data.GetMax();
		// A reported value outside the stored distribution's range is ignored.
		if (min <= val && val <= max)
		{
		  if (isMoney)
		    prop.SetMoneyValue(val);
		  else
		    prop.SetIntValue(val);
		}
		break;	      
	    }
	  }
	  else
	  {
	    SpaceTimeProperty newProp = _dAdapt.CreateProperty(name);
	    if (isMoney)
	      newProp.SetMoneyValue(val);
	    else
	      newProp.SetIntValue(val);
	    room.AddProperty(newProp);
	  }
	}
	else if (prop == null)
	{
	  SpaceTimeProperty newProp = _dAdapt.CreateProperty(name);
	  if (newProp.DataType == CertainDataType.CERTAIN_MONEY)
	    newProp.SetMoneyValue(val);
	  else
	    newProp.SetIntValue(val);
	  room.AddProperty(newProp);
	}
      }
    }

    /// <summary>
    /// Merge [start,end] into the plf.  plf is assumed to be boolean-valued.  
    /// plf is considered to be 0 when y==0 and 1 otherwise.
    /// </summary>
    public CertainPlf MergeAvailability(CertainPlf plf, double start, double end)
    {
      // An absent availability, or a two-point all-zero one, is treated as never available, so the
      // result is just one 0-1-1-0 pulse from start to end.
      if (plf == null || (plf.Size() == 2 && plf.GetY(0) == 0.0 && plf.GetY(1) == 0.0))
      {
	CertainPlf newPlf = new CertainPlfImpl();
	newPlf.AddPoint(start, 0);
	newPlf.AddPoint(start, 1);
	newPlf.AddPoint(end, 1);
	newPlf.AddPoint(end, 0);
	return newPlf;
      }
      else
      {
	// xpts collects the x positions where availability toggles, in order; the plf's points come in
	// pairs sharing an x, so only every second x is read.
	ArrayList xpts = new ArrayList();
	bool nonZero = false;
	bool startAdded = false;
	bool endAdded = false;
	// A start before the first breakpoint opens the merged interval ahead of everything in the
	// plf.
	if (start < plf.GetX(0))
	{
	  xpts.Add(start);
	  startAdded = true;
	}
	for (int i=0; i<plf.Size()/2; i++)
	{
	  // Invert the value
	  nonZero = !nonZero;

	  // Get the point 
	  double x = plf.GetX(2*i);

	  // Compare to start and end as needed, and toggle values as appropriate
	  if (!endAdded)
	  {
	    if (startAdded)
	    {
	      // Breakpoints strictly inside [start,end] are dropped because the merged interval covers
	      // them; end is kept only if it closes an interval the plf does not already have open.
	      if (x > end)
	      {
		if (nonZero)
		  xpts.Add(end);
		xpts.Add(x);
		endAdded = true;
	      }
	      else if (x == end)
	      {
		// A breakpoint exactly at end either coincides with the closing edge or reopens right
		// after it; the end x is kept only in the second case, so the two intervals join.
		if (!nonZero)
		  xpts.Add(end);
		endAdded = true;
	      }
	    }
	    else
	    {
	      if (x < start)
		xpts.Add(x);
	      else if (x == start)
	      {
		if (nonZero)
		  xpts.Add(start);
		startAdded = true;
	      }
	      else
	      {
		startAdded = true;
		if (nonZero)
		  xpts.Add(start);
		// When the whole old gap or interval lies past end, the loop steps back so this same
		// breakpoint is re-examined with startAdded set and can place end.
		if (x >= end)
		{
		  // Back up one to add the end if end == x, and back up otherwise
		  i--;
		  nonZero = !nonZero;
		}
	      }
	    }
	  }
	  else
	    xpts.Add(x);
	}
	// If no breakpoint reached end, the merged interval runs past the plf; start is added too when
	// the plf ended before start.
	if (!endAdded)
	{
	  if (!startAdded)
	    xpts.Add(start);
	  xpts.Add(end);
	}

	// At this point, xpts contains all of the points, potentially including a spurious 0 at
	// the beginning.  We need to generate a valid PLF, now.  We use 0s/1s instead of true/false,
	// where 0 represents unavailable, and 1 represents available
	ArrayList newPts = new ArrayList();
	nonZero = false;
	int numPts = xpts.Count;
	// Each toggle x becomes two points at the same x for a vertical step, alternating 0 to 1 and 1
	// to 0; e.g. xpts {2,5} gives (2,0),(2,1),(5,1),(5,0).
	for (int i=0; i<numPts; i++)
	{
	  double x = (double) xpts[i];
	  if (nonZero)
	  {
	    newPts.Add(x);    // x coordinate
	    newPts.Add(1.0);  // now available
	    newPts.Add(x);    // x coordinate copy
	    newPts.Add(0.0);  // now unavailable
	  }
	  else
	  {
	    newPts.Add(x);
	    newPts.Add(0.0);
	    newPts.Add(x);
	    newPts.Add(1.0);
	  }
	  nonZero = !nonZero;
	}
	
	// Now just create a new PLF
	CertainPlf newPLF = new CertainPlfImpl(newPts);
	return newPLF;
      }
    }

    /// <summary>
    /// Maps the property names used in the room reservations to names
    /// appropriate for use in the data model.
    /// </summary>
    private String MapPropertyName(String name)
    {
      if ("cost".Equals(name))
	return "PerHourCost";
      else if ("computerprojector".Equals(name))
	return "projectors";
      else if ("HollowSqCapacity".Equals(name))
	return "SquareCapacity";
      else
	return name;
    }
  }  // end RoomRequestorImpl

  /// <summary>
  /// Package of information arriving from the scheduler in response to a RoomRequest
  /// </summary>
  [Serializable]
  public class RoomReservationImpl : RoomReservation
  {
    public RoomReservationImpl()
    {
      m__startTime = 0.0;
      m__endTime = 0.0;
      m__roomId = null;
    }
    
    public override double StartTime { get {return m__startTime;} }
    public override double EndTime { get {return m__endTime;} }
    public override String RoomId { get {return m__roomId;} }
    
    public override int PropertiesCount() {
      if (m__propNames != null)
	return m__propNames.Length;
      else
	return 0;
    }
    
    public override String PropertyNameAt(int index) {
      if (m__propNames != null && m__propNames.Length > index)
	return m__propNames[index];
      else
	return null;
    }
    
    public override double PropertyValueAt(int index) {
      // Unlike the name lookup, this does not guard a null array or an out-of-range index.
      return m__propValues[index];
    }
  }
  
}
