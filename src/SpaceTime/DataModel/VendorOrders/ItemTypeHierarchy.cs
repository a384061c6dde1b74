using System;
using System.Collections;

namespace SpaceTime.DataModel.VendorOrders {
	/// <summary>
	/// Summary description for ItemTypeHierarchy.
	/// </summary>
	public class ItemTypeHierarchy : ItemTypeInfo {
	public string rootType;
	public string RootItemType { 
	    get {
	        return this.rootType;
	        }
        }

	public string getParentType(string childType)
		{
		return (string)this.hierarchy[childType];
		}

	/// <summary>
	/// Results are cached and the cache is never cleared, so parents added later do not show in a
	/// cached child list.
	/// </summary>
	public string[] getChildTypes(string parentType)
		{
		if(childrenCache.ContainsKey(parentType)) {
		    string[] res = (string[])childrenCache[parentType];
		    return res;
		    } else {
		ArrayList resAL = new ArrayList();
		foreach(string s in hierarchy.Keys)
			{
			// Throws when a key maps to a null parent.
			string val = hierarchy[s].ToString();
			if(val.Equals(parentType)) {
				resAL.Add(s);
				}
			}
		string[] res = new string[resAL.Count];
		resAL.CopyTo(res);
		childrenCache.Add(parentType, res);
		return res;
		    }
		}

	//HashTable that maps each item type to its parent item type
	public Hashtable hierarchy = new Hashtable();
	public Hashtable childrenCache = new Hashtable();


	//Hashtable that  each element is used to record
	//the support status of a specific service for a specific
	//item type
	public Hashtable services = new Hashtable();

	//keep all the services
	public ArrayList allServices = new ArrayList();

	/// <summary>
	/// Also records serviceType in allServices, so plain lookups grow that list too.
	/// </summary>
	private string getKey(string itemType,
					      string serviceType)
		{
		if(!allServices.Contains(serviceType))
			{
			allServices.Add(serviceType);
			}
		string res = itemType + "_"+serviceType;
	    return res;
		}

    /// <summary>
    /// Walks up past Maybe ancestors. Sometimes, or reaching the root, gives Maybe. Recursion may
    /// query the same keys again. An unknown type, or a chain that ends before the root, gives
    /// Maybe.
    /// </summary>
    public ServiceSupport supportsService(string itemType,
									  string serviceType) 
		{

		string key = getKey(itemType, serviceType);
		if(services.ContainsKey(key)) {
		    ServiceSupport res = (ServiceSupport)services[getKey(itemType, serviceType)];
		    return res;
		    }
		//we need to query the hierarchy further
		if(!itemType.Equals(RootItemType)) {
		    //not a root node, continue to supports service
		    string parentType = this.getParentType(itemType);
		    // Each step calls supportsService again, which repeats the whole ancestor walk.
		    while(parentType != null && (!parentType.Equals(RootItemType)) &&
			    ((this.supportsService(parentType, serviceType)) == ServiceSupport.Maybe)) {
			    parentType = this.getParentType(parentType);
			    }
		    // The chain ended without reaching the root: no information.
		    if(parentType == null) return ServiceSupport.Maybe;
		    ServiceSupport supports = supportsService(parentType, serviceType);
		    if(!parentType.Equals(RootItemType) && 
			    (supports!= ServiceSupport.Maybe) && 
			    (supports!=ServiceSupport.Sometimes)) {

			    return supports;
			    } else {
			    //it reaches the root but cannot find any information
			    return ServiceSupport.Maybe;
			    }

		    } else  {
		    return ServiceSupport.Maybe;
		    }
		}

	//add new service support into the hash talbe services
    public void supportsService(string itemType,
                              string serviceType,
							  ServiceSupport val) 
		{
		string key = getKey(itemType, serviceType);
			services[key] = val;
		}

	}
}
