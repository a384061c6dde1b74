using System;
namespace SpaceTime.DataModel;
using Ch.Elca.Iiop.Idl;




/**
 * The interface for an edge between a parent and child node in a tree representing a possible world
 */
public class SpaceTimeEdgeImpl : MarshalByRefObject, SpaceTimeEdge, IIdlEntity
{
  /// <summary>
  /// Target holds a node name, not a node reference.
  /// </summary>
  private string _target;
  private string _edgeType;
  private SpaceTimeNode _ownerNode;
  private SpaceTimeNodeImpl _ownerNodeImpl;
  private System.Collections.ArrayList _properties;

  public SpaceTimeEdgeImpl(string target, string edgeType)
  {
	_ownerNode = null;
    _target = target;
    _edgeType = edgeType;
    _properties = new System.Collections.ArrayList();
  }

	/**
	* Returns an object that should be notified by .NET if the object should be
	* deleted. We are saying that the object should never be collected by
	* non-existing .NET garbage collector. Each .NET server such as this server
	* object running within a .NET server is expected to manage it's own
	* lifetime.
	*/
  public override object InitializeLifetimeService()
    {
    // Null lease keeps the remoted object alive for as long as the server runs.
    return null;
    }

  public string Type
  {
    get { return _edgeType; }
    set { _edgeType = value; NotifyChange();}
  }

  	public SpaceTimeNode OwnerNode
  	{
    	get { return _ownerNode; }
    	// Propagates the owner to every property so property changes report to the same node as
    	// the edge.
    	set
    	{
    		foreach (SpaceTimeProperty prop in _properties)
    			prop.OwnerNode = value;
			_ownerNode = value;
			_ownerNodeImpl = value as SpaceTimeNodeImpl;
		}
	}

  	/// <summary>
  	/// Cached typed view of OwnerNode; null when the owner is not a SpaceTimeNodeImpl.
  	/// </summary>
  	private SpaceTimeNodeImpl OwnerNodeImpl
  	{
    	get { return _ownerNodeImpl; }
	}

  /**
    * The name of the target node of the edge
    */
  	public string Target
  	{
    	get { return _target; }
    	set { _target = value; NotifyChange();}
  	}

  /**
   * Dynamically adds an edge property.
   */
  public void AddProperty(SpaceTimeProperty property)
  {
  	// Properties added before the edge has an owner get a null OwnerNode until OwnerNode is set.
  	property.OwnerNode = _ownerNode;
  	SpaceTimePropertyImpl prop = (SpaceTimePropertyImpl)property;
  	// Owner type 2 marks an edge property; nodes use 1 for local properties.
  	prop.OwnerType = SpaceTimePropertyImpl.OWNER_EDGE;
  	prop.OwnerEdgeType = _edgeType;
    _properties.Add(property);
  }

  public int GetPropertyCount ()
  {
    return _properties.Count;
  }

  public SpaceTimeProperty GetPropertyAt (int index)
  {
     return (SpaceTimeProperty) _properties[index];
  }

  /**
   * Gets a SpaceTimeProperty by its name
   * If the property is not found, null is returned
   */
  public SpaceTimeProperty GetProperty (string type)
  {
  	return GetPropertyHelper(type);
  }

  /// <summary>
  /// Returns the first property with that type; no inheritance lookup, unlike nodes.
  /// </summary>
  public SpaceTimeProperty GetPropertyHelper (string type)
  {
    foreach (SpaceTimeProperty prop in _properties) {
	  if (prop.PropertyType.Equals(type)) {
	  	return prop;
	  }
    }
    return null;
  }

	/**
	 * Notifies observers of a change in this edge
	 */
	private void NotifyChange()
	{
		// Edges not attached to a SpaceTimeNodeImpl change silently; no history is written.
		if (OwnerNodeImpl != null)
			OwnerNodeImpl.NotifyChange(SpaceTimeNodeImpl.EDGE_MODIFIED, _edgeType, false);
	}
}
