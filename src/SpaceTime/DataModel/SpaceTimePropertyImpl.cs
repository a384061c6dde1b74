using System;
using System.Xml;
using Ch.Elca.Iiop;
using Ch.Elca.Iiop.Marshalling;
using Ch.Elca.Iiop.Idl;
using omg.org.CORBA;

namespace SpaceTime.DataModel {
    /// <summary>
    /// <b>SpaceTimePropertyImpl</b> is a wrapper for a property.
    /// It hides the value of the property, from general metadata
    /// like its label, priority or category.
    /// <PRE>
    /// Only the actual type of a property can be set (SetValue(), SetPLF() or SetDouble()) and 
    /// the corresponding get() method must reflect the value stored inside the property instance.
    /// Another requirement that the update should be reflected properly in the ownerNode state.
    /// </PRE>
    /// </summary>
    public class SpaceTimePropertyImpl : MarshalByRefObject, SpaceTimeProperty, IIdlEntity
    {
        /// <summary>
        /// DataType codes say what the property is meant to hold; 1 is not used, and the codes are
        /// a separate scale from the STOREDDATA codes.
        /// </summary>
        public const int DATATYPE_INT           = 0;
        public const int DATATYPE_STRING        = 2;
        public const int DATATYPE_PLFINT        = 3;
        public const int DATATYPE_PLFTIME       = 4;
        public const int DATATYPE_PLFDURATION   = 5;

        public const int DATATYPE_MONEY   = 6;

        /// <summary>
        /// StoredDataType codes say what the value currently holds; their numbers do not match the
        /// DATATYPE codes, so never compare one scale with the other.
        /// </summary>
        public const int STOREDDATA_INT = 0;
        public const int STOREDDATA_STRING = 2;
        public const int STOREDDATA_CERTAIN_PLF = 3;
        public const int STOREDDATA_PUD = 4; // probabilistic uncertainty distribution (PUD)
        public const int STOREDDATA_YUNCERTAIN_PLF = 5;
        public const int STOREDDATA_UNCERTAIN_PLF = 6;
        public const int STOREDDATA_MONEY = 7;

        public const int PRIORITY_UNDEFINED = -1;

        /// <summary>
        /// These two strings are always accepted by SetStringValue, even when the property
        /// definition does not list them as allowed values.
        /// </summary>
        public const string VALUE_UNKNOWN = "unknown";
        public const string VALUE_ABSENT = "absent";
        public const int OWNER_UNDEFINED = 0;
        public const int OWNER_NODE = 1;
        public const int OWNER_EDGE = 2;
		
        private SpaceTimeNode ownerNode = null;
        private int ownerType = OWNER_UNDEFINED;

        private string edgeType = null;

        // holds the type of the data stored inside the current instance
        private int dataType = DATATYPE_INT;
        private bool isDefault = false;

        // the priority of the property
        private int priority = PRIORITY_UNDEFINED;
        private string type;
        private bool isDerived = false;

        // the definition of the property, representining its info and constraints
        private SpaceTimeNodePropertyDef pdef = null;
        // the value(s) associated to the current property
        private PropertyValue value;
        // the original value of the property; this is saved prior to some computations (e.g. planner run);
        // this is to be checked if a rule remains applicable after a update 
        // (e.g. assert capacity | task start not equal < forceStart, no longer applicable because now task has been started)
        private PropertyValue originalValue;
        private bool ignoreRules;
		
        /// <summary>
        /// creates a property wrapper for the given type
        /// </summary>
        /// <param name="propertyType">
        /// a string
        /// </param>
        public SpaceTimePropertyImpl(string propertyType) {
            this.value = new PropertyValueImpl();
            this.originalValue = null;
            this.ownerNode = null;
            this.ownerType = OWNER_UNDEFINED;
            this.edgeType = null;
            this.dataType = DATATYPE_INT;
            this.isDefault = false;
            this.priority = PRIORITY_UNDEFINED;
            this.type = propertyType;
            this.isDerived = false;
            this.pdef = null;
            this.ignoreRules = false;
            
            // The cost totals skip ApplyDefaultRules, so setting them never runs the owner node's
            // default rules.
            if (propertyType.Equals("currentRoomsCost") ||
                    propertyType.Equals("currentVendorsCost") ||
                    propertyType.Equals("totalCurrentCost") ||
                    propertyType.Equals("currentRoomCost")) {
                ignoreRules = true; // ignore default rules for these special properties
            }
        }
        

        /// <summary>
        /// Suppress and resume are paired in every setter, so the owner node sees one batched
        /// update per call; the setter that returns early does so before suppressing.
        /// </summary>
        private void SuppressUpdate() {
            if (ownerNode != null) ((SpaceTimeNodeImpl)ownerNode).SuppressUpdate();
        }

        private void ResumeUpdate() {
            if (ownerNode != null) ((SpaceTimeNodeImpl)ownerNode).ResumeUpdate();
        }

        private void NotifyChange() {
            if (ownerNode != null) {
                if (ownerType == OWNER_NODE) {
                    // Changes to derived properties and to "shownInGui" are reported as
                    // non-static; edge-owned properties always report under the edge type with
                    // code 3 instead of the property name.
                    bool isStaticProp = !isDerived && !type.Equals("shownInGui");
                    ((SpaceTimeNodeImpl)ownerNode).NotifyChange(SpaceTimeNodeImpl.PROPERTY_MODIFIED, type, 
                                                               isStaticProp);
                } else {
                    ((SpaceTimeNodeImpl)ownerNode).NotifyChange(SpaceTimeNodeImpl.EDGE_MODIFIED,
                                                                edgeType, false);
                }
            }
        }

        /// <summary>
        /// Returning null gives the remoted object an unlimited lease, so it stays alive for as
        /// long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }
		
        /// <summary>
        /// returns the set of allowed String values for this Property; 
        /// returns <b>null</b> if there is no constraint on possible values
        /// </summary>
        public string[] GetAllowedValues() {
            if (pdef != null) return pdef.GetAllowedValues();

            return null;
        }
        

		
        /// <summary>
        /// Only "int", "str", "money" and "plf" map to a data type; any other type string leaves
        /// dataType unchanged. A null definition clears the definition but keeps the previous data
        /// type.
        /// </summary>
        internal void SetPropertyDefinition(SpaceTimeNodePropertyDef pdef) {
            this.pdef = pdef;
            if (pdef == null) return;
			
            string typeDef = pdef.Type;
            if (typeDef.Equals("int")) {
                dataType = DATATYPE_INT;
            } else if (typeDef.Equals("str")) {
                dataType = DATATYPE_STRING;
            } else if (typeDef.Equals("money")) {
                dataType = DATATYPE_MONEY;
            } else if (typeDef.Equals("plf")) {
                dataType = DATATYPE_PLFINT;
            }
        }

        // used to retrieve original value of a variable prior to the change; this is stored automatically
        public PropertyValue GetOriginalValue()
        {
            return originalValue;
        }

        /// <summary>
        /// This stores a fresh empty value, not a copy of the current one.
        /// </summary>
        public void InitializeOriginalValue()
        {
            originalValue = new PropertyValueImpl();
        }

        public void FlushOriginalValue()
        {
            originalValue = null;
        }

        public PropertyValue GetValue() 
        {
            return value;
        }

        public CertainPlf GetCertainPlf() 
        {
            return value.CertainPlf;
        }

        public YUncertainPlf GetYUncertainPlf() 
        {
            return value.YUncertainPlf;
        }

        public UncertainPlf GetUncertainPlf() 
        {
            return value.UncertainPlf;
        }

        /// <summary>
        /// Only this setter takes a data type, so the caller picks the DATATYPE code that matches
        /// the PLF, such as integer, time or duration.
        /// </summary>
        public void SetCertainPlf(CertainPlf certainPlf, int dataType) 
        {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            // ResetValues clears the four object-valued slots first, so only one of them is set
            // after the call. The int, money and string slots are not cleared here.
            ResetValues();

            value.CertainPlf = certainPlf;
            this.dataType = dataType;

            // ResetDefault must run before ApplyDefaultRules, because that method returns early
            // while isDefault is still true.
            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        public void SetYUncertainPlf(YUncertainPlf yUncertainPlf) 
        {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();

            value.YUncertainPlf = yUncertainPlf;

            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        public void SetUncertainPlf(UncertainPlf uncertainPlf) 
        {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();

            value.UncertainPlf = uncertainPlf;

            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        public UncertaintyDistributionData GetUncertaintyData()
        {
            return value.UncertaintyData;
        }

        public void SetUncertaintyData(UncertaintyDistributionData uncertaintyData)
        {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();

            value.UncertaintyData = uncertaintyData;

            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        public SpaceTimeNode OwnerNode {
            set {
                ownerNode = value;
            }
            get {
                return ownerNode;
            }
        }

        public string OwnerEdgeType {
            set {
                edgeType = value;
            }
        }

        public int OwnerType {
            set {
                ownerType = value;
            }
            get {
                return ownerType;
            }
        }

        public string Label {
            get {
                if (pdef != null) return pdef.Label;
				
                return null;
            }
        }
		
		public int Priority {
            set {
                priority = value;
            }
            get {
                return priority;
            }
        }

        public string Category {
            get {
                if (pdef != null) return pdef.Category;
				
                return null;
            }
        }
		
        public string ServiceCategory {
            get {
                if (pdef != null) return pdef.ServiceCategory;
				
                return null;
            }
        }

        public bool IsHidden {
            get {
                if (pdef != null) return pdef.IsHidden;

                return false;
            }
        }

        public bool IsEditable {
            get {
                if (pdef != null) {
                    string editableStatus = pdef.IsEditable;
                    if (editableStatus != null) {
                        if (editableStatus.Equals("noneditable") || editableStatus.Equals("dependent")) {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
		
        public bool IsDefault {
            get {
                    return isDefault;
            }
            set {				
                    isDefault = value;
            }
        }

        /// <summary>
        /// A value that was a default takes a priority one above the adapter's maxPriority, so it
        /// ranks above existing values. This dereferences OwnerNode, so a default-flagged property
        /// must have an owner before it is set.
        /// </summary>
        private void ResetDefault() {
            // no longer default
            if (isDefault) {
                isDefault = false;
                // priority of this tuple is no longer '-1'
                this.priority = this.OwnerNode.GetAdapter().GetParameters().maxPriority + 1;
            }
		}

        public bool IsDerived {
            get {
                return isDerived;
            }
            set {
                    isDerived = value;
            }
        }

        public void SetIntValue(int value) {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();
            this.value.IntValue = value;

            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        public void SetMoneyValue(int value) 
        {
            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();
            this.value.MoneyValue = value;

            ResetDefault();
			
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        /// <summary>
        /// A rejected value is logged and dropped: there is no exception, no notification and the
        /// old value is kept.
        /// </summary>
        public void SetStringValue(string value) {

            if (pdef != null) {
            	if (!pdef.IsAllowedValue(value) && !VALUE_UNKNOWN.Equals(value) && !VALUE_ABSENT.Equals(value)) {
		    System.Console.Error.WriteLine("Error: value '" + value + "' not allowed for property " + type);
                    return;
                }
            }

            // suppress events until all changes inside the same call are done.
            SuppressUpdate();

            ResetValues();
            this.value.StringValue = value;

            ResetDefault();
            
            NotifyChange();

            // apply any applicable rule associated with 'isDefault'
            ApplyDefaultRules();

            ResumeUpdate();
        }

        private void ResetValues() {
            value.CertainPlf = null;
            value.YUncertainPlf = null;
            value.UncertainPlf = null;
            value.UncertaintyData = null;
        }
		
        public bool ContainsValue() {
            return value.ContainsValue;
        }

        public int DataType 
        {
            get 
            {
                return dataType;
            }
        }
        public int StoredDataType 
        {
            get 
            {
                return value.StoredDataType;
            }
        }
        public int IntValue 
        {
            get 
            {
                return value.IntValue;
            }
        }

       public int MoneyValue 
        {
            get 
            {
                return value.MoneyValue;
            }
        }

        public string StringValue 
        {
            get 
            {
                return value.StringValue;
            }
        }

        /// <summary>
        /// The object-valued slots are checked in a fixed order, and the first non-null one is
        /// written as an XML fragment. Otherwise the scalar matching StoredDataType is returned,
        /// and any other code gives null.
        /// </summary>
        public override string ToString()
        {
            XmlDocument document = new XmlDocument();
            XmlElement xmlElement = null;

            if (value.CertainPlf != null) {
                xmlElement = SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(value.CertainPlf, document);
            } else if (value.YUncertainPlf != null) {
                xmlElement = SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(value.YUncertainPlf, document);
            } else if (value.UncertainPlf != null) {
                xmlElement = SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(value.UncertainPlf, document);
            } else if (value.UncertaintyData != null) {
                xmlElement = SpaceTimeDataAdapterImpl.CreateUncertaintyElem(value.UncertaintyData, document);
            }

            if (xmlElement != null) {
                return xmlElement.OuterXml;
            } else {
                switch (value.StoredDataType) {
                case STOREDDATA_STRING:
                    return value.StringValue;
                case STOREDDATA_INT:
                    return value.IntValue.ToString();
                case STOREDDATA_MONEY:
                    return value.MoneyValue.ToString();
                default:
                    return null;
                }
            }
        }

        public string PropertyType 
        {
            get 
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        // have to be careful not to create a recursive loop - 
        // the property deriving functionality of applying the rules currently is limited to independent properties 
        // even if there are derived properties relations like startTime := tf, and tf := max(finishTimes), changing
        // the startTime of a task will not trigger changes in its finish time, which would in turn trigger changes in 
        // startTimes of next tasks that are deriving.
        private void ApplyDefaultRules() {
		
            // derived properties and special properties are not subject to rules
            if (isDerived == true || ignoreRules) return;

            // user interaction or any other possibly overwriting rule
            if (isDefault == true) return;

            if (type.Equals("shownInGui")) return;

            // apply any applicable static rule    
            if (ownerNode != null) {
                if (ownerType == OWNER_NODE)
                    ownerNode.ApplyDefaultRules();
            }
        }

    } // end of SpaceTimePropertyImpl class
}
