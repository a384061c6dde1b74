/*
 * Holds a node property definition's metadata, fixed at construction, and checks candidate values
 * against an optional list of allowed values.
 */
using System;
namespace SpaceTime.DataModel;
using Ch.Elca.Iiop.Idl;




/**
 * The implementation of the node property definition interface.
 */
public class SpaceTimeNodePropertyDefImpl : MarshalByRefObject, SpaceTimeNodePropertyDef, IIdlEntity
{
	private string _id;
	private string _type;
	private string _label;
	private string _category;
	private bool _isHidden;
	private string _serviceCategory;
	private string _isEditable;
	private string[] _allowedValues;

	public string Id
	{
		get { return _id; }
	}

	public string Type
	{
		get { return _type; }
	}

	public string Label
	{
		get { return _label; }
	}

	public string Category
	{
		get { return _category; }
	}

	public bool IsHidden
	{
		get { return _isHidden; }
	}

	public bool IsConference()
	{
		// The literal is on the left, so a null category returns false instead of throwing.
		return "Conference".Equals(_category);
	}

	public string IsEditable
	{
		get { return _isEditable; }
	}

	public string ServiceCategory
	{
		get { return _serviceCategory; }
	}

	public string[] GetAllowedValues()
	{
		// Returns the stored array itself, not a copy.
		return _allowedValues;
	}

	public bool IsAllowedValue(string val)
	{
		// No list means no restriction: every value, including null, is accepted.
		if (_allowedValues == null)
			return true;

		foreach (string allowedVal in _allowedValues)
			if (allowedVal.Equals(val))
				return true;
		return false;
	}

	public SpaceTimeNodePropertyDefImpl(string id, string type, string label, string category, bool isHidden, string isEditable, string serviceCategory, string[] allowedValues)
	{
		_id = id;
		_type = type;
		_label = label;
		_category = category;
		_isHidden = isHidden;
		_isEditable = isEditable;
		_serviceCategory = serviceCategory;
		_allowedValues = allowedValues;
	}

	/// <summary>
	/// A null lease keeps this remoting object alive for the server's lifetime.
	/// </summary>
	public override Object InitializeLifetimeService()
	{
		return null;
	}
}
