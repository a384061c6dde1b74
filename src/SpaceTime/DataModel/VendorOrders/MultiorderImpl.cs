/*
 * Holds one vendor multiorder: scalar header fields set at construction and changeable through
 * properties, a growing list of units, and a list of ids of orders derived from it. Units arrive
 * either as ready MultiorderUnit objects or as service, item and count values wrapped into a
 * MultiorderUnitImpl. Id keeps its default of 0 until SetId assigns it, because the property has
 * no setter.
 */
using System;
using System.Collections;
using SpaceTime.DataModel;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel.VendorOrders
{

public class MultiorderImpl: MarshalByRefObject, Multiorder, IIdlEntity
{
  private String _eventId;
  private String _vendorId;
  private int _cost;
  private String _roomId;
  private long _startTime;
  private int _duration;
  private String _externId;
  private String _url;
  private long _id;
  private ArrayList _units;
  private ArrayList _derivedOrders;

  internal MultiorderImpl( String eventId, String vendorId, int cost, String roomId, long startTime, int duration, String externId, String URL )
  {
    _eventId = eventId;
    _vendorId = vendorId;
    _cost = cost;
    _roomId = roomId;
    _startTime = startTime;
    _duration = duration;
    _externId = externId;
    _url = URL;

    _units = new ArrayList();
    _derivedOrders = new ArrayList();
  }
  
  /// <summary>
  /// Returning null gives this remoted object an infinite .NET Remoting lease, so it is not
  /// disconnected when a default lease would expire.
  /// </summary>
  public override Object InitializeLifetimeService()
  {
    return null;
  }

  //Interface Multiorder
  public int Size()
  {
    return _units.Count;
  }

  public MultiorderUnit GetUnitAt( int index )
  {
    // Only the upper bound is checked: an index at or past Size() yields null, while a negative
    // index reaches ArrayList, which throws ArgumentOutOfRangeException.
    if( index >= Size() )
      return null;
    else
      return (MultiorderUnit)_units[index];
  }

  public void AddUnit( MultiorderUnit unit )
  {
    _units.Add( unit );
  }

  public void AddUnit2( String service, String itemId, int itemCount )
  {
    AddUnit( new MultiorderUnitImpl( service, itemId, itemCount ) );
  }

  public void AddDerivedOrder( long derivedOrderId )
  {
    // Ids are stored boxed in insertion order, so DerivedOrders yields objects that callers must
    // unbox to long.
    _derivedOrders.Add( derivedOrderId );
  }

  internal IEnumerator DerivedOrders()
  {
    return _derivedOrders.GetEnumerator();
  }

  public String EventId { get{return _eventId;} set{_eventId=value;} }
  public String VendorId { get{return _vendorId;} set{_vendorId=value;} }
  public int Cost { get{return _cost;} set{_cost=value;} }
  public String RoomId { get{return _roomId;} set{_roomId=value;} }
  public long StartTime { get{return _startTime;} set{_startTime=value;} }
  public int Duration { get{return _duration;} set{_duration=value;} }
  public String ExternalId{ get{return _externId;} set{_externId=value;} }
  public String URL {get{return _url;} set{_url=value;} }  
  public long Id {get{return _id;} }

  public void SetId( long id )
  {
    _id = id;
  }
}//MultiorderImpl

} //namespace
