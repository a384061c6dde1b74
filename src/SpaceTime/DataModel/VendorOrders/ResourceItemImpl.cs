/*
 * A serializable ResourceItem holding an id, a name, a cost type and an array of service names.
 * The constructor copies the given ArrayList into a new array, so later changes to the list do not
 * reach the item.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel.VendorOrders
{
  [Serializable]
  public class ResourceItemImpl : ResourceItem
  {

    public ResourceItemImpl() {
    }
    
    public ResourceItemImpl(String id, String name, int costType, ArrayList services) {
      m__id = id;
      m__name = name;
      m__costType = costType;

      // Every element of services must be a String, or the copy into the String array fails.
      m__services = new String[services.Count];
      services.CopyTo(m__services, 0);
    }

    public override string Id
    {
      get
      {
        return m__id;
      }
    }

    public override string Name
    {
      get
      {
        return m__name;
      }
    }

    public override int CostType
    {
      get
      {
        return m__costType;
      }
    }

    public override int ServicesCount()
    {
      return m__services.Length;
    }

    public override string ServiceAt(int index)
    {
      return m__services[index];
    }

    internal bool SupportsService(String service)
    {
      for (int i = 0; i < m__services.Length; i++) {
        // The match is exact and case-sensitive.
        if (m__services[i].Equals(service)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Grows the array by one and appends, so duplicates are kept; for example, two services become
    /// three, with the new one at index 2.
    /// </summary>
    public void addService (String newService) {
      String[] tmp = m__services;
      m__services = new String[tmp.Length + 1];      
      Array.Copy(tmp, m__services, tmp.Length);      
      m__services[tmp.Length] = newService;
    }

  }
}
