/*
 * A serializable RoomRequest: the default constructor zeroes or nulls the inherited fields, and
 * the other constructor copies its arguments into them one to one.
 */
using System;


namespace SpaceTime.DataModel
{
  [Serializable]
  public class RoomRequestImpl : RoomRequest
  {
    public RoomRequestImpl() {
      m__eventId = null;
      m__capacity_high = 0;
      m__capacity_low = 0;
      m__configuration = null;
      m__duration = 0;
      m__gain =0.0;
      m__startPref = null;
    }
    
    /// <summary>
    /// cap_high and cap_low fill the high and low capacity fields, in that order.
    /// </summary>
    public RoomRequestImpl(String eventId, int cap_high, int cap_low, String config, int duration, double gain, CertainPlf startPref) {
      m__eventId = eventId;
      m__capacity_high = cap_high;
      m__capacity_low = cap_low;
      m__configuration = config;
      m__duration = duration;
      m__gain =gain;
      m__startPref = startPref;
    }
    
  }
}
