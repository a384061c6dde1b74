/*
 * Adapts XML vendor, item and resource-function data to the VendorsInfo and ItemTypeInfo
 * interfaces. Data comes either from parsed elements or from two files, and both routes pass
 * through init, which stores the elements, builds the cost curve and creates the FixedItemTypeInfo
 * that every item-type call is forwarded to. Lookups run XPath queries on the stored elements, and
 * vendor elements, item elements, resource items and cost strings are memoised in hashtables keyed
 * by the requested name. Main wires an instance into a collator of two elicitors and writes a
 * first question file.
 */
using System;
using System.Collections;
using System.Xml;
using OrderElicitation;

namespace OrderElicitation.XmlAdapter {
	/**
	 * This file reads in a series of "Vendor" structs containing vendors, items and resource functions.
	 */
	public class Vendors: VendorsInfo, ItemTypeInfo {
		/// <summary>
		/// When true, init adds a thousand points to the cost curve; while false the curve holds
		/// only (0,0).
		/// </summary>
		private static bool useDecreasingCostHappiness = false;

		/** An element acting as root of several <vendor> elements, each one specifying a vendor. */
		private XmlElement vendorsEl;
		/** An element acting as root of several <item> elements, each one specifying an item. */
		private XmlElement itemsEl;
		/// <summary>
		/// Receives every ItemTypeInfo call made on this object.
		/// </summary>
		private ItemTypeInfo iti;
		/** An element of form <function> representing a resource function. */
		private XmlElement rf;
		private CertainPlfInfo costFn;

		/** List of services. */
		public System.Collections.ArrayList Services {
			get { return services; }
		}

		/// <summary>
		/// The same instance the Services property returns, so a change made through either is seen
		/// by both; nothing in this class adds to it.
		/// </summary>
		public System.Collections.ArrayList  services = new System.Collections.ArrayList();
		/// <summary>
		/// Returned by TotalInitialCost and not reassigned in this class.
		/// </summary>
		private String totalInitialCost = "0";
		/// <summary>
		/// Element caches for getItemEl and getVendorEl; a failed lookup stores null, which the
		/// next call treats as a miss and queries again.
		/// </summary>
		private Hashtable itemElts = new Hashtable();
		private Hashtable vendorElts = new Hashtable();
		/// <summary>
		/// One ResourceItem per item id, so getResourceItem returns the same instance on repeated
		/// calls.
		/// </summary>
		private Hashtable items = new Hashtable();
		/// <summary>
		/// Cost strings keyed by getCostKey; a missing item is stored as "unknown" and served from
		/// here afterwards.
		/// </summary>
		private Hashtable costs = new Hashtable();
		
		/// <summary>
		/// Uses the given elements in place, so addVendor changes the caller's document.
		/// </summary>
		public Vendors(XmlElement vendorsEl, XmlElement itemsEl, XmlElement itemTypeHierEl, XmlElement rf) {
			init(vendorsEl, itemsEl, itemTypeHierEl, rf);
		}
		
		/// <summary>
		/// An XPath below that finds nothing leaves its element null.
		/// </summary>
		public Vendors(String vendorFileName, String rfFileName) {
            XmlDocument vendorsAndItemsD = new XmlDocument();
            vendorsAndItemsD.Load(vendorFileName); // vendorFileName contains 
            // <vendorsAndItems><itemTypeHierarchy></itemTypeHierarchy><vendorsList></vendorsList><itemsList></itemsList></vendorsAndItems>
            String xpath_str = "/vendorsAndItems/vendorsList";
            XmlElement vendorsEl = (XmlElement)vendorsAndItemsD.SelectSingleNode(xpath_str);
            xpath_str = "/vendorsAndItems/itemsList";
            XmlElement itemsEl = (XmlElement)vendorsAndItemsD.SelectSingleNode(xpath_str);
            xpath_str = "/vendorsAndItems/itemTypeHierarchy";
            XmlElement itemTypeHierEl = (XmlElement)vendorsAndItemsD.SelectSingleNode(xpath_str);
            XmlDocument rfD = new XmlDocument();
            XmlElement rfEl = null;
            // A null or empty rfFileName skips loading and leaves rf null.
            if (rfFileName != null && !rfFileName.Equals("")) {
	            rfD.Load(rfFileName); // rfD contains <root><function/><function/></root>
	            rfEl = rfD.DocumentElement;
            }
			init(vendorsEl, itemsEl, itemTypeHierEl, rfEl);
        }
		
		private void init(XmlElement vendorsEl, XmlElement itemsEl, XmlElement itemTypeHierEl, XmlElement rf) { 
            this.vendorsEl = vendorsEl;
	        this.itemsEl = itemsEl;
	        this.rf = rf;
	        
            // The curve always starts at (0,0). With the flag on, point i lies at x = 10000*i, y =
            // 1 - e^(-0.01*i); for i = 100 that is (1000000, about 0.632), so y climbs toward 1 as
            // x grows.
            costFn = new TransientCertainPlf();
            ((TransientCertainPlf)costFn).addPoint(0, 0);
            if (useDecreasingCostHappiness) {
	            for (int i = 0; i < 1000; i++) {
	                double dollars = i * 1.0;
	                double happiness = 1 - Math.Exp(-0.01*dollars);
	                ((TransientCertainPlf)costFn).addPoint(10000*dollars, happiness);
	            }
            }
            
            iti = new FixedItemTypeInfo(this);
        }
			
		public string TotalInitialCost {
			get { return totalInitialCost; }
		}
		
		/** Return an array of ResourceFunctions. */
		public ResourceFunctionInfo[] ResourceFunctions {
			// Collects every function element at any depth under rf and wraps each in a new
			// ResourceFunction, in document order; a fresh array is built on each read.
			get {
				String xpath = ".//function";
	            XmlNodeList nl = rf.SelectNodes(xpath);
	            ResourceFunctionInfo[] rfAr = new ResourceFunctionInfo[nl.Count];
	            for (int i = 0; i < nl.Count; i++)
	                rfAr[i] = new ResourceFunction((XmlElement) nl.Item(i));
	            return rfAr;
			}
		}

		/** Quote a value as an XPath string literal, whatever quotes it holds. */
		private static String xpathLiteral(String value) {
			// XPath 1.0 has no escape character, so a value is wrapped in whichever quote it
			// lacks; null becomes the empty literal.
			if (value == null)
				return "''";
			if (value.IndexOf('\'') < 0)
				return "'" + value + "'";
			if (value.IndexOf('"') < 0)
				return "\"" + value + "\"";
			// Holding both quote kinds, the value is split at each single quote and rejoined with
			// concat: a'b"c becomes concat('a',"'",'b"c').
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		private XmlElement getVendorEl(String vendorName) {
			// On a cache miss, every vendor's label and id children are compared by exact text;
			// when several match, the last in document order wins.
			XmlElement vendorEl = (XmlElement) vendorElts[vendorName];
			if (vendorEl != null)
				return vendorEl;
				
			XmlElement vendorEl2 = null;
			// Match either label or ID tags.
	        String xpath = ".//vendor/label|.//vendor/id";
            foreach (XmlNode node in vendorsEl.SelectNodes(xpath))
                if (node.InnerText.Equals(vendorName))
                    vendorEl2 = (XmlElement) node.ParentNode;
                    
            vendorElts[vendorName] = vendorEl2;
            return vendorEl2;
		}
		
		private XmlElement getItemEl(String itemName) {
			XmlElement itemEl = (XmlElement) itemElts[itemName];
			if (itemEl != null)
				return itemEl;
			
	        // Matches the first item, at any depth under itemsEl, whose id child equals itemName.
	        String xpath = ".//item[id=" + xpathLiteral(itemName) + "]";
	        XmlElement itemEl2 = (XmlElement) itemsEl.SelectSingleNode(xpath);
	        itemElts[itemName] = itemEl2;
			return itemEl2;
		}
		

		/// <summary>
		/// Returns null when no item element has that id; otherwise builds the ResourceItem once
		/// and caches it.
		/// </summary>
		public ResourceItemInfo getResourceItem(String itemName) {
			ResourceItemInfo ri = (ResourceItemInfo) items[itemName];
			if (ri != null)
				return ri;
			
            XmlElement itemEl = getItemEl(itemName);
            if (itemEl == null)
                return null;
                
            ResourceItemInfo ri2 = new ResourceItem(itemEl);
            items[itemName] = ri2;
            return ri2;
		}
		
		public VendorInfo getVendor(String vendorName) {
            XmlElement vendorEl = getVendorEl(vendorName);
            if (vendorEl == null)
                return null;
			// Not cached: each call wraps the element in a new Vendor.
			return new Vendor(vendorEl);
		}
		
		/// <summary>
		/// The new vendor's id and label both hold the given name, so getVendorEl finds it by
		/// either and getVendorIds lists it; a repeated name adds a second vendor element.
		/// </summary>
		public void addVendor(String newVendorName) {
			XmlElement vendorEl = vendorsEl.OwnerDocument.CreateElement("vendor");
			XmlElement idEl = vendorsEl.OwnerDocument.CreateElement("id");
			idEl.AppendChild(vendorsEl.OwnerDocument.CreateTextNode(newVendorName));
			vendorEl.AppendChild(idEl);
			XmlElement labelEl = vendorsEl.OwnerDocument.CreateElement("label");
			labelEl.AppendChild(vendorsEl.OwnerDocument.CreateTextNode(newVendorName));
			vendorEl.AppendChild(labelEl);
			vendorsEl.AppendChild(vendorEl);
		}

		/// <summary>
		/// Keeps the minimum of the costs that parse as numbers; a string such as "unknown" makes
		/// Double.Parse throw and is skipped. With costs "12.5", "unknown" and "9" the result is 9;
		/// with no numeric cost it stays positive infinity.
		/// </summary>
		public double getLowestCost(String itemName) {
			double answer = Double.PositiveInfinity;
			String[] vendorNames = getVendorIds();
			for (int i = 0; i < vendorNames.Length; i++) {
				String costStr = getCost(vendorNames[i], itemName);
				try {
					double cost = Double.Parse(costStr);
					answer = Math.Min(answer, cost);
				} catch (Exception) {}
			}
			return answer;
		}

		/// <summary>
		/// Vendor "V1" and item "bolt" give the key "V1/bolt".
		/// </summary>
		private String getCostKey(String vendorName, String itemName) {
			return vendorName + "/" + itemName;
		}

		public String getCost(String vendorName, String itemName) {
			String answer = (String) costs[getCostKey(vendorName, itemName)];
			if (answer != null)
				return answer;
				
            // On a cache miss, finds the vendor by id or label, then the item by id among that
            // vendor's items/item children, and reads its cost child's text.
            XmlElement vendorEl = getVendorEl(vendorName);
            String xpath = "items/item[id=" + xpathLiteral(itemName) + "]";
            XmlElement itemEl = (XmlElement)vendorEl.SelectSingleNode(xpath);
            
            xpath = "cost";
            String cost = "unknown";
            if (itemEl != null)
	            cost = itemEl.SelectSingleNode(xpath).InnerText;
	            
            costs[getCostKey(vendorName, itemName)] = cost;
            return cost;
		}

		public void setCost(String vendorName, String itemName, String cost) {
		}

		public String[] getItemsForService(String serviceName) {
			// Picks items directly under itemsEl with any services/service child equal to
			// serviceName, since XPath = against a node set holds when any node matches, and
			// returns their ids.
			String xpath = "item[services/service = " + xpathLiteral(serviceName) + "]/id";
            XmlNodeList nl = itemsEl.SelectNodes(xpath);
            String[] itemNames = new String[nl.Count];
            for (int i = 0; i < nl.Count; i++)
                itemNames[i] = ((XmlElement) nl.Item(i)).InnerText;
            return itemNames;
		}

		public String[] getResourceItemIds() {
			// Only direct children of itemsEl are listed, whereas getItemEl searches at any depth.
			String xpath = "item/id";
            XmlNodeList nl = itemsEl.SelectNodes(xpath);
            String[] itemNames = new String[nl.Count];
            for (int i = 0; i < nl.Count; i++)
                itemNames[i] = ((XmlElement) nl.Item(i)).InnerText;
            return itemNames;
		}

		public String[] getVendorIds() {
			String xpath = "vendor/id";
            XmlNodeList nl = vendorsEl.SelectNodes(xpath);
            String[] itemNames = new String[nl.Count];
            for (int i = 0; i < nl.Count; i++)
                itemNames[i] = ((XmlElement) nl.Item(i)).InnerText;
            return itemNames;
		}
		
		public bool hasCompleteVendorList() {
			// GetAttribute gives an empty string when complete is absent, so the answer is false;
			// the comparison ignores case.
			if (vendorsEl.GetAttribute("complete").ToLower().Equals("true"))
				return true;
			return false;
		}
		
		public double CostFunctionWeight {
            get { return 1.0; }
        }

		public CertainPlfInfo CostFunction {
			get { return costFn; }
		}

		/// <summary>
		/// This member and the four below only forward to iti.
		/// </summary>
		public String RootItemType {
			get { return iti.RootItemType; }
		}

		public String getParentType(String childType) {
			return iti.getParentType(childType);
		}

		public String[] getChildTypes(String parentType) {
			return iti.getChildTypes(parentType);
		}
		
		public YesNoMaybeSometimesUnknown supportsService(String itemType,
				String serviceType) {
			return iti.supportsService(itemType, serviceType);
		}

		public void supportsService(String itemType, String serviceType,
                YesNoMaybeSometimesUnknown val)  {
			iti.supportsService(itemType, serviceType, val);
		}

		private ArrayList getServicesForItem(ResourceItemInfo ri) {
			ArrayList serviceNames = new ArrayList();
			for (int i = 0; i < ri.ServicesCount; i++)
			    serviceNames.Add(ri.serviceAt(i));
            return serviceNames;
		}
		
		/// <summary>
		/// If STE_WARGAME_FILE names a file, a Vendors built from it without functions backs an
		/// OptimalAnswerer; then args[0] supplies vendors, items and type hierarchy, args[1] the
		/// functions, and the vendor and service-type elicitors are collated to write q0.xml before
		/// the process exits.
		/// </summary>
		public static void Main(String[] args) {
			int x = 0;
			
			// x numbers the progress lines written to standard error, 1 through 5.
			System.Console.Error.WriteLine("MAIN: " + ++x);
			String gameFileName = Environment.GetEnvironmentVariable("STE_WARGAME_FILE");
			System.Console.Error.WriteLine("MAIN: " + ++x);
			if (gameFileName != null && !gameFileName.Equals("")) {
				VendorsInfo vi = new Vendors(gameFileName, null);
				OrderElicitationUtils.questionAnswerer = new OptimalAnswerer(vi);
			}
			System.Console.Error.WriteLine("MAIN: " + ++x);

			XmlDocument vendorsAndItemsD = new XmlDocument();
			vendorsAndItemsD.Load(args[0]);
			System.Console.Error.WriteLine("MAIN: " + ++x);
			String xpath_Str = "/vendorsAndItems/vendorsList";
			XmlElement vendorsEl = (XmlElement) vendorsAndItemsD.SelectSingleNode(xpath_Str);
			xpath_Str = "/vendorsAndItems/itemsList";
			XmlElement itemsEl = (XmlElement) vendorsAndItemsD.SelectSingleNode(xpath_Str);
			xpath_Str = "/vendorsAndItems/itemTypeHierarchy";
			XmlElement itemTypeHierEl = (XmlElement) vendorsAndItemsD.SelectSingleNode(xpath_Str);
			
			System.Console.Error.WriteLine("MAIN: " + ++x);
			XmlDocument rfD = new XmlDocument();
			rfD.Load(args[1]); // args[1] contains <root><function/><function/></root>
			Vendors wmr = new Vendors(vendorsEl, itemsEl, itemTypeHierEl, rfD.DocumentElement);
			OrderElicitor ve = new VendorElicitor();
			OrderElicitor ste = new ServiceTypeElicitor();
			OrderElicitor[] elicitors = { ve, ste };
			
			ElicitationCollator ec = new ElicitationCollator(elicitors);
			String q0FileName = "q0.xml";
			OrderElicitationUtils.writeQuestionFile(ec, wmr, q0FileName);
			Environment.Exit(0);
		}
	}
}
