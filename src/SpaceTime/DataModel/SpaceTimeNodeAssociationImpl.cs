/*
 * Stores four association strings that are set once in the constructor and exposed through
 * read-only properties; none of them is parsed or checked here.
 */
using System;
namespace SpaceTime.DataModel;
using Ch.Elca.Iiop.Idl;




/**
 * The implementation of the a node's association map
 */
public class SpaceTimeNodeAssociationImpl : MarshalByRefObject, SpaceTimeNodeAssociation, IIdlEntity
{
	private string _property;
	private string _requestWeight;
	private string _requestPref;
	private string _assocType;

	public string Prop
	{
		get { return _property; }
	}

	public string RequestWeight
	{
		get { return _requestWeight; }
	}

	public string RequestPref
	{
		get { return _requestPref; }
	}

	public string AssocType
	{
		get { return _assocType; }
	}

	public SpaceTimeNodeAssociationImpl(string property, string requestWeight, string requestPref, string assocType)
	{
		_property = property;
		_requestWeight = requestWeight;
		_requestPref = requestPref;
		_assocType = assocType;
	}

	/// <summary>
	/// A null lease means .NET remoting never expires this object, so it lives as long as the
	/// server keeps a reference to it.
	/// </summary>
	public override object InitializeLifetimeService()
	{
		return null;
	}
}
