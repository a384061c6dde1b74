/*
 * Keeps the vendor and ordering data in memory: vendors, resource items, lowest item costs,
 * resource functions and the cost function with its weight, priority and rules. Vendors are
 * indexed twice, by id in _vendors and by stripped label in _labelToIdMap, and the add and remove
 * methods update both tables together. Each mutating method ends in VendorsDataChanged, which sets
 * BackupRequired on the data adapter only after InitializationFinished has been called, so loading
 * stored data does not request a backup. The manager registers itself as change listener on every
 * vendor it adds, so edits made inside a vendor also reach NotifyChange and flag a backup.
 */
using System;
using System.Collections;
using Ch.Elca.Iiop.Idl;
using System.Xml;
using SpaceTime.DataModel;

namespace SpaceTime.DataModel.VendorOrders
{
    public class VendorsManagerImpl: MarshalByRefObject, VendorsManager, IIdlEntity, VendorChangeListener
    {
        // the SpaceTimeDataAdapter object that this object is operating
        private SpaceTimeDataAdapter _dAdapt;
	
        private CertainPlf _costFunction;
        private double _costFunctionWeight;

        private int _costFunctionPriority;
        private XmlNode _costFunctionRules=null;


        private bool _vendorsListComplete;

        private Hashtable _vendors;
        private Hashtable _resourceItems;
        private Hashtable _labelToIdMap;
	
        /// <summary>
        /// Keyed by resource item id; the costs are kept as strings, not parsed numbers.
        /// </summary>
        private Hashtable _lowestCosts;
	
        private ArrayList _resourceFunctions;

        /// <summary>
        /// Stays false until InitializationFinished, which keeps VendorsDataChanged from flagging
        /// backups while the data is loaded.
        /// </summary>
        private bool _vendorsDataLoaded;

        // Warning: In order to parse in item support analysis information,
        // the item type hierarchy must be used a singleton object. This was
        // becomes very hard to do if we use VendorsManager as a Singleton. So... 
        // one VendorsManager typically = one item type hierarchy. This should be
        // fine.... although it's not highly optimum...

        private ItemTypeInfo _itemTypeInfo;

	public VendorsManagerImpl(SpaceTimeDataAdapter dAdapt)
	{
	    _dAdapt = dAdapt;
            _vendorsDataLoaded = false;

            _costFunction = null;
            _costFunctionWeight = 0.0;
            _vendorsListComplete = false;
      
            _costFunctionRules = null;

            _vendors = new Hashtable();
            _labelToIdMap = new Hashtable();

            _resourceItems = new Hashtable();
	    _lowestCosts = new Hashtable();
	    _resourceFunctions = new ArrayList();

            // Each manager builds its own hierarchy, exposed through ItemsHierarchy.
            _itemTypeInfo = new ItemTypeHierarchy();
	}

        public override Object InitializeLifetimeService()
        {
            // A null lease means .NET Remoting never expires this object, so remote references
            // stay valid for the life of the process.
            return null;
        }

        /// <summary>
        /// Call once loading is done; from then on every change sets BackupRequired on the adapter.
        /// </summary>
        internal void InitializationFinished()
        {
            _vendorsDataLoaded = true;
        }
	
	#region CostFunction access methods
	public CertainPlf GetCostFunction()
	{
	    return _costFunction;
	}

        public void SetCostFunction(CertainPlf costFunction)
        {
            _costFunction = costFunction;
	    VendorsDataChanged();
        }

	public double GetCostFunctionWeight()
	{
	    return _costFunctionWeight;
	}

        internal void SetCostFunctionWeight(double costFunctionWeight)
        {
            _costFunctionWeight = costFunctionWeight;
	    VendorsDataChanged();
        }

        public int GetCostFunctionPriority()
        {
            return _costFunctionPriority;
        }

        public void SetCostFunctionPriority(int costFunctionPriority)
        {
            _costFunctionPriority = costFunctionPriority;
	    VendorsDataChanged();
        }

        internal XmlNode CostFunctionRules
        {
            get
            {
                return _costFunctionRules;
            }
            set
            {
                _costFunctionRules = value;
	        VendorsDataChanged();
            }
        }
	#endregion

        public bool IsVendorListComplete()
        {
            return _vendorsListComplete;
        }

        internal void SetVendorListComplete(bool complete)
        {
            _vendorsListComplete = complete;
        }

	#region	Vendor Methods
        public string AddVendor(string id, string label, string[] items, string[] costs)
	{
            // A null id gets a freshly generated UID, drawn again until it is not already a key in
            // _vendors.
            if (id == null)
            {
                bool uniqueIDFound = false;
                while (!uniqueIDFound)
                {
                    string uniqueID = UIDFactory.GetInstance().NewUID().ToString();
                    if (!_vendors.ContainsKey(uniqueID))
                    {
                        id = uniqueID;
                        uniqueIDFound = true;
                    }
                }
            }

	    // The id is returned whether or not the inner AddVendor stores the vendor; a label clash
	    // only prints a message.
	    VendorImpl newVendor = new VendorImpl(id, label, items, costs);
	    AddVendor(newVendor);
            return id;
	}
	
        internal void AddVendor(Vendor vendor)
	{
            // Labels clash after stripping, so "Main St. Catering" and "main st catering" both
            // become "mainstcatering" and the second is rejected.
            string name = GetStrippedName(vendor.Label);
            if (_labelToIdMap[name] != null)
                Console.WriteLine("Add operation failed: Vendor with name '" + vendor.Label + "' already exists");
            else
            {
                ((VendorImpl)vendor).AddChangeListener(this);
                // Hashtable.Add throws on an existing id; it runs before the label map is touched,
                // so a throw leaves both tables unchanged.
                _vendors.Add(vendor.Id, vendor);
                _labelToIdMap.Add(name, vendor.Id);
                VendorsDataChanged();
            }
	}
	
        public Vendor GetVendor(string id)
	{
	    Object o = _vendors[id];
 
            if (o != null)
                return (Vendor)o;
            return null;
	}

	public Vendor GetVendorByStrippedName(string name)
	{
            // Strips the given name the same way as labels, then goes from label map to id to
            // vendor; null when either step misses.
            name = GetStrippedName(name);
	    Object o = _labelToIdMap[name];

            if (o != null)
            {
	        Object v = _vendors[o];
                if (v != null)
                    return (Vendor)v;
            }
            return null;
	}
	
        public string[] GetAllVendorIds()
	{
	    // Sized from the current count; the order of ids follows Hashtable enumeration and is not
	    // defined.
	    string[] ids = new string[_vendors.Count];

	    int i = 0;
            foreach (string id in _vendors.Keys)
	    {
		ids[i] = id;
                i++;
	    }

	    return ids;
	}

        public string[] GetAllResourceItemIds()
        {
            string[] ids = new string[_resourceItems.Count];

            int i = 0;
            foreach (string id in _resourceItems.Keys)
            {
                ids[i] = id;
                i++;
            }

            return ids;
        }
	
        public void RemoveVendorById(string id)
	{
	    Object o = _vendors[id];

	    if (o != null)
	    {
		string name = GetStrippedName(((Vendor)o).Label);
		((VendorImpl)o).RemoveChangeListener(this);
		_labelToIdMap.Remove(name);
		_vendors.Remove(id);
		VendorsDataChanged();
	    }
	}

        public void RemoveVendorByStrippedName(string name)
        {
            name = GetStrippedName(name);
            // The stripped label leads to the id, which removes the vendor from both tables as
            // by-id removal does.
            Object o = _labelToIdMap[name];

            if (o != null)
            {
                ((VendorImpl)_vendors[(string)o]).RemoveChangeListener(this);
                _labelToIdMap.Remove(name);
                _vendors.Remove((string)o);
                VendorsDataChanged();
            }
        }
	#endregion
	
	#region ResourceItem Methods
        public void AddResourceItem(ResourceItem item)
	{
            // Hashtable.Add throws ArgumentException on a duplicate item id, so an item cannot be
            // replaced through this method.
            _resourceItems.Add(item.Id, item);
            VendorsDataChanged();
	}
	
        public ResourceItem GetResourceItem(string id)
	{
            Object o = _resourceItems[id];
		
	    if (o != null)
		return (ResourceItem)o;
	    else
		return null;
	}

        public DMEnumerator GetResourceItemsEnum()
        {
            // Wraps the live Hashtable enumerator, whose entries are DictionaryEntry pairs of item
            // id and item.
            return new DMEnumeratorImpl(_resourceItems.GetEnumerator());
        }
	#endregion
	
	#region cost methods
        internal void AddLowestCost(string itemId, string cost)
	{
            // Unlike SetLowestCost this does not check the item exists, and Add throws if the item
            // already has a lowest cost.
            _lowestCosts.Add(itemId, cost);
            VendorsDataChanged();
	}
	
        public string GetLowestCost(string itemId)
	{
            Object o = _lowestCosts[itemId];
		
	    if (o != null)
		return (string)o;
	    else
		return null;
	}

        /// <summary>
        /// Only known resource items accept a cost; an existing cost is overwritten, and an unknown
        /// id returns false without flagging a backup.
        /// </summary>
        public bool SetLowestCost(string itemId, string cost)
        {
            if (_resourceItems.ContainsKey(itemId))
            {
                _lowestCosts[itemId] = cost;
                VendorsDataChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands out the live table, so changes made through it skip VendorsDataChanged.
        /// </summary>
        internal Hashtable GetLowestCosts()
        {
            return _lowestCosts;
        }

	#endregion

        #region Resource Function methods
        public void AddResourceFunction(ResourceFunction fn)
        {
            _resourceFunctions.Add(fn);
            VendorsDataChanged();
        }

        public int ResourceFunctionCount()
        {
            return _resourceFunctions.Count;
        }

        public void ClearResourceFunctions()
        {
            _resourceFunctions.Clear();
            VendorsDataChanged();
        }

        public ResourceFunction ResourceFunctionAt(int index)
        {
            // The ArrayList indexer throws ArgumentOutOfRangeException outside 0 to
            // ResourceFunctionCount() - 1.
            return (ResourceFunction)_resourceFunctions[index];
        }
        #endregion

        public string[] GetItemsForService(string service)
        {
            ArrayList itemsList = new ArrayList();
            foreach (ResourceItem item in _resourceItems.Values)
                if (((ResourceItemImpl)item).SupportsService(service))
                    itemsList.Add(item.Id);
            string[] items = new string[itemsList.Count];
            itemsList.CopyTo(items, 0);
            return items;
        }

        public string GetCost(string vendorId, string itemId)
	{
            Object o = _vendors[vendorId];
            // Null for an unknown vendor id; otherwise the vendor itself answers for the item.
            if (o != null)
                return ((Vendor)o).GetItemCost(itemId);
            return null;
	}

	#region private methods
        private string GetStrippedName(string originalName)
	{
            // ToLower follows the current culture and throws on a null name; then only a to z and
            // 0 to 9 survive, so "Main St. #2" becomes "mainst2" and accented letters are dropped.
            originalName = originalName.ToLower();

	    string strippedName = "";
	    foreach (char c in originalName)
            {
		if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
		    strippedName += c;
	    }

	    return strippedName;
	}
	
        internal void Validate()
	{
	    foreach (Vendor vendor in _vendors.Values)
	    {
                // Only prints vendor and item pairs whose item id is not a registered resource
                // item; nothing is changed.
                Tuple[] tuples = vendor.AllItemsAndCosts();

		string vendorId = vendor.Id;
                int i;
		for (i=0; i<tuples.Length; i++)
		{
		    string itemId = tuples[i].itemId;
		    if (_resourceItems[itemId] == null)
		    {
			Console.WriteLine("Vendor:" + vendorId + ":\tItem:" + itemId);
		    }
		}
	    }
	}

        private void VendorsDataChanged()
        {
            // Assumes the adapter is a SpaceTimeDataAdapterImpl; before loading is finished this
            // does nothing.
            if (_vendorsDataLoaded)
                ((SpaceTimeDataAdapterImpl)_dAdapt).BackupRequired = true; 
        }

        /// <summary>
        /// Called by the vendors this manager listens to, so their changes are treated like its
        /// own.
        /// </summary>
        public void NotifyChange()
        {
            VendorsDataChanged();
        }

        #endregion

        public ItemTypeInfo ItemsHierarchy
        {
            get
            {
                return _itemTypeInfo;
            }
        }
    }
}
