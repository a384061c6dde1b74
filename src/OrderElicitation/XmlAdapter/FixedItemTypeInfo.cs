/*
 * Answers item-type questions over a fixed catalogue parsed from the two static XML strings: a
 * hierarchy of abstract item types linked by isa attributes, and a list of concrete items that
 * hang under those types. Parent and child lookups run XPath queries against the two parsed roots,
 * with parent results memoized. supportsService combines three sources: the services a vendor
 * resource item lists, servicePred values inherited down the hierarchy, and, when those give
 * Maybe, a count over every concrete leaf beneath the type. Results that get past the direct
 * vendor-item check are memoized per item type and service pair for the life of the instance.
 */
using System;
using System.Xml;
using System.Collections;

namespace OrderElicitation.XmlAdapter
{
  public class FixedItemTypeInfo : ItemTypeInfo
  {
    /// <summary>
    /// Root of the parsed hierarchy string; each itemType element carries its id and optional isa
    /// as attributes.
    /// </summary>
    private XmlElement itemTypeHierEl;
    /// <summary>
    /// Root of the parsed item list; here the id is a child element while isa stays an attribute,
    /// so queries on the two roots differ in shape.
    /// </summary>
    private XmlElement itemsEl;
    /// <summary>
    /// Source of vendor resource items, looked up by item id; a null result means no vendor carries
    /// that id.
    /// </summary>
    private VendorsInfo vi;
    /// <summary>
    /// Child id to parent id, filled by getParentType; a missing key reads back as null, which the
    /// lookup treats as not yet cached.
    /// </summary>
    private Hashtable parentCache = new Hashtable();
    /// <summary>
    /// Keys from getSvcPredKey to the answer supportsService computed; never cleared, so a cached
    /// answer is reused for the rest of the instance's life.
    /// </summary>
    private Hashtable svcPredCache = new Hashtable();
    
    /// <summary>
    /// Each string gets its own XmlDocument, so hierarchy queries and item queries never see each
    /// other's nodes. The static strings are read only here; assigning new text to them later does
    /// not affect an existing instance.
    /// </summary>
    public FixedItemTypeInfo(VendorsInfo vi)
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(hierStr);
      itemTypeHierEl = doc.DocumentElement;
      doc = new XmlDocument();
      doc.LoadXml(itemsStr);
      itemsEl = doc.DocumentElement;
      this.vi = vi;
    }
    
    /// <summary>
    /// Copies the item's services into a list so Contains can test membership. An item no vendor
    /// carries (null) offers none.
    /// </summary>
    private ArrayList getServicesForItem(ResourceItemInfo ri)
    {
      ArrayList result = new ArrayList();
      for (int i=0; ri != null && i < ri.ServicesCount; i++)
        result.Add(ri.serviceAt(i));
      return result;
    }
    
    public string RootItemType 
    {
      get
      {
        // Matches an itemType whose isa is absent or empty, which in hierStr is only 'item'.
        // SelectSingleNode takes the first match in document order, and the query reruns on every
        // access, including once per level of getServicePredsForItemType.
        string rootXPath = ".//itemType[not(@isa != '')]/@id";
        return itemTypeHierEl.SelectSingleNode(rootXPath).InnerText;
      }
    }
    
    public string getParentType(string childType)
    {
      // Stored parents are never null, because both lookup branches below only store InnerText of
      // a node they found.
      string foundParent = (string)parentCache[childType];
      if (foundParent != null)
        return foundParent;

      string parentType = null;
      // Abstract types are searched first, by their id attribute, then concrete items, by their id
      // child. Example: 'laptop' finds isa 'computer' in the hierarchy; 'pcLaptop' has no
      // itemType, so the item list gives 'laptop'. The root 'item' has no isa and is not in the
      // item list, so asking for its parent reaches InnerText on null; callers must stop at the
      // root, as getServicePredsForItemType does.
      string xpath = ".//itemType[@id='" + childType + "']/@isa";
      XmlNode n = itemTypeHierEl.SelectSingleNode(xpath);
      if (n != null)
        parentType = n.InnerText;
      else 
      {
        string xpath2 = ".//item[id='" + childType + "']/@isa";
        parentType = itemsEl.SelectSingleNode(xpath2).InnerText;
      }
      // Cached after the first lookup, so later calls for the same child skip both XPath queries.
      parentCache[childType] = parentType;
      return parentType;
    }

    /// <summary>
    /// Returns direct children only: first the item types whose isa names parentType, then the
    /// concrete items under it, each group in document order. Example: 'laptop' gives pcLaptop and
    /// appleLaptop; 'avItem' gives its 6 subtypes followed by its 7 direct items, 13 entries. A
    /// concrete item id has no children and yields an empty array, which is how the leaf walk in
    /// supportsService recognises a leaf.
    /// </summary>
    public string[] getChildTypes(string parentType)
    {
      string xpath = ".//itemType[@isa='" + parentType + "']/@id";
      XmlNodeList ctNodes = itemTypeHierEl.SelectNodes(xpath);
      string xpath2 = ".//item[@isa='" + parentType + "']/id";
      XmlNodeList cNodes = itemsEl.SelectNodes(xpath2);
      string[] result = new string[ctNodes.Count + cNodes.Count];
      int j;
      for (j=0; j < ctNodes.Count; j++)
        result[j] = ctNodes.Item(j).InnerText;
      // j now equals ctNodes.Count, so the items fill the slots after the subtypes.
      for (int i=0; i < cNodes.Count; i++)
        result[j+i] = cNodes.Item(i).InnerText;
      return result;
    }

    /// <summary>
    /// Joins the pair with a slash so each item type and service pair has one cache entry; 'laptop'
    /// and 'x' give 'laptop/x'.
    /// </summary>
    private string getSvcPredKey(string itemType, string serviceType)
    {
      return itemType + "/" + serviceType;
    }

    /// <summary>
    /// Resolves in stages, stopping at the first that settles: the cache; a concrete item's own
    /// vendor service list, which can only confirm with Yes; servicePred values inherited down the
    /// hierarchy; and, when those yield Maybe, a count over the leaves under itemType. No itemType
    /// in hierStr has servicePred children, so with this data every uncached query the vendor list
    /// does not confirm ends in the leaf count.
    /// </summary>
    public YesNoMaybeSometimesUnknown supportsService(string itemType, 
						      string serviceType)
    {
      string key = getSvcPredKey(itemType, serviceType);
      // ContainsKey is used because the values are boxed enums, and casting a missing entry's null
      // to the enum would throw.
      if (svcPredCache.ContainsKey(key))
          return (YesNoMaybeSometimesUnknown)svcPredCache[key];

      // type stays equal to itemType when no vendor carries it, so predicates are then read for
      // itemType itself.
      string type = itemType;
      // A non-null item means itemType is a concrete item that some vendor carries.
      ResourceItemInfo ri = vi.getResourceItem(itemType);
      if (ri != null) 
      {
        ArrayList services = getServicesForItem(ri);
        // This Yes returns before the cache write below, so repeating the same query repeats the
        // vendor lookup.
        if (services.Contains(serviceType)) {
	  return YesNoMaybeSometimesUnknown.Yes;
	}
        // Predicates are kept on item types, not on items, so a concrete item takes them from its
        // parent type.
        type = getParentType(itemType);
      } 

      // Returns a fresh table built from the root down, so reading it touches no shared state.
      Hashtable svcPreds = getServicePredsForItemType(type);
      YesNoMaybeSometimesUnknown answer;
      // A service with no predicate anywhere on the path is treated like an explicit Maybe and
      // sent to the leaf count.
      if (svcPreds.Contains(serviceType))
          answer = (YesNoMaybeSometimesUnknown)svcPreds[serviceType];
      else 
          answer = YesNoMaybeSometimesUnknown.Maybe;

      // answer is Maybe: we need to calculate something 
      // --> do more work

      if (answer == YesNoMaybeSometimesUnknown.Maybe) 
      {
        // Breadth walk: a node with children is replaced by them, and i stays put so the first
        // child is checked next. Leaves advance i and count as yeas or nays. Example: 'laptop'
        // expands to pcLaptop and appleLaptop; if only one has the service, the result is
        // Sometimes.
        int yeas = 0, nays = 0;
        ArrayList leaves = new ArrayList();
        // The walk starts at itemType itself, not at the parent type used for predicates, so a
        // concrete item is its own single leaf; one the vendor check above did not confirm counts
        // one nay and ends as No.
        leaves.Add(itemType);
        for (int i=0; i < leaves.Count; )
        {
          string leaf = (string)leaves[i];
          string[] childTypes = getChildTypes(leaf);
          if (childTypes.Length > 0) 
          {
            // After RemoveAt, leaves[i] holds whatever followed the removed entry, and the
            // children appended at the end are reached later, giving breadth-first order.
            leaves.RemoveAt(i);
            leaves.AddRange(childTypes);
          } else {
            // A leaf without a resource item from the vendors offers no service and counts as a nay.
            ri = vi.getResourceItem(leaf);
            ArrayList services = getServicesForItem(ri);
            if (services.Contains(serviceType))
              yeas++;
            else
              nays++;
            // Only leaves advance i; the loop ends once every entry left in the list is a counted
            // leaf.
            i++;
          }
        }
        
        // Any walk that ends has counted at least one leaf, so one of the branches below always
        // replaces Maybe. Example: for 'projector' with the service on two of its four items, yeas
        // 2 and nays 2 give Sometimes; with it on all four, Yes.
        bool someYeas = yeas > 0;
        bool someNays = nays > 0;
        
        if (someYeas && someNays)
          answer = YesNoMaybeSometimesUnknown.Sometimes;
        else if (someYeas) 
          answer = YesNoMaybeSometimesUnknown.Yes;
        else if (someNays) 
          answer = YesNoMaybeSometimesUnknown.No;

      } // if (answer == maybe)
      // Every answer from the predicate table or the walk is cached here, whatever its value.
      svcPredCache[key] = answer;

      return answer;
    } // supportsService()

    public void supportsService(string itemType, string serviceType, 
				YesNoMaybeSometimesUnknown val)
    {
    }

    /// <summary>
    /// Builds the effective predicate table for itemType by recursing to the root and applying each
    /// level's servicePred overrides on the way back down. Each call returns a new table, since the
    /// root case creates one and each level changes only what its own recursive call returned.
    /// Nothing is cached, so every call reruns the XPath queries for each ancestor.
    /// </summary>
    private Hashtable getServicePredsForItemType(string itemType)
    {
      // Base case: the root has no isa, so recursing past it would reach the null lookup in
      // getParentType. The root's own servicePred elements are never read.
      if (itemType.Equals(RootItemType))
        return new Hashtable();
      string xpath = ".//itemType[@id='" + itemType + "']/servicePred";
      XmlNodeList oneTypeSps = itemTypeHierEl.SelectNodes(xpath);
      // Recursion depth is the type's distance from the root; 'laptop' recurses through computer
      // and avItem to item.
      Hashtable inherited = getServicePredsForItemType(getParentType(itemType));

      // result should not include an element "sometimes"; the keys are copied, as the loop sets
      // values
      foreach(string serviceName in new ArrayList(inherited.Keys))
        {
          // Example: if avItem says Sometimes for a service, computer inherits Maybe, so a laptop
          // query falls to the leaf count; a type's own Sometimes, set in the loop below, still
          // holds for that type itself.
          if ((YesNoMaybeSometimesUnknown)inherited[serviceName] == YesNoMaybeSometimesUnknown.Sometimes)
            inherited[serviceName] = YesNoMaybeSometimesUnknown.Maybe;
        }
      // see what is overridden at our level of the hierarchy
      for (int i=0; i < oneTypeSps.Count; i++)
      {
        XmlElement el = (XmlElement)oneTypeSps.Item(i);
        string serviceName = el.GetAttribute("serviceName");
        string ynmsu = el.InnerText;
        // Parsing ignores case, so text 'yes' gives Yes; text that names no enum member makes
        // Enum.Parse throw ArgumentException.
        YesNoMaybeSometimesUnknown val = 
          (YesNoMaybeSometimesUnknown)
          Enum.Parse(typeof(YesNoMaybeSometimesUnknown), ynmsu, true);
        // Overwrites any inherited value; if one level lists the same service twice, the later
        // element wins.
        inherited[serviceName] = val;
      } // for (int i

      return inherited;
    } // getServicePredsForItemType()


    /// <summary>
    /// Abstract item types: the single root 'item' has no isa, and every other type names its
    /// parent in isa. No itemType here has servicePred children, so getServicePredsForItemType
    /// returns empty tables for this data.
    /// </summary>
    public static string hierStr =
"\r\n" +
"  <itemTypeHierarchy>\r\n" +
"    <itemType id='item'/>\r\n" +
"    <itemType id='foodItem' isa='item'/>\r\n" +
"    <itemType id='meal' isa='foodItem'/>\r\n" +
"    <itemType id='breakfast' isa='meal'/>\r\n" +
"    <itemType id='lunch' isa='meal'/>\r\n" +
"    <itemType id='dinner' isa='meal'/>\r\n" +
"    <itemType id='snack' isa='foodItem'/>\r\n" +
"    <itemType id='floralItem' isa='item'/>\r\n" +
"    <itemType id='vase' isa='floralItem'/>\r\n" +
"    <itemType id='crystalVase' isa='vase'/>\r\n" +
"    <itemType id='plainVase' isa='vase'/>\r\n" +
"    <itemType id='decorativePlant' isa='floralItem'/>\r\n" +
"    <itemType id='centerpiece' isa='floralItem'/>\r\n" +
"    <itemType id='guard' isa='item'/>\r\n" +
"    <itemType id='avItem' isa='item'/>\r\n" +
"    <itemType id='microphone' isa='avItem'/>\r\n" +
"    <itemType id='projector' isa='avItem'/>\r\n" +
"    <itemType id='computer' isa='avItem'/>\r\n" +
"    <itemType id='laptop' isa='computer'/>\r\n" +
"    <itemType id='telecomItem' isa='avItem'/>\r\n" +
"    <itemType id='videoPlayer' isa='avItem'/>\r\n" +
"    <itemType id='audioPlayer' isa='avItem'/>\r\n" +
"  </itemTypeHierarchy>\r\n";
    /// <summary>
    /// Concrete items, each with its id as a child element and its item type in isa; these ids are
    /// the leaves of the supportsService walk and the keys passed to the vendor lookup. Some sit
    /// directly under non-leaf types, such as the pizzaParty entries under foodItem, so a walk from
    /// foodItem counts them alongside the meal and snack leaves.
    /// </summary>
    public static string itemsStr =
"\r\n" +
"<itemsList>\r\n" + 
"  <item isa='audioPlayer'><id>cdPlayer</id></item>\r\n" + 
"  <item isa='videoPlayer'><id>tvVCRDVD</id></item>\r\n" + 
"  <item isa='videoPlayer'><id>TV</id></item>\r\n" + 
"  <item isa='avItem'><id>flipCharts</id></item>\r\n" + 
"  <item isa='avItem'><id>easel</id></item>\r\n" + 
"  <item isa='telecomItem'><id>phones</id></item>\r\n" + 
"  <item isa='telecomItem'><id>faxMachine</id></item>\r\n" + 
"  <item isa='avItem'><id>computerConnection</id></item>\r\n" + 
"  <item isa='microphone'><id>wirelessMic</id></item>\r\n" + 
"  <item isa='microphone'><id>lavalierMic</id></item>\r\n" + 
"  <item isa='microphone'><id>podiumMic</id></item>\r\n" + 
"  <item isa='microphone'><id>panelMic</id></item>\r\n" + 
"  <item isa='avItem'><id>podium</id></item>\r\n" + 
"  <item isa='avItem'><id>lecturn</id></item>\r\n" + 
"  <item isa='avItem'><id>videoTaping</id></item>\r\n" + 
"  <item isa='avItem'><id>laserPointer</id></item>\r\n" + 
"  <item isa='projector'><id>videoProjector</id></item>\r\n" +
"  <item isa='projector'><id>computerProjector</id></item>\r\n" +
"  <item isa='projector'><id>slideProjector</id></item>\r\n" +
"  <item isa='projector'><id>overheadProjector</id></item>\r\n" +
"  <item isa='laptop'><id>pcLaptop</id></item>\r\n" +
"  <item isa='laptop'><id>appleLaptop</id></item>\r\n" +
"  <item isa='breakfast'><id>smallBuffetBreakfastAtkins</id></item>\r\n" +
"  <item isa='breakfast'><id>smallBuffetBreakfastKosher</id></item>\r\n" +
"  <item isa='breakfast'><id>smallBuffetBreakfastRegular</id></item>\r\n" +
"  <item isa='breakfast'><id>smallBuffetBreakfastVegetarian</id></item>\r\n" +
"  <item isa='breakfast'><id>smallBuffetBreakfastVegan</id></item>\r\n" +
"  <item isa='breakfast'><id>largeBuffetBreakfastAtkins</id></item>\r\n" +
"  <item isa='breakfast'><id>largeBuffetBreakfastKosher</id></item>\r\n" +
"  <item isa='breakfast'><id>largeBuffetBreakfastRegular</id></item>\r\n" +
"  <item isa='breakfast'><id>largeBuffetBreakfastVegetarian</id></item>\r\n" +
"  <item isa='breakfast'><id>largeBuffetBreakfastVegan</id></item>\r\n" +
"  <item isa='breakfast'><id>continentalAtkins</id></item>\r\n" +
"  <item isa='breakfast'><id>continentalKosher</id></item>\r\n" +
"  <item isa='breakfast'><id>continentalRegular</id></item>\r\n" +
"  <item isa='breakfast'><id>continentalVegetarian</id></item>\r\n" +
"  <item isa='breakfast'><id>continentalVegan</id></item>\r\n" +
"  <item isa='lunch'><id>smallBuffetLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>smallBuffetLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>smallBuffetLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>smallBuffetLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>smallBuffetLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>largeBuffetLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>largeBuffetLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>largeBuffetLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>largeBuffetLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>largeBuffetLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>soupSandwichAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>soupSandwichKosher</id></item>\r\n" +
"  <item isa='lunch'><id>soupSandwichRegular</id></item>\r\n" +
"  <item isa='lunch'><id>soupSandwichVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>soupSandwichVegan</id></item>\r\n" +
"  <item isa='lunch'><id>boxLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>boxLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>boxLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>boxLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>boxLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>lightBanquetLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>lightBanquetLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>lightBanquetLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>lightBanquetLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>lightBanquetLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchAtkins</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchKosher</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchRegular</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchVegetarian</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchVegan</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchAtkinsAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchKosherAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchRegularAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchVegetarianAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>mediumBanquetLunchVeganAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchAtkinsAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchKosherAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchRegularAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchVegetarianAlcohol</id></item>\r\n" +
"  <item isa='lunch'><id>fancyBanquetLunchVeganAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>receptionAtkins</id></item>\r\n" +
"  <item isa='dinner'><id>receptionKosher</id></item>\r\n" +
"  <item isa='dinner'><id>receptionRegular</id></item>\r\n" +
"  <item isa='dinner'><id>receptionVegetarian</id></item>\r\n" +
"  <item isa='dinner'><id>receptionVegan</id></item>\r\n" +
"  <item isa='dinner'><id>lightBanquetDinnerAtkins</id></item>\r\n" +
"  <item isa='dinner'><id>lightBanquetDinnerKosher</id></item>\r\n" +
"  <item isa='dinner'><id>lightBanquetDinnerRegular</id></item>\r\n" +
"  <item isa='dinner'><id>lightBanquetDinnerVegetarian</id></item>\r\n" +
"  <item isa='dinner'><id>lightBanquetDinnerVegan</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerAtkins</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerKosher</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerRegular</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerVegetarian</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerVegan</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerAtkins</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerKosher</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerRegular</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerVegetarian</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerVegan</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerAtkinsAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerKosherAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerRegularAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerVegetarianAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>mediumBanquetDinnerVeganAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerAtkinsAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerKosherAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerRegularAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerVegetarianAlcohol</id></item>\r\n" +
"  <item isa='dinner'><id>fancyBanquetDinnerVeganAlcohol</id></item>\r\n" +
"  <item isa='snack'><id>cheeseFruitAtkins</id></item>\r\n" +
"  <item isa='snack'><id>cheeseFruitKosher</id></item>\r\n" +
"  <item isa='snack'><id>cheeseFruitRegular</id></item>\r\n" +
"  <item isa='snack'><id>cheeseFruitVegetarian</id></item>\r\n" +
"  <item isa='snack'><id>cheeseFruitVegan</id></item>\r\n" +
"  <item isa='foodItem'><id>pizzaPartyAtkins</id></item>\r\n" +
"  <item isa='foodItem'><id>pizzaPartyKosher</id></item>\r\n" +
"  <item isa='foodItem'><id>pizzaPartyRegular</id></item>\r\n" +
"  <item isa='foodItem'><id>pizzaPartyVegetarian</id></item>\r\n" +
"  <item isa='foodItem'><id>pizzaPartyVegan</id></item>\r\n" +
"  <item isa='snack'><id>giftBasketAtkins</id></item>\r\n" +
"  <item isa='snack'><id>giftBasketKosher</id></item>\r\n" +
"  <item isa='snack'><id>giftBasketRegular</id></item>\r\n" +
"  <item isa='snack'><id>giftBasketVegetarian</id></item>\r\n" +
"  <item isa='snack'><id>giftBasketVegan</id></item>\r\n" +
"  <item isa='snack'><id>drinksPastryAtkins</id></item>\r\n" +
"  <item isa='snack'><id>drinksPastryKosher</id></item>\r\n" +
"  <item isa='snack'><id>drinksPastryRegular</id></item>\r\n" +
"  <item isa='snack'><id>drinksPastryVegetarian</id></item>\r\n" +
"  <item isa='snack'><id>drinksPastryVegan</id></item>\r\n" +
"  <item isa='plainVase'><id>plainVaseSmall</id></item>\r\n" +
"  <item isa='plainVase'><id>plainVaseMedium</id></item>\r\n" +
"  <item isa='plainVase'><id>plainVaseLarge</id></item>\r\n" +
"  <item isa='crystalVase'><id>crystalVaseSmall</id></item>\r\n" +
"  <item isa='crystalVase'><id>crystalVaseMedium</id></item>\r\n" +
"  <item isa='crystalVase'><id>crystalVaseLarge</id></item>\r\n" +
"  <item isa='centerpiece'><id>centerpieceSmall</id></item>\r\n" +
"  <item isa='centerpiece'><id>centerpieceMedium</id></item>\r\n" +
"  <item isa='centerpiece'><id>centerpieceLarge</id></item>\r\n" +
"  <item isa='decorativePlant'><id>decorativePlantSmall</id></item>\r\n" +
"  <item isa='decorativePlant'><id>decorativePlantMedium</id></item>\r\n" +
"  <item isa='decorativePlant'><id>decorativePlantLarge</id></item>\r\n" +
"  <item isa='guard'><id>plainClothes</id></item>\r\n" +
"  <item isa='guard'><id>uniformed</id></item>\r\n" +
"</itemsList>\r\n";
  } // class
}
