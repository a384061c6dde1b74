/*
 * Loads and saves the vendor, item and order data of two managers as XML. One constructor reads an
 * index file whose file entries map an id to a file under the working path's db folder. It hands
 * each file to a Load method by id, then checks seven load flags. The other constructor reads
 * fixed file names from the save folder, the same names Backup writes. Each Load method fills
 * VendorsManagerImpl or OrdersManagerImpl, catches its own errors and sets its flag only when it
 * reaches its end. Each static Save method builds a new XmlDocument in the shape its Load
 * counterpart reads.
 */
using System;
using System.Collections;
using System.Xml;

namespace SpaceTime.DataModel.VendorOrders
{
	public class VendorOrdersLoader
	{
		/// <summary>
		/// Element and attribute names shared by the Load and Save methods; renaming one changes
		/// the file format in both directions at once, so files already on disk would stop
		/// matching.
		/// </summary>
		private static readonly string XMLELEM_FILES = "files";
		private static readonly string XMLELEM_FILE = "file";

		private static readonly string XMLELEM_COST_FUNCTION = "costFunction";
		private static readonly string XMLELEM_PLF = "plf";
		private static readonly string XMLELEM_RULELIST = "ruleList";

		private static readonly string XMLELEM_VENDORS_LIST = "vendorsList";
		private static readonly string XMLELEM_ITEMS_LIST   = "itemsList";
		private static readonly string XMLELEM_ITEM_HIER    = "itemTypeHierarchy";
		private static readonly string XMLELEM_ID      = "id";
		private static readonly string XMLELEM_COST    = "cost";
		private static readonly string XMLELEM_LABEL   = "label";
		private static readonly string XMLELEM_ITEMS   = "items";
		private static readonly string XMLELEM_ITEM    = "item";
		private static readonly string XMLELEM_VENDOR  = "vendor";
		private static readonly string XMLELEM_ITEM_TYPE = "itemType";
		private static readonly string XMLELEM_COST_TYPE = "costType";
		private static readonly string XMLELEM_SERVICES = "services";
		private static readonly string XMLELEM_SERVICE  = "service";
		private static readonly string XMLELEM_SERVICE_PRED = "servicePred";

		private static readonly string XMLELEM_PREORDERS = "preOrders";
		private static readonly string XMLELEM_PREORDER  = "preOrder";
		private static readonly string XMLELEM_EVENTID   = "eventID";
		private static readonly string XMLELEM_ITEMCOUNT = "itemCount";

		private static readonly string XMLELEM_MULTIORDERS  ="multiOrders";
		private static readonly string XMLELEM_ORDER  = "order";
		private static readonly string XMLELEM_ORDERS = "orders";
		private static readonly string XMLELEM_VENDORID = "vendorID";
		private static readonly string XMLELEM_EXTERNID  = "externalID";
		private static readonly string XMLELEM_ITEMID    = "itemID";
		private static readonly string XMLELEM_ROOMID    = "roomID";
		private static readonly string XMLELEM_START_TIME = "startTime";
		private static readonly string XMLELEM_DURATION   = "duration";

		private static readonly string XMLELEM_ORDER_CHANGES = "orderChanges";
		private static readonly string XMLELEM_PLACEMENTS    = "placements";
		private static readonly string XMLELEM_CANCELLATIONS = "cancellations";
		private static readonly string XMLELEM_MODIFICATIONS = "modifications";
		private static readonly string XMLELEM_PLACEMENT     = "placement";
		private static readonly string XMLELEM_CANCELLATION  = "cancellation";
		private static readonly string XMLELEM_MODIFICATION  = "modification";
		private static readonly string XMLELEM_OLDORDER      = "oldOrder";
		private static readonly string XMLELEM_NEWORDER      = "newOrder";

		private static readonly string XMLELEM_LOWEST_COSTS = "lowestCosts";
		private static readonly string XMLELEM_LOWEST_COST  = "lowestCost";

		private static readonly string XMLELEM_FUNCTIONS  = "functions";
		private static readonly string XMLELEM_FUNCTION   = "function";
		private static readonly string XMLELEM_SCOREPLF   = "scorePlf";
		private static readonly string XMLELEM_COSTPLF    = "costPlf";

		private static readonly string XMLELEM_URL = "url";

		private static readonly string XMLATTR_ID          = "id";
		private static readonly string XMLATTR_WEIGHT      = "weight";
		private static readonly string XMLATTR_PRIORITY    = "priority";
		private static readonly string XMLATTR_COMPLETE    = "complete";
		private static readonly string XMLATTR_UTILITY     = "utility";
		private static readonly string XMLATTR_ISA         = "isa";
		private static readonly string XMLATTR_SERVICE_TYPE= "serviceType";

		/// <summary>
		/// Cost type codes stored on a ResourceItem; the file holds the text item-hour or item, and
		/// LoadVendorsList maps any text other than item-hour to COSTTYPE_ITEM.
		/// </summary>
		public static readonly int COSTTYPE_ITEMHOUR = 0;
		public static readonly int COSTTYPE_ITEM     = 1;
		private static readonly string ITEMHOUR = "item-hour";
		private static readonly string ITEM     = "item";

		/// <summary>
		/// Indices into both FILE_IDS and _loadStatus, so these values, the order of FILE_IDS and
		/// the array length of 7 must stay in step.
		/// </summary>
		private static readonly int COST_FUNCTION = 0;
		private static readonly int VENDORS_LIST  = 1;
		private static readonly int LOWEST_COST   = 2;
		private static readonly int RESOURCE_FN   = 3;
		private static readonly int PREORDER      = 4;
		private static readonly int ORDER         = 5;
		private static readonly int ORDER_CHANGES = 6;

		/// <summary>
		/// The id attribute values the index file uses; LoadFile compares them with ordinal,
		/// case-sensitive string equality, so an id such as CostFunction matches nothing.
		/// </summary>
		private static readonly string[] FILE_IDS = {"costFunction", "vendorsList", "lowestCost", 
						"resourceFn", "preOrder", "order", "orderChanges"};

		private VendorsManagerImpl _vendorsManager;
		private OrdersManagerImpl  _ordersManager;
		private Parameters _params;
		/// <summary>
		/// One flag per FILE_IDS entry, set by a Load method only after it finishes without an
		/// exception; CheckLoadStatus reports every entry still false. Nothing resets the flags,
		/// and neither LoadMultiOrder nor LoadOrder with false sets one.
		/// </summary>
		private bool[] _loadStatus = new bool[7];

		/// <summary>
		/// Reads the index file at vendorFiles, whose root files element lists file elements, each
		/// with an id attribute and a file name relative to WorkingPath/db/, and loads them in
		/// document order. For example, a file element with id order and text orders.xml loads
		/// WorkingPath/db/orders.xml as confirmed orders.
		/// </summary>
		public VendorOrdersLoader(string vendorFiles,SpaceTimeDataAdapter dAdapt)
		{
			// These casts run outside the try block, so a manager that is not the Impl type throws
			// InvalidCastException out of the constructor instead of being logged.
			_params=dAdapt.GetParameters();
			_vendorsManager = (VendorsManagerImpl)dAdapt.GetVendorsManager();
			_ordersManager  = (OrdersManagerImpl)dAdapt.GetOrdersManager();
			try
			{
				XmlTextReader   reader = new XmlTextReader(vendorFiles); 
				// With XmlResolver set to null the reader does not fetch a DTD or other external
				// resource the file refers to.
				reader.XmlResolver = null;
				XmlDocument     doc    = new System.Xml.XmlDocument();
			
				// The finally closes the reader even when the XML is malformed; the parse
				// exception still reaches the outer catch.
				try { doc.Load(reader); } finally { reader.Close(); }
				// On the document this matches only a root element named files; any other root
				// gives null, and the loop below then throws NullReferenceException, which the
				// catch reports.
				XmlNode filesNode = doc.SelectSingleNode(XMLELEM_FILES);
			
				foreach(XmlNode fileNode in filesNode.ChildNodes)
				{
					// Only children named file are loaded, so comments and other elements are
					// skipped. A file element without an id attribute makes GetNamedItem return
					// null, and the exception skips all remaining entries and the status check.
					if(XMLELEM_FILE.Equals(fileNode.Name))
					{
						String id       = fileNode.Attributes.GetNamedItem(XMLATTR_ID).Value;
						// The element text is appended without trimming, so whitespace around it
						// becomes part of the path.
						String filename = dAdapt.WorkingPath + "/db/" + fileNode.InnerText;
						// LoadFile catches its own errors, so one bad file does not stop later
						// entries; its failure shows up only as a false flag in CheckLoadStatus.
						LoadFile(id, filename);
					}
				}
				// Throws when any of the seven ids was not loaded; the catch turns that into a
				// console message only when debugModeOn is set, so the constructor completes
				// either way.
				CheckLoadStatus();
			}
			catch(System.Exception e)
			{
				if(_params.debugModeOn) Console.WriteLine("Warning loading vendor orders main config file: "+e.Message);
			}
		}

		/// <summary>
		/// Forwards to the vendors manager, then the orders manager. Neither constructor calls it,
		/// so it is left to the caller after construction.
		/// </summary>
		public void InitializationFinished()
		{
			_vendorsManager.InitializationFinished();
			_ordersManager.InitializationFinished();
		}

		/// <summary>
		/// Parses filename and passes the document to the Load method whose FILE_IDS entry equals
		/// id. The ifs compare against distinct strings, so at most one matches, and an unknown id
		/// parses the file and then does nothing with it. The order id always loads confirmed
		/// orders, and no id reaches LoadMultiOrder.
		/// </summary>
		private void LoadFile(string id, string filename)
		{
			try
			{
				XmlTextReader reader=new XmlTextReader(filename); 
				reader.XmlResolver = null;
				XmlDocument   doc=new XmlDocument();
				try { doc.Load(reader); } finally { reader.Close(); }
				if(FILE_IDS[COST_FUNCTION].Equals(id))  LoadCostFunction(doc);
				if(FILE_IDS[VENDORS_LIST].Equals(id))   LoadVendorsList(doc);
				if(FILE_IDS[LOWEST_COST].Equals(id))    LoadLowestCost(doc);
				if(FILE_IDS[RESOURCE_FN].Equals(id))    LoadResourceFn(doc);
				if(FILE_IDS[PREORDER].Equals(id))       LoadPreorder(doc);
				if(FILE_IDS[ORDER].Equals(id))          LoadOrder(doc, true);
				if(FILE_IDS[ORDER_CHANGES].Equals(id))  LoadOrderChanges(doc);
			}
			catch(System.Exception e)
			{
				// Reached on a missing or malformed file. The Load methods catch their own content
				// errors and report them there, and the flag simply stays false.
				Console.Error.WriteLine("Error loading file "+filename+":\n"+e.Message);
			}
		}

		/// <summary>
		/// Collects every id whose flag is false into a comma-terminated list and throws if the
		/// list is not empty. For example, if lowestCost and preOrder failed, the message ends in
		/// lowestCost,preOrder, with that trailing comma.
		/// </summary>
		private void CheckLoadStatus()
		{
			string missingFilesIds = "";
			for(int i=0; i<_loadStatus.Length; i++)
				if(!_loadStatus[i]) missingFilesIds += FILE_IDS[i]+",";
			if(!missingFilesIds.Equals("")) throw new System.Exception("The following config files were not loaded: "+missingFilesIds);
		}

		/// <summary>
		/// Writes the state of both managers to nine files under workingDir/save, with the names
		/// the restoring constructor reads. Each document is built in memory before it is saved. An
		/// exception while building or saving one leaves the files already written in place and
		/// writes none after it.
		/// </summary>
		public static void Backup(VendorsManager vm, OrdersManager om, string workingDir)
		{
			SaveCostFunction(vm).Save(workingDir+"/save/costFunction.ord");
			SaveVendorsList(vm).Save(workingDir+"/save/vendors.ord");
			SaveLowestCosts(vm).Save(workingDir+"/save/lowestCosts.ord");
			SaveResourceFn(vm).Save(workingDir+"/save/resourceFn.ord");
			SavePreorder(om).Save(workingDir+"/save/preOrder.ord");
			// Confirmed orders go to simpleOrders.ord and unconfirmed ones to bestOrders.ord; the
			// restoring constructor reads them back with the same true and false flags.
			SaveOrder(om, true).Save(workingDir+"/save/simpleOrders.ord");
			SaveOrder(om, false).Save(workingDir+"/save/bestOrders.ord");
			SaveOrderChanges(om).Save(workingDir+"/save/orderChanges.ord");
			SaveMultiOrder(om).Save(workingDir+"/save/multiOrders.ord");
		}

		/// <summary>
		/// Writes only the vendors and items document, to the db folder from which the index-driven
		/// constructor reads its files.
		/// </summary>
		public static void Publish(VendorsManager vm, OrdersManager om, string workingDir)
		{
			SaveVendorsList(vm).Save(workingDir+"/db/vendors.ord");
		}

		/// <summary>
		/// Restores state from the files Backup wrote under WorkingPath/save, in the same order. No
		/// try block surrounds these reads, so a missing or malformed file throws out of the
		/// constructor and the files after it are not read. Content errors inside a Load method are
		/// still caught and logged there, and CheckLoadStatus is never called on this path.
		/// </summary>
		public VendorOrdersLoader(SpaceTimeDataAdapter dAdapt)
		{
			_params=dAdapt.GetParameters();
			_vendorsManager = (VendorsManagerImpl)dAdapt.GetVendorsManager();
			_ordersManager  = (OrdersManagerImpl)dAdapt.GetOrdersManager();
			string dir = dAdapt.WorkingPath;

			System.Xml.XmlDocument doc;	System.Xml.XmlTextReader reader;
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/costFunction.ord"); reader.XmlResolver=null; doc.Load(reader); LoadCostFunction(doc); reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/vendors.ord");      reader.XmlResolver=null; doc.Load(reader); LoadVendorsList(doc);  reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/lowestCosts.ord");  reader.XmlResolver=null; doc.Load(reader); LoadLowestCost(doc);   reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/resourceFn.ord");   reader.XmlResolver=null; doc.Load(reader); LoadResourceFn(doc);   reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/preOrder.ord");     reader.XmlResolver=null; doc.Load(reader); LoadPreorder(doc);     reader.Close();
			// simpleOrders.ord goes through AddConfirmedOrder, and bestOrders.ord on the next line
			// goes through AddOrder.
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/simpleOrders.ord"); reader.XmlResolver=null; doc.Load(reader); LoadOrder(doc, true);   reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/bestOrders.ord");   reader.XmlResolver=null; doc.Load(reader); LoadOrder(doc, false);  reader.Close();
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/orderChanges.ord"); reader.XmlResolver=null; doc.Load(reader); LoadOrderChanges(doc); reader.Close();
			// Multiorders are read only on this restore path; the index-driven path has no id that
			// reaches LoadMultiOrder.
			doc = new System.Xml.XmlDocument(); reader=new XmlTextReader(dir+"/save/multiOrders.ord");  reader.XmlResolver=null; doc.Load(reader); LoadMultiOrder(doc);  reader.Close();
		}
			
		#region Vendor orders save - load 

		/// <summary>
		/// Reads the costFunction root: its weight attribute, then for each plf child the priority
		/// and the function, plus any ruleList child. The ruleList is stored as the XmlNode itself,
		/// not parsed. With several plf children each overwrites the previous one, so the last
		/// wins. A missing root still counts as loaded, while a missing weight or priority
		/// attribute throws NullReferenceException and leaves the flag false.
		/// </summary>
		private void LoadCostFunction(XmlDocument doc)
		{
			try
			{
				XmlNode costFn= doc.SelectSingleNode(XMLELEM_COST_FUNCTION);
				if(costFn!=null)
				{
					// Double.Parse uses the current culture, as does the double ToString that
					// SaveCostFunction writes with.
					_vendorsManager.SetCostFunctionWeight(Double.Parse(costFn.Attributes.GetNamedItem(XMLATTR_WEIGHT).Value));
					foreach(XmlNode child in costFn.ChildNodes)
					{
						if(XMLELEM_PLF.Equals(child.Name))
						{
							_vendorsManager.SetCostFunctionPriority(Int32.Parse(child.Attributes.GetNamedItem(XMLATTR_PRIORITY).Value));
							_vendorsManager.SetCostFunction(SpaceTimeDataAdapterImpl.LoadCertainPlf(child));
						}
						else if(XMLELEM_RULELIST.Equals(child.Name)) 
							_vendorsManager.CostFunctionRules=child;
					}
				}
				_loadStatus[COST_FUNCTION] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading cost function file: "+e.Message);
			}
		}

		/// <summary>
		/// Writes the weight, the function and its priority only when a cost function exists;
		/// otherwise the costFunction root is left empty. The priority goes on the plf element
		/// itself, which is where LoadCostFunction reads it.
		/// </summary>
		private static XmlDocument SaveCostFunction(VendorsManager vm)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  node = doc.CreateElement(XMLELEM_COST_FUNCTION);
			if(vm.GetCostFunction()!=null)
			{
				SetXmlNodeAttribute(node,XMLATTR_WEIGHT, vm.GetCostFunctionWeight().ToString());
				XmlElement plf=SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(vm.GetCostFunction(), doc);
				SetXmlNodeAttribute(plf,XMLATTR_PRIORITY, vm.GetCostFunctionPriority().ToString());
				node.AppendChild(plf);
				if(((VendorsManagerImpl)vm).CostFunctionRules!=null)
				{
					// The deep ImportNode is needed because the stored rules node belongs to the
					// document it was loaded from, and AppendChild rejects a node owned by another
					// document.
					XmlNode rules = doc.ImportNode(((VendorsManagerImpl)vm).CostFunctionRules,true);
					node.AppendChild(rules);
				}
			}
			doc.AppendChild(node);
			return doc;
		}

		/// <summary>
		/// Reads three sections under the root: vendors, then item types, then items. Types come
		/// before items, so the root type and type parents are set before each item is added under
		/// its isa parent. None of the three lookups is checked for null, so each section must
		/// exist. An exception anywhere keeps everything already added in the manager and leaves
		/// the flag false.
		/// </summary>
		private void LoadVendorsList(XmlDocument doc)
		{
			try
			{
				// The sections are looked up under the document's last child, which must therefore
				// be the root element; a comment after the root would make all three lookups
				// return null.
				XmlNode vendors = doc.LastChild.SelectSingleNode(XMLELEM_VENDORS_LIST);
				XmlNode itemList  = doc.LastChild.SelectSingleNode(XMLELEM_ITEMS_LIST);
				XmlNode itemHier  = doc.LastChild.SelectSingleNode(XMLELEM_ITEM_HIER);

				// complete is optional, and when absent the manager's setting is left unchanged.
				// Boolean.Parse accepts True and False in any letter case, which covers
				// bool.ToString in SaveVendorsList.
				if(vendors.Attributes.GetNamedItem(XMLATTR_COMPLETE)!=null)
					_vendorsManager.SetVendorListComplete(Boolean.Parse(vendors.Attributes.GetNamedItem(XMLATTR_COMPLETE).Value));

				// Every child of vendorsList is read as a vendor, whatever its name. Item ids and
				// costs go into two parallel lists as strings, so the cost at position i belongs
				// to the item at position i. An item element missing its id or cost child throws
				// NullReferenceException.
				foreach(XmlNode node in vendors.ChildNodes)
				{
					string id=null, label=null;
					ArrayList items = new ArrayList(), costs = new ArrayList();

					foreach(XmlNode child in node.ChildNodes)
					{
						if(XMLELEM_ID.Equals(child.Name))         id    = child.InnerText.Trim();
						else if(XMLELEM_LABEL.Equals(child.Name)) label = child.InnerText.Trim();
						else if(XMLELEM_ITEMS.Equals(child.Name))
						{
							foreach(XmlNode it in child.ChildNodes)
							{
								items.Add(it.SelectSingleNode(XMLELEM_ID).InnerText.Trim());
								costs.Add(it.SelectSingleNode(XMLELEM_COST).InnerText.Trim());
							}
						}
					}
					// A vendor with no id or label child is still built, with null for that field.
					Vendor vendor = new VendorImpl(id, label, items, costs);
					_vendorsManager.AddVendor(vendor);
				}

				// An itemType with an empty or absent isa becomes the root type, replacing any
				// earlier one, so the last such element wins; every other type is recorded under
				// its isa parent. The is check skips comments and other non-element children.
				foreach(XmlNode hierNode in itemHier.ChildNodes)
					if(hierNode is XmlElement)
					{
						XmlElement child   = (XmlElement)hierNode;
						string    itemType = child.GetAttribute(XMLATTR_ID);
						string    parent   = child.GetAttribute(XMLATTR_ISA);
						if(parent==null || parent.Equals(""))
							((ItemTypeHierarchy)_vendorsManager.ItemsHierarchy).rootType = itemType;
						else
							((ItemTypeHierarchy)_vendorsManager.ItemsHierarchy).hierarchy.Add(itemType, parent);
						// Reads the service answers stored for this type.
						LoadServicePreds(child, itemType);
					}

				// Unlike the vendor and type loops, this loop casts every child to XmlElement, so
				// a comment inside itemsList throws InvalidCastException and ends the load.
				foreach(XmlElement node in itemList.ChildNodes)
				{
					string id=null, label=null, costType=null;
					// Starts at 0, COSTTYPE_ITEMHOUR, so an item with no costType child is treated
					// as item-hour.
					int costTypeCode = 0;
					ArrayList services = new ArrayList();

					foreach(XmlNode child in node.ChildNodes)
					{
						if(XMLELEM_ID.Equals(child.Name))         id    = child.InnerText.Trim();
						else if(XMLELEM_LABEL.Equals(child.Name)) label = child.InnerText.Trim();
						else if(XMLELEM_COST_TYPE.Equals(child.Name))
						{
							costType = child.InnerText.Trim();
							// Only the exact text item-hour gives 0; item, a misspelling or any
							// other text gives 1.
							costTypeCode = (ITEMHOUR.Equals(costType)? COSTTYPE_ITEMHOUR : COSTTYPE_ITEM);
						}
						else if(XMLELEM_SERVICES.Equals(child.Name))
						{
							foreach(XmlNode s in child.ChildNodes)
								if(XMLELEM_SERVICE.Equals(s.Name)) services.Add(s.InnerText.Trim());
						}
					}

					// The service list keeps document order and holds only children named service.
					ResourceItem item = new ResourceItemImpl(id, label, costTypeCode, services);
					_vendorsManager.AddResourceItem(item);
					string parent;
					// GetAttribute returns an empty string when isa is absent, and that empty
					// string is stored as the item's parent; unlike item types, an item is never
					// made the root.
					parent = node.GetAttribute(XMLATTR_ISA);
					((ItemTypeHierarchy)_vendorsManager.ItemsHierarchy).hierarchy.Add(id, parent);
					LoadServicePreds(node, id);
				}
				_loadStatus[VENDORS_LIST] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading vendors file: "+e.Message);
			}
		}

		/// <summary>
		/// Builds a vendorsAndItems root with the three sections LoadVendorsList reads. Vendors
		/// carry their item costs. Items carry a parent, services, cost type and their own service
		/// answers. Item types with children are written breadth-first from the root.
		/// </summary>
		private static XmlDocument SaveVendorsList(VendorsManager vm)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  vendorsAndItems = doc.CreateElement("vendorsAndItems");
			XmlElement  vendors = doc.CreateElement(XMLELEM_VENDORS_LIST); 
			// bool.ToString writes True or False, which Boolean.Parse reads back.
			SetXmlNodeAttribute(vendors,XMLATTR_COMPLETE, vm.IsVendorListComplete().ToString());
			string[] ids = vm.GetAllVendorIds();
			foreach(string id in ids)
			{
				Vendor v = vm.GetVendor(id);
				XmlElement ven = doc.CreateElement(XMLELEM_VENDOR);
				SetChildNode(ven, XMLELEM_ID,    id);
				SetChildNode(ven, XMLELEM_LABEL, v.Label);
				XmlElement vitems = doc.CreateElement(XMLELEM_ITEMS);
				// Each Tuple pairs an item id with its cost as strings and becomes one item
				// element with id and cost children.
				Tuple[] itemsCosts = v.AllItemsAndCosts();
				foreach(Tuple tup in itemsCosts)
				{
					XmlElement it = doc.CreateElement(XMLELEM_ITEM);
					SetChildNode(it, XMLELEM_ID,  tup.itemId);
					SetChildNode(it, XMLELEM_COST,tup.cost);
					vitems.AppendChild(it);
				}
				ven.AppendChild(vitems);
				vendors.AppendChild(ven);
			}
			vendorsAndItems.AppendChild(vendors);
			XmlElement items = doc.CreateElement(XMLELEM_ITEMS_LIST); 
			string[] resourceIds = vm.GetAllResourceItemIds();
			foreach(string id in resourceIds)
			{
				ResourceItem it = vm.GetResourceItem(id);
				XmlElement item = doc.CreateElement(XMLELEM_ITEM);
				// The item's parent type becomes its isa attribute, which LoadVendorsList records
				// as the item's parent.
				string parent= ((VendorsManagerImpl)vm).ItemsHierarchy.getParentType(id);
				item.SetAttribute(XMLATTR_ISA, parent);
				SetChildNode(item, XMLELEM_ID, id);
				SetChildNode(item, XMLELEM_LABEL, it.Name);
				XmlElement services = doc.CreateElement(XMLELEM_SERVICES);
				for(int i=0; i<it.ServicesCount(); i++)  SetChildNode(services, XMLELEM_SERVICE, it.ServiceAt(i));
				item.AppendChild(services);
				// Any code other than COSTTYPE_ITEMHOUR is written as item, matching the mapping
				// on load.
				string costType = (it.CostType==COSTTYPE_ITEMHOUR? ITEMHOUR: ITEM);
				SetChildNode(item, XMLELEM_COST_TYPE, costType);
				// Answers given for the item itself are kept as servicePred elements, as for the
				// item types below.
				ItemTypeHierarchy hier = (ItemTypeHierarchy)((VendorsManagerImpl)vm).ItemsHierarchy;
				// Answers for an item are keyed as id, underscore, service; for item proj and
				// service audio the key is proj_audio. Only services with an entry under that key
				// are written.
				foreach(string service in hier.allServices)
					if(hier.services.ContainsKey(id+"_"+service))
						AddServicePred(item, service, (ServiceSupport)hier.services[id+"_"+service]);
				items.AppendChild(item);
			}
			vendorsAndItems.AppendChild(items);

			XmlElement itemHier = doc.CreateElement(XMLELEM_ITEM_HIER);
			// A first-in, first-out queue: each type is taken from the front and its children
			// appended to the back, so types are visited level by level. Take root R with children
			// A and B, where only A has a child, x. The visit order is R, A, B, x, and only R and
			// A are written, since B and x have no children.
			ArrayList pendingTypes = new ArrayList();
			pendingTypes.Add(((VendorsManagerImpl)vm).ItemsHierarchy.RootItemType);
			while(pendingTypes.Count>0)
			{
				string currentType = (string) pendingTypes[0];
				pendingTypes.RemoveAt(0);
				XmlElement itemType = doc.CreateElement(XMLELEM_ITEM_TYPE);
				itemType.SetAttribute(XMLATTR_ID, currentType);
				string parentType = ((VendorsManagerImpl)vm).ItemsHierarchy.getParentType(currentType);
				// A null parent, as for the root, leaves isa off, which LoadVendorsList reads as
				// an empty string and makes the root.
				if(parentType!=null) itemType.SetAttribute(XMLATTR_ISA, parentType);
				string[] children = ((VendorsManagerImpl)vm).ItemsHierarchy.getChildTypes(currentType);
				pendingTypes.AddRange(children);
				// Types without children are not written here, so a leaf type that is not also
				// listed in itemsList has no place in the saved hierarchy.
				if(children.Length>0) //Non-leaf node
				{
					itemHier.AppendChild(itemType);
					ArrayList allServices = ((ItemTypeHierarchy)((VendorsManagerImpl)vm).ItemsHierarchy).allServices;
					foreach(string service in allServices)
					{
						// Maybe answers are left out, so on reload only the other answers are set
						// for this type.
						ServiceSupport support = ((VendorsManagerImpl)vm).ItemsHierarchy.supportsService(currentType, service);
						if(support!=ServiceSupport.Maybe)
							AddServicePred(itemType, service, support);
					}
				}
			}
			vendorsAndItems.AppendChild(itemHier);

			doc.AppendChild(vendorsAndItems);
			return doc;
		}

		/// <summary>
		/// Reads each child of lowestCosts, whatever its name, as one itemID and cost pair, both
		/// kept as strings. A pair missing either child is still added, with null in that place.
		/// </summary>
		private void LoadLowestCost(XmlDocument doc)
		{
			try
			{
				XmlNode lowestCostList= doc.SelectSingleNode(XMLELEM_LOWEST_COSTS);
				foreach(XmlNode xmlOrder in lowestCostList.ChildNodes)
				{
					string itemId = null, cost = null;
					foreach(XmlNode t in xmlOrder.ChildNodes)
						if(XMLELEM_ITEMID.Equals(t.Name))         itemId    = t.InnerText.Trim();
						else if(XMLELEM_COST.Equals(t.Name))      cost      = t.InnerText.Trim();
					_vendorsManager.AddLowestCost(itemId, cost);
				}
				_loadStatus[LOWEST_COST] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading lowest costs file: "+e.Message);
			}
		}

		private static XmlDocument SaveLowestCosts(VendorsManager vm)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement list= doc.CreateElement(XMLELEM_LOWEST_COSTS);
			// Hashtable key order is unspecified, so the order of the lowestCost elements can
			// differ between saves.
			Hashtable ht=((VendorsManagerImpl)vm).GetLowestCosts();
			foreach(string itemId in ht.Keys)
			{
				XmlElement t= doc.CreateElement(XMLELEM_LOWEST_COST);
				SetChildNode(t, XMLELEM_ITEMID, itemId);
				SetChildNode(t, XMLELEM_COST, (string)ht[itemId]);
				list.AppendChild(t);
			}
			doc.AppendChild(list);
			return doc;
		}

		/// <summary>
		/// Builds one ResourceFunctionImpl per child of functions from its eventID and service and
		/// from its optional scorePlf and costPlf wrappers, each holding a plf element. A missing
		/// wrapper leaves that function null, which matches SaveResourceFn leaving a null function
		/// out. A wrapper without a plf child passes null to LoadCertainPlf.
		/// </summary>
		private void LoadResourceFn(XmlDocument doc)
		{
			try
			{
				XmlNode functionList= doc.SelectSingleNode(XMLELEM_FUNCTIONS);
				foreach(XmlNode xmlFunc in functionList.ChildNodes)
				{
					string eventId=null, service=null;
					CertainPlf scorePlf=null, costPlf=null;
					foreach(XmlNode t in xmlFunc.ChildNodes)
						if(XMLELEM_EVENTID.Equals(t.Name))   eventId    = t.InnerText.Trim();
						else if(XMLELEM_SERVICE.Equals(t.Name)) service    = t.InnerText.Trim();
						else if(XMLELEM_SCOREPLF.Equals(t.Name)) scorePlf  = SpaceTimeDataAdapterImpl.LoadCertainPlf(t.SelectSingleNode(XMLELEM_PLF));
						else if(XMLELEM_COSTPLF.Equals(t.Name))  costPlf   = SpaceTimeDataAdapterImpl.LoadCertainPlf(t.SelectSingleNode(XMLELEM_PLF));
					ResourceFunction func=new ResourceFunctionImpl(eventId, service, scorePlf, costPlf);
					_vendorsManager.AddResourceFunction(func);
				}
				_loadStatus[RESOURCE_FN] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error resource functions file: "+e.Message);
			}
		}

		private static XmlDocument SaveResourceFn(VendorsManager vm)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  funcList = doc.CreateElement(XMLELEM_FUNCTIONS);
			for(int i=0; i<vm.ResourceFunctionCount(); i++)
			{
				ResourceFunction fn = vm.ResourceFunctionAt(i);
				XmlElement function= doc.CreateElement(XMLELEM_FUNCTION);
				SetChildNode(function, XMLELEM_EVENTID, fn.EventId);
				SetChildNode(function, XMLELEM_SERVICE, fn.Service);
				// Null functions are left out rather than written empty, matching the null default
				// on load.
				if(fn.ScorePlf!=null)
				{
					XmlElement e = doc.CreateElement(XMLELEM_SCOREPLF);
					e.AppendChild(SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(fn.ScorePlf, doc));
					function.AppendChild(e);
				}
				if(fn.CostPlf!=null)
				{
					XmlElement e = doc.CreateElement(XMLELEM_COSTPLF);
					e.AppendChild(SpaceTimeDataAdapterImpl.CreateLinearFunctionElement(fn.CostPlf, doc));
					function.AppendChild(e);
				}
				funcList.AppendChild(function);
			}
			doc.AppendChild(funcList);
			return doc;
		}

		/// <summary>
		/// Builds one PreOrderImpl per child of preOrders, with itemCount defaulting to 0 when
		/// absent. A count that is not an integer throws: preorders already added stay, and the
		/// rest of the file and the flag are skipped.
		/// </summary>
		private void LoadPreorder(XmlDocument doc)
		{
			try
			{
				XmlNode preorders= doc.SelectSingleNode(XMLELEM_PREORDERS);
				foreach(XmlNode xml in preorders.ChildNodes)
				{
					string eventId=null, service=null;
					int itemCount = 0;
					foreach(XmlNode t in xml.ChildNodes)
						if(XMLELEM_EVENTID.Equals(t.Name))        eventId    = t.InnerText.Trim();
						else if(XMLELEM_SERVICE.Equals(t.Name))   service    = t.InnerText.Trim();
						else if(XMLELEM_ITEMCOUNT.Equals(t.Name)) itemCount  = Int32.Parse(t.InnerText.Trim());
					PreOrder preOrder = new PreOrderImpl(eventId, service, itemCount);
					_ordersManager.AddPreOrder(preOrder);
				}
				_loadStatus[PREORDER] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading preorders file: "+e.Message);
			}
		}

		private static XmlDocument SavePreorder(OrdersManager om)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  preOrders = doc.CreateElement(XMLELEM_PREORDERS);
			for(int i=0; i<om.PreOrdersCount(); i++)
			{
				PreOrder p   = om.PreOrderAt(i);
				XmlElement preOrder = doc.CreateElement(XMLELEM_PREORDER);
				SetChildNode(preOrder, XMLELEM_EVENTID   , p.EventId);
				SetChildNode(preOrder, XMLELEM_SERVICE   , p.Service);
				SetChildNode(preOrder, XMLELEM_ITEMCOUNT , p.Count.ToString());
				preOrders.AppendChild(preOrder);
			}
			doc.AppendChild(preOrders);
			return doc;
		}

		/// <summary>
		/// Reads each child of orders into an OrderImpl and adds it as confirmed or unconfirmed
		/// according to confirmedOrders. Missing fields keep null or 0. Only the cost has its own
		/// catch, so a bad cost becomes 0 with a message on standard output. A bad itemCount,
		/// startTime or duration ends the whole file. Only a confirmed load sets the ORDER flag.
		/// </summary>
		private void LoadOrder(XmlDocument doc, bool confirmedOrders)
		{
			try
			{
				XmlNode simpleOrderList= doc.SelectSingleNode(XMLELEM_ORDERS);
				foreach(XmlNode xmlOrder in simpleOrderList.ChildNodes)
				{
					string eventId=null, service=null;
					int count=0;
					string vendorId=null, itemId=null; int cost=0;
					string roomId=null; long startTime=0; int duration=0;
					string externalId=null, url=null;

					foreach(XmlNode t in xmlOrder.ChildNodes)
						if(XMLELEM_EVENTID.Equals(t.Name))        eventId    = t.InnerText.Trim();
						else if(XMLELEM_SERVICE.Equals(t.Name))   service    = t.InnerText.Trim();
						else if(XMLELEM_ITEMCOUNT.Equals(t.Name)) count      = Int32.Parse(t.InnerText.Trim());
						else if(XMLELEM_VENDORID.Equals(t.Name))  vendorId   = t.InnerText.Trim();
						else if(XMLELEM_ITEMID.Equals(t.Name))    itemId     = t.InnerText.Trim();
						else if(XMLELEM_COST.Equals(t.Name)) { try { cost    = Int32.Parse(t.InnerText.Trim()); } catch(System.Exception) { Console.WriteLine("Error parsing order cost, value unknown, setting to 0"); } }
						else if(XMLELEM_ROOMID.Equals(t.Name))    roomId     = t.InnerText.Trim();
						else if(XMLELEM_START_TIME.Equals(t.Name))startTime  = Int64.Parse(t.InnerText.Trim());
						else if(XMLELEM_DURATION.Equals(t.Name))  duration   = Int32.Parse(t.InnerText.Trim());
						else if(XMLELEM_EXTERNID.Equals(t.Name))  externalId = t.InnerText.Trim();
						else if(XMLELEM_URL.Equals(t.Name))       url        = t.InnerText.Trim();

					Order ord=new OrderImpl(eventId, service, count, vendorId, itemId, cost, roomId, startTime, duration, externalId, url);
					if(confirmedOrders) _ordersManager.AddConfirmedOrder(ord); else _ordersManager.AddOrder(ord);
				}
				if(confirmedOrders) _loadStatus[ORDER] = true;
			}
			catch(System.Exception e)
			{
				// Prints the whole exception, not only its message as the other Load methods do.
				Console.Error.WriteLine("Error loading orders file: "+e);
			}
		}

		/// <summary>
		/// Picks the confirmed or unconfirmed store by the flag and writes one order element per
		/// order, leaving out null fields.
		/// </summary>
		private static XmlDocument SaveOrder(OrdersManager om, bool confirmedOrders)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  orders = doc.CreateElement(XMLELEM_ORDERS);
			long[] ids = confirmedOrders ? om.GetAllConfirmedOrderIds() : om.GetAllOrderIds();
			foreach(long id in ids)
			{
				Order o = confirmedOrders ? om.GetConfirmedOrder(id) : om.GetOrder(id);
				// Every order is cast to OrderImpl before the check, so an order of another type
				// throws InvalidCastException. Orders with IsDerived set are skipped and are
				// absent after a restore.
				if(((OrderImpl)o).IsDerived) continue;
				XmlElement order = doc.CreateElement(XMLELEM_ORDER);
				SetChildNode(order, XMLELEM_EVENTID   , o.EventId);
				SetChildNode(order, XMLELEM_SERVICE   , o.Service);
				SetChildNode(order, XMLELEM_ITEMCOUNT , o.Count.ToString());
				SetChildNode(order, XMLELEM_VENDORID  , o.VendorId);
				SetChildNode(order, XMLELEM_ITEMID    , o.ItemId);
				SetChildNode(order, XMLELEM_COST      , o.Cost.ToString());
				SetChildNode(order, XMLELEM_ROOMID    , o.RoomId);
				SetChildNode(order, XMLELEM_START_TIME, o.StartTime.ToString());
				SetChildNode(order, XMLELEM_DURATION  , o.Duration.ToString());
				SetChildNode(order, XMLELEM_EXTERNID  , o.ExternalId);
				SetChildNode(order, XMLELEM_URL       , o.URL);
				orders.AppendChild(order);
			}
			doc.AppendChild(orders);
			return doc;
		}
				
		/// <summary>
		/// Reads each child of multiOrders, whatever its name, as one multiorder: its own fields,
		/// then an orders child whose elements each hold service, itemCount and itemID. The three
		/// lists grow together per unit, so unit i takes entry i of each. The manager creates the
		/// multiorder, the units are added, and only then is it added to the manager. No load flag
		/// is set.
		/// </summary>
		private void LoadMultiOrder(XmlDocument doc)
		{
			try
			{
				XmlNode orderList= doc.SelectSingleNode(XMLELEM_MULTIORDERS);
				foreach(XmlNode xml in orderList.ChildNodes)
				{
					string eventId=null;
					string vendorId=null; int cost=0;
					string roomId=null; long startTime=0; int duration=0;
					string externalId=null, url=null;
					ArrayList serviceList = new ArrayList();
					ArrayList countList = new ArrayList();
					ArrayList itemIdList = new ArrayList();

					foreach(XmlNode t in xml.ChildNodes)
					{
						if(XMLELEM_EVENTID.Equals(t.Name))        eventId    = t.InnerText.Trim();
						else if(XMLELEM_VENDORID.Equals(t.Name))  vendorId   = t.InnerText.Trim();
						else if(XMLELEM_COST.Equals(t.Name))      cost       = Int32.Parse(t.InnerText.Trim());
						else if(XMLELEM_ROOMID.Equals(t.Name))    roomId     = t.InnerText.Trim();
						else if(XMLELEM_START_TIME.Equals(t.Name))startTime  = Int64.Parse(t.InnerText.Trim());
						else if(XMLELEM_DURATION.Equals(t.Name))  duration   = Int32.Parse(t.InnerText.Trim());
						else if(XMLELEM_EXTERNID.Equals(t.Name))  externalId = t.InnerText.Trim();
						else if(XMLELEM_URL.Equals(t.Name))       url        = t.InnerText.Trim();
						else if(XMLELEM_ORDERS.Equals(t.Name))
						{
							foreach(XmlNode u in t.ChildNodes)
							{
								// These values are not trimmed, unlike the other fields. A unit
								// missing any of the three children throws NullReferenceException,
								// ending the file with earlier multiorders kept.
								string srv    = u.SelectSingleNode(XMLELEM_SERVICE).InnerText;    serviceList.Add(srv);
								int    iCount = Int32.Parse(u.SelectSingleNode(XMLELEM_ITEMCOUNT).InnerText); countList.Add(iCount);
								string iId    = u.SelectSingleNode(XMLELEM_ITEMID).InnerText;     itemIdList.Add(iId);
							}
						}
					}
					Multiorder multiorder=_ordersManager.CreateMultiorder(eventId, vendorId, cost, roomId, startTime, duration, externalId, url);
					for(int i=0; i<serviceList.Count; i++)
						multiorder.AddUnit(new MultiorderUnitImpl((string)serviceList[i], (string)itemIdList[i], (int)countList[i]));
					_ordersManager.AddMultiorder(multiorder);
				}
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading multiorders file: "+e.Message);
			}
		}

		/// <summary>
		/// Each multiorder is written as an order element under multiOrders, and each unit as an
		/// order element under its own orders child; LoadMultiOrder checks neither name.
		/// </summary>
		private static XmlDocument SaveMultiOrder(OrdersManager om)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  multiorders = doc.CreateElement(XMLELEM_MULTIORDERS);
			long[] ids = om.GetAllMultiorderIds();
			foreach(long id in ids)
			{
				Multiorder o = om.GetMultiorder(id);
				XmlElement multiorder = doc.CreateElement(XMLELEM_ORDER);
				SetChildNode(multiorder, XMLELEM_EVENTID   , o.EventId);
				SetChildNode(multiorder, XMLELEM_VENDORID  , o.VendorId);
				SetChildNode(multiorder, XMLELEM_COST      , o.Cost.ToString());
				SetChildNode(multiorder, XMLELEM_ROOMID    , o.RoomId);
				SetChildNode(multiorder, XMLELEM_START_TIME, o.StartTime.ToString());
				SetChildNode(multiorder, XMLELEM_DURATION  , o.Duration.ToString());
				SetChildNode(multiorder, XMLELEM_EXTERNID  , o.ExternalId);
				SetChildNode(multiorder, XMLELEM_URL       , o.URL);
				XmlElement orders = doc.CreateElement(XMLELEM_ORDERS);
				for(int i=0; i<o.Size(); i++)
				{
					MultiorderUnit u=o.GetUnitAt(i);
					XmlElement order = doc.CreateElement(XMLELEM_ORDER);
					SetChildNode(order, XMLELEM_SERVICE   , u.Service);
					SetChildNode(order, XMLELEM_ITEMCOUNT , u.ItemCount.ToString());
					SetChildNode(order, XMLELEM_ITEMID    , u.ItemId);
					orders.AppendChild(order);
				}
				multiorder.AppendChild(orders);
				multiorders.AppendChild(multiorder);
			}
			doc.AppendChild(multiorders);
			return doc;
		}
				
		/// <summary>
		/// Reads three optional lists: placements with only a new order, cancellations with only an
		/// old order, and modifications with oldOrder and newOrder children. Each change keeps only
		/// the event id and service of its orders, plus a utility attribute that defaults to 0. A
		/// missing orderChanges root still counts as loaded.
		/// </summary>
		private void LoadOrderChanges(XmlDocument doc)
		{
			try
			{
				XmlNode changeList= doc.SelectSingleNode(XMLELEM_ORDER_CHANGES);
				if(changeList!=null)
				{
					XmlNode ups= changeList.SelectSingleNode(XMLELEM_PLACEMENTS);
					XmlNode dos= changeList.SelectSingleNode(XMLELEM_CANCELLATIONS);
					XmlNode mod= changeList.SelectSingleNode(XMLELEM_MODIFICATIONS);
					if(ups!=null)
						foreach(XmlNode xml in ups.ChildNodes)
						{
							OrderBase b = LoadOrderBase(xml);
							double utility = 0;
							if(xml.Attributes.GetNamedItem(XMLATTR_UTILITY)!=null) utility = Double.Parse(xml.Attributes.GetNamedItem(XMLATTR_UTILITY).Value);
							// A placement passes null in the old-order slot; a cancellation below
							// passes null in the new-order slot, matching which order
							// SaveOrderChanges writes for each.
							_ordersManager.AddPlacement(new OrderChangeImpl(_ordersManager, utility, null, b));
						}
					if(dos!=null)
						foreach(XmlNode xml in dos.ChildNodes)
						{
							OrderBase b = LoadOrderBase(xml);
							double utility = 0;
							if(xml.Attributes.GetNamedItem(XMLATTR_UTILITY)!=null) utility = Double.Parse(xml.Attributes.GetNamedItem(XMLATTR_UTILITY).Value);
							_ordersManager.AddCancellation(new OrderChangeImpl(_ordersManager, utility, b, null));
						}
					if(mod!=null)
						foreach(XmlNode xml in mod.ChildNodes)
						{
							// A modification without oldOrder or newOrder passes null to
							// LoadOrderBase, which throws and ends the file.
							OrderBase a = LoadOrderBase(xml.SelectSingleNode(XMLELEM_OLDORDER));
							OrderBase b = LoadOrderBase(xml.SelectSingleNode(XMLELEM_NEWORDER));
							double utility = 0;
							if(xml.Attributes.GetNamedItem(XMLATTR_UTILITY)!=null) utility = Double.Parse(xml.Attributes.GetNamedItem(XMLATTR_UTILITY).Value);
							_ordersManager.AddModification(new OrderChangeImpl(_ordersManager, utility, a, b));
						}
				}
				_loadStatus[ORDER_CHANGES] = true;
			}
			catch(System.Exception e)
			{
				Console.Error.WriteLine("Error loading orders change file: "+e.Message);
			}
		}

		/// <summary>
		/// Writes all three lists even when empty, with the utility as an attribute and only the
		/// event id and service of each order; other order fields are not saved.
		/// </summary>
		private static XmlDocument SaveOrderChanges(OrdersManager om)
		{
			XmlDocument doc = new System.Xml.XmlDocument();
			XmlElement  changeList  = doc.CreateElement(XMLELEM_ORDER_CHANGES);
			XmlElement  ups  = doc.CreateElement(XMLELEM_PLACEMENTS);
			for(int i=0; i<om.PlacementsCount(); i++)
			{
				OrderChange c   = om.PlacementAt(i);
				XmlElement  xml = doc.CreateElement(XMLELEM_PLACEMENT);
				SetXmlNodeAttribute(xml, XMLATTR_UTILITY, c.Utility.ToString());
				SetChildNode(xml, XMLELEM_EVENTID, c.NewOrder.EventId);
				SetChildNode(xml, XMLELEM_SERVICE, c.NewOrder.Service);
				ups.AppendChild(xml);
			}
			changeList.AppendChild(ups);
			XmlElement  dos  = doc.CreateElement(XMLELEM_CANCELLATIONS);
			for(int i=0; i<om.CancellationsCount(); i++)
			{
				OrderChange c    = om.CancellationAt(i);
				XmlElement  xml  = doc.CreateElement(XMLELEM_CANCELLATION);
				SetXmlNodeAttribute(xml, XMLATTR_UTILITY, c.Utility.ToString());
				SetChildNode(xml, XMLELEM_EVENTID, c.OldOrder.EventId);
				SetChildNode(xml, XMLELEM_SERVICE, c.OldOrder.Service);
				dos.AppendChild(xml);
			}
			changeList.AppendChild(dos);
			XmlElement  mod  = doc.CreateElement(XMLELEM_MODIFICATIONS);
			for(int i=0; i<om.ModificationsCount(); i++)
			{
				OrderChange c   = om.ModificationAt(i);
				XmlElement  xml = doc.CreateElement(XMLELEM_MODIFICATION);
				XmlElement  old = doc.CreateElement(XMLELEM_OLDORDER);
				XmlElement  nue = doc.CreateElement(XMLELEM_NEWORDER);
				SetXmlNodeAttribute(xml, XMLATTR_UTILITY, c.Utility.ToString());
				SetChildNode(old, XMLELEM_EVENTID, c.OldOrder.EventId);
				SetChildNode(old, XMLELEM_SERVICE, c.OldOrder.Service);
				xml.AppendChild(old);
				SetChildNode(nue, XMLELEM_EVENTID, c.NewOrder.EventId);
				SetChildNode(nue, XMLELEM_SERVICE, c.NewOrder.Service);
				xml.AppendChild(nue);
				mod.AppendChild(xml);
			}
			changeList.AppendChild(mod);
			doc.AppendChild(changeList);
			return doc;
		}

		/// <summary>
		/// Takes the eventID and service children of node; a missing one stays null.
		/// </summary>
		private OrderBase LoadOrderBase(XmlNode node)
		{
			string eventId=null, service=null;
			foreach(XmlNode t in node.ChildNodes)
				if(XMLELEM_EVENTID.Equals(t.Name))   eventId    = t.InnerText.Trim();
				else if(XMLELEM_SERVICE.Equals(t.Name)) service    = t.InnerText.Trim();
			return new OrderBaseImpl(eventId, service);
		}

		/// <summary>
		/// Creates an empty attribute, appends it, then sets its value through SetAttribute, so the
		/// element ends up with one attribute of that name holding val.
		/// </summary>
		private static void SetXmlNodeAttribute(XmlElement node, string name, string val)
		{
			XmlAttribute att=node.OwnerDocument.CreateAttribute(name);
			node.Attributes.Append(att);
			node.SetAttribute(name, val);
		}
		/// <summary>
		/// Reads the servicePred children of an item type or item into the hierarchy.
		/// </summary>
		private void LoadServicePreds(XmlElement node, string id)
		{
			// GetElementsByTagName searches all descendants, not only direct children;
			// SaveVendorsList writes types and items unnested, so each finds only its own answers.
			// The text must be a ServiceSupport member name as AddServicePred writes it.
			// Enum.Parse is case-sensitive here, and any other text throws and ends the vendors
			// load.
			foreach(XmlElement pred in node.GetElementsByTagName(XMLELEM_SERVICE_PRED))
				((ItemTypeHierarchy)_vendorsManager.ItemsHierarchy).supportsService(id, pred.GetAttribute(XMLATTR_SERVICE_TYPE),
					(ServiceSupport)Enum.Parse(typeof(ServiceSupport), pred.InnerText.Trim()));
		}

		/// <summary>
		/// Writes one service answer; the enum name is written as the element text.
		/// </summary>
		private static void AddServicePred(XmlElement node, string service, ServiceSupport support)
		{
			XmlElement exc = node.OwnerDocument.CreateElement(XMLELEM_SERVICE_PRED);
			exc.SetAttribute(XMLATTR_SERVICE_TYPE, service);
			exc.AppendChild(node.OwnerDocument.CreateTextNode(support.ToString()));
			node.AppendChild(exc);
		}

		/// <summary>
		/// A null value produces no element at all, which the Load methods read back as null or 0.
		/// </summary>
		private static void SetChildNode(XmlElement node, string name, string val)
		{
			if(val!=null)
			{
				XmlElement child = node.OwnerDocument.CreateElement(name);
				child.InnerText=val;
				node.AppendChild(child);
			}
		}

		#endregion


	}
}
