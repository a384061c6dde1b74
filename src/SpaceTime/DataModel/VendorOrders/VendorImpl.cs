using System;
using System.Collections;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel.VendorOrders {
    /// <summary>
    /// Contains information regarding vendors
    /// </summary>
    public class VendorImpl : MarshalByRefObject, Vendor, IIdlEntity {
        private string _id;
        private string _label;
        private Hashtable _items;
        private ArrayList _listeners;


        public VendorImpl() {}

        public override object InitializeLifetimeService() {
            return null;
        }

        /// <summary>
        /// creates a vendor configuration object
        /// </summary>
        /// <param name="id">
        /// vendor id
        /// </param>
        /// <param name="label">
        /// vendor pretty name
        /// </param>
        /// <param name="resources">
        /// list of resources provided by vendor
        /// resource will look like &lt;item id="material:Resource" cost="150"/&gt;
        /// </param>
        /// <param name="costs">
        /// list of resource costs provided by vendor
        /// </param>
        public VendorImpl(String id, String label, ArrayList resources, ArrayList costs) {
            _id = id;
            _label = label;

            _items = new Hashtable();
            _listeners = new ArrayList();

            // costs must be at least as long as resources. A duplicate resource id throws from
            // Hashtable.Add.
            for (int i = 0; i < resources.Count; i++) _items.Add((string) resources[i], (string) costs[i]);
        }


        public VendorImpl(String id, String label, String[] resources, String[] costs) {
            this._id = id;
            this._label = label;

            _items = new Hashtable();
            _listeners = new ArrayList();

            if ((resources != null) && (resources.Length > 0)) {
                for (int i = 0; i < resources.Length; i++) _items.Add(resources[i], costs[i]);
            }
        }

        public string Id {
            get {
                return _id;
            }
        }

        public string Label {
            get {
                return _label;
            }
        }

        /// <summary>
        /// A missing item returns the string "unknown" rather than null.
        /// </summary>
        public string GetItemCost(String itemId) {
            if (_items[itemId] != null) return (string) _items[itemId];
            return "unknown";
        }

        /// <summary>
        /// Changes the cost of an existing item sold by this <c>Vendor</c>.
        /// </summary>
        public bool SetItemCost(string itemId, string cost) {
            // This also adds the item when it is absent, and it always returns true.
            _items[itemId] = cost;
            VendorDataChanged();
            return true;
        }

        /// <summary>
        /// Adds new item sold by this <c>Vendor</c>. If item already exists, nothing is changed. 
        /// </summary>
        public bool AddItem(string itemId, string cost) {
            if (_items.ContainsKey(itemId)) return false; // already exists; can't add

            _items.Add(itemId, cost);
            VendorDataChanged();
            return true;
        }

        /// <summary>
        /// Hashtable gives no defined key order, so the tuple order can vary.
        /// </summary>
        public Tuple[] AllItemsAndCosts() {
            Tuple[] allTuples = new Tuple[_items.Count];
            int c = 0;
            Tuple t;
            foreach (string item in _items.Keys) {
                t = new TupleImpl();
                t.itemId = item;
                t.cost = (string) _items[item];
                allTuples[c] = t;
                c++;
            }
            return allTuples;
        }

        public void AddChangeListener(VendorChangeListener listener) {
            _listeners.Add(listener);
        }

        public void RemoveChangeListener(VendorChangeListener listener) {
            _listeners.Remove(listener);
        }

        /// <summary>
        /// Listeners are called in the order they were added; duplicates are called once for each
        /// registration.
        /// </summary>
        private void VendorDataChanged() {
            foreach (VendorChangeListener listener in _listeners) {
                listener.NotifyChange();
            }
        }
    } // end of VendorImpl class
}
