/*
 * Wraps SpaceTime data-model objects in the Info interfaces used by elicitation; each adapter
 * holds one data-model reference and forwards calls to it. Some mutators cast that reference to
 * the Impl class, so they only work on those implementations. VendorsManagerAdapter is built from
 * a SpaceTimeDataAdapter: the constructor collects the displayable service ids and the starting
 * cost, and later calls read from or write through the underlying VendorsManager. Setting service
 * support records the answer, marks the manager changed, and on Yes pushes the answer down the
 * item-type hierarchy until it reaches resource items.
 */
using System;
using System.Collections;

using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using STEGUI;

namespace OrderElicitation.DataModelAdapter
{
    /**
     * Places the ontology name/service mappings from the spacetime data model
     * into the presentation format used by this package.
     */
    public class VendorAdapter : VendorInfo
    {
        private Vendor vendor;

        public VendorAdapter(Vendor vendor)
        {
            this.vendor = vendor;
        }

        public string Id
        {
            get { return vendor.Id; }
        }

        public string Label
        {
            get { return vendor.Label; }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the wrapped Vendor is not a VendorImpl.
        /// </summary>
        public void addItem(ResourceItemInfo item, string cost)
        {
            ((VendorImpl)vendor).AddItem(item.Id, cost);
        }

    }

    public class ResourceItemAdapter : ResourceItemInfo
    {
        private ResourceItem item;

        public ResourceItemAdapter(ResourceItem item)
        {
            this.item = item;
        }

        public string Id
        {
            get { return item.Id; }
        }

        public string Name
        {
            get { return item.Name; }
        }

        public int CostType
        {
            get { return item.CostType; }
        }

        public int ServicesCount
        {
            get { return item.ServicesCount(); }
        }

        public String serviceAt(int i)
        {
            return item.ServiceAt(i);
        }

        public void addService(string newServiceName)
        {
            ((ResourceItemImpl)item).addService(newServiceName);
        }

    }


    public class ResourceFunctionAdapter : ResourceFunctionInfo
    {
        private ResourceFunction fn;

        public ResourceFunctionAdapter(ResourceFunction fn)
        {
            this.fn = fn;
        }

        public CertainPlfInfo ScorePlf
        {
            get { return new CertainPlfAdapter(fn.ScorePlf); }
        }

        public CertainPlfInfo CostPlf
        {
            get
            {
                // The adapter constructor throws NullReferenceException when fn.CostPlf is null,
                // and this catch turns that into a null result, so callers must check for null.
                // ScorePlf has no such catch and lets the exception through.
                try
                {
                    return new CertainPlfAdapter(fn.CostPlf);
                }
                catch (NullReferenceException)
                {
                    return null;
                }
            }
        }

        public string EventId
        {
            get { return fn.EventId; }
        }

        public string Service
        {
            get { return fn.Service; }
        }

    }

    public class CertainPlfAdapter : CertainPlfInfo
    {
        public CertainPlf plf;

        public CertainPlfAdapter(CertainPlf plf)
        {
            this.plf = plf;
            // The null check comes after the assignment but still stops construction; CostPlf
            // relies on this exception to detect a missing function.
            if (plf == null) throw new NullReferenceException("PLF is null");
        }

        public double getX(int ix)
        {
            return plf.GetX(ix);
        }

        public double getY(int ix)
        {
            return plf.GetY(ix);
        }

        public double getYatX(double x)
        {
            return plf.GetYatX(x);
        }

        public int Size
        {
            get { return plf.Size(); }
        }

    }

    public class VendorsManagerAdapter : VendorsInfo, ItemTypeInfo
    {
        private VendorsManager vm;

        /** 
         * List of String, where each is the name of a service 
         * to be used for display.  A single service may have more
         * than one service string in the spacetime data model.
         * For example, "classification" and "classificationPref"
         * are united here as "classification" only to avoid 
         * duplicate options during elicitation.
         */
        public ArrayList services = new ArrayList();

        public VendorsManagerAdapter(SpaceTimeDataAdapter dAdapt)
        {
            vm = dAdapt.GetVendorsManager();
            // Keeps property ids whose category is "service" or "combined", unless the id ends in
            // "Pref" or "Weight". For example, "classification" (service) is kept,
            // "classificationPref" (service) is dropped, and an id with any other category is
            // dropped. Ids are added without a duplicate check.
            for (int i = 0; i < dAdapt.PdefCount(); i++)
            {
                SpaceTimeNodePropertyDef pDef = dAdapt.PdefAt(i);
                if (pDef.ServiceCategory == null) continue;
                var cat = pDef.ServiceCategory;
                string name = pDef.Id;
                bool isService = false;
                if (cat.Equals("service")) isService = true;
                if (cat.Equals("combined")) isService = true;
                if (name.EndsWith("Pref")) isService = false;
                if (name.EndsWith("Weight")) isService = false;
                if (isService) Services.Add(pDef.Id);
            }

            CertainPlf costFunc = vm.GetCostFunction();
            // The field initializer "0" runs before this constructor body, so this stored string
            // replaces it.
            startingCost = dAdapt.GetNodeById("grass").GetProperty("totalInitialCost").MoneyValue.ToString();
            Double costWeight = vm.GetCostFunctionWeight();
        }

        public SpaceTime.DataModel.VendorOrders.ItemTypeInfo ItemsHierarchy
        {
            get
            {
                return ((VendorsManagerImpl)vm).ItemsHierarchy;
            }
        }

        public ArrayList Services
        {
            get { return services; }
        }

        private String startingCost = "0";

        public ResourceFunctionInfo[] ResourceFunctions
        {
            get
            {
                // Builds a new array of new adapters on every get, sized by the manager's current
                // function count.
                var result = new ResourceFunctionInfo[vm.ResourceFunctionCount()];
                for (int i = 0; i < vm.ResourceFunctionCount(); i++)
                    result[i] =
                            new ResourceFunctionAdapter(vm.ResourceFunctionAt(i));
                return result;
            }
        }

        public void addVendor(String newVendorName)
        {
            String id = ((VendorsManagerImpl)vm).AddVendor(null, newVendorName, new String[0], new String[0]);
        }

        public CertainPlfInfo CostFunction
        {
            get
            {
                return new CertainPlfAdapter(vm.GetCostFunction());
            }
        }

        public Double CostFunctionWeight
        {
            get { return vm.GetCostFunctionWeight(); }
        }

        public String[] getItemsForService(String serviceName)
        {
            return vm.GetItemsForService(serviceName);
        }

        public String[] getResourceItemIds()
        {
            return vm.GetAllResourceItemIds();
        }

        public String[] getVendorIds()
        {
            return vm.GetAllVendorIds();
        }

        public ResourceItemInfo getResourceItem(String itemName)
        {
            ResourceItem item = vm.GetResourceItem(itemName);
            if (item == null) return null;
            return new ResourceItemAdapter(item);
        }

        public Vendor getSTVendor(String vendorName)
        {
            Vendor vendor = vm.GetVendor(vendorName);
            // Falls back to a lookup by stripped name when the exact name finds no vendor.
            if (vendor == null) vendor = vm.GetVendorByStrippedName(vendorName);
            if (vendor == null) return null;
            return vendor;
        }

        public VendorInfo getVendor(String vendorName)
        {
            Vendor vendor = getSTVendor(vendorName);
            if (vendor == null) return null;

            return new VendorAdapter(vendor);
        }

        public bool hasCompleteVendorList()
        {
            return vm.IsVendorListComplete();
        }

        public double getLowestCost(string itemName)
        {
            // The manager's precomputed lowest cost is used when present. Otherwise every vendor's
            // cost string is scanned: non-numeric values such as "unknown" raise FormatException
            // and are skipped, and any other exception is only logged. For costs "12", "unknown"
            // and "9" the result is 9; with no numeric cost the result is NaN.
            var minCost = vm.GetLowestCost(itemName);
            if (minCost != null) return double.Parse(minCost);

            double minCost2 = double.PositiveInfinity;

            foreach (string vendorId in getVendorIds())
            {
                var cost = getCost(vendorId, itemName);
                try { minCost2 = Math.Min(minCost2, double.Parse(cost)); }
                catch (FormatException) { }
                catch (Exception ex) { Console.Error.WriteLine("PROB: " + ex); }
            }

            if (minCost2 < double.PositiveInfinity) return minCost2;
            return double.NaN;

        }

        public String getCost(String vendorName, String itemName)
        {
            return vm.GetCost(vendorName, itemName);
        }

        /***
         * Sets the cost data in the appropriate vendors.ord file.
         */
        public void setCost(String vendorName, String itemName, String cost)
        {
            // vendorName must resolve through getSTVendor, including the stripped-name fallback; a
            // null result makes the next call fail.
            var v = (VendorImpl)getSTVendor(vendorName);
            v.SetItemCost(itemName, cost);
        }

        public string StartingCost
        {
            get { return startingCost; }
        }

        /// <summary>
        /// Same string as StartingCost, exposed under a second name.
        /// </summary>
        public string TotalInitialCost
        {
            get { return this.StartingCost; }
        }

        public string RootItemType
        {
            // Each hierarchy call goes through ItemsHierarchy, which casts the manager to
            // VendorsManagerImpl every time.
            get { return ItemsHierarchy.RootItemType; }
        }

        public string getParentType(string childType)
        {
            return ItemsHierarchy.getParentType(childType);
        }

        public string[] getChildTypes(string parentType)
        {
            return ItemsHierarchy.getChildTypes(parentType);
        }

        public YesNoMaybeSometimesUnknown supportsService(string itemType,
                string serviceType)
        {
            ServiceSupport supports = ItemsHierarchy.supportsService(itemType, serviceType);
            // Converts between the two enums by member name, ignoring case. Every ServiceSupport
            // name returned must also exist in YesNoMaybeSometimesUnknown, or Enum.Parse throws
            // ArgumentException.
            return (YesNoMaybeSometimesUnknown)Enum.Parse(typeof(YesNoMaybeSometimesUnknown),
                    supports.ToString(), true);
        }

        public void supportsService(string itemType, string serviceType, YesNoMaybeSometimesUnknown val)
        {
            // The reverse conversion has the same rule: the given value's name must exist in
            // ServiceSupport.
            var internalVal = (ServiceSupport)Enum.Parse(typeof(ServiceSupport),
                    val.ToString(), true);
            ItemsHierarchy.supportsService(itemType, serviceType, internalVal);
            // The answer is saved with the next backup, as the other answers are.
            ((VendorsManagerImpl)vm).NotifyChange();

            // Only Yes propagates. The recursive call records the answer on each descendant type,
            // with its own change notification. For example, if type A has children B (no
            // children) and C (child D), then B and D get the service added to their resource
            // items.
            if (val == YesNoMaybeSometimesUnknown.Yes)
            {
                var childTypes = getChildTypes(itemType);
                if (childTypes.Length == 0)
                {
                    // An item type with no child types is looked up as a resource item id, so leaf
                    // type names must match existing resource items or riInfo is null.
                    var riInfo = getResourceItem(itemType);
                    riInfo.addService(serviceType);
                }
                else
                {
                    foreach (string childType in childTypes)
                        supportsService(childType, serviceType, val);
                }
            }
        }
    } /* class VendorsManagerAdapter */
}
