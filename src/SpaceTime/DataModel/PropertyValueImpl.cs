/*
 * Holds a property value of one kind at a time. Each setter stores its data and records its kind
 * in StoredDataType, leaving the other fields as they were. The int, money and string setters set
 * ContainsValue to true, while the plf and distribution setters set it to false. The class derives
 * from MarshalByRefObject and implements the IIOP library's IIdlEntity.
 */
using System;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel
{
  public class PropertyValueImpl : System.MarshalByRefObject, PropertyValue, IIdlEntity
  {
    public const int    DATATYPE_MONEY        = 6;

    /// <summary>
    /// These codes record which setter ran last.
    /// </summary>
    public const int    STOREDDATA_INT        = 0;
    public const int    STOREDDATA_STRING     = 2;
    public const int    STOREDDATA_CERTAIN_PLF   = 3;
    public const int    STOREDDATA_PUD        = 4;
    public const int    STOREDDATA_YUNCERTAIN_PLF   = 5;
    public const int    STOREDDATA_UNCERTAIN_PLF   = 6;
    public const int    STOREDDATA_MONEY      = 7;
    
    private CertainPlf _certainPlf;
    private YUncertainPlf _yUncertainPlf;
    private UncertainPlf _uncertainPlf;
    private UncertaintyDistributionData _uncertaintyData;
    private int _intValue;
    private string _stringValue;
    private int _storedDataType;
    private bool _containsValue;

    /// <summary>
    /// A fresh value reports kind int with ContainsValue false, so IntValue reads 0.
    /// </summary>
    public PropertyValueImpl()  {
      _containsValue = false;
      _certainPlf = null;
      _yUncertainPlf = null;
      _uncertainPlf = null;
      _storedDataType = STOREDDATA_INT;
    }

    /** Retrieve int data.
     */
    public int IntValue {
      get {
	return _intValue;
      }
      set {
	_intValue = value;
	_storedDataType = STOREDDATA_INT;
	_containsValue = true;
      }
    }

    /// <summary>
    /// Shares _intValue with IntValue; only the recorded kind differs, so either getter returns the
    /// last int or money that was set.
    /// </summary>
    public int MoneyValue {
      get {
        return _intValue;
      }
      set {
	_intValue = value;
	_storedDataType = STOREDDATA_MONEY;
	_containsValue = true;
      }
    }

    
    public string StringValue {
      get {
	// Int and money render as their number, for example IntValue 42 reads as "42"; string returns
	// the stored text; the plf and distribution kinds yield null.
	switch (_storedDataType) {
	  case STOREDDATA_STRING:
	    return _stringValue;
	  case STOREDDATA_INT:
	    return _intValue.ToString();
	  case STOREDDATA_MONEY:
	    return _intValue.ToString();
	  case STOREDDATA_PUD:
	    return null;
	}
	return null;
      }
      set {
	_stringValue = value;
	_storedDataType = STOREDDATA_STRING;
	_containsValue = true;
      }
    }



    /** Only certain plf */
    public CertainPlf CertainPlf {
      get {
	return _certainPlf;
      }
      set {
	_certainPlf = value;
	_storedDataType = STOREDDATA_CERTAIN_PLF;
	_containsValue = false;
      }
    }
 
    public YUncertainPlf YUncertainPlf {
      get {
	return _yUncertainPlf;
      }
      set {
	_yUncertainPlf = value;
	_storedDataType = STOREDDATA_YUNCERTAIN_PLF;
	_containsValue = false;
      }
    }

    public UncertainPlf UncertainPlf {
      get {
	return _uncertainPlf;
      }
      set {
	_uncertainPlf = value;
	_storedDataType = STOREDDATA_UNCERTAIN_PLF;
	_containsValue = false;
      }
    }


    public UncertaintyDistributionData UncertaintyData {
      get {
	return _uncertaintyData;
      }
      set {
	_uncertaintyData = value;
	_storedDataType = STOREDDATA_PUD;
	_containsValue = false;
      }
    }


    public int StoredDataType {
      get {
	return _storedDataType;
      }
    }
  
    public bool ContainsValue {
      get {
	return _containsValue;
      }
    }
    
  }
}
