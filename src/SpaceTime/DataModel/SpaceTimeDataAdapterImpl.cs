/*
 * Builds and holds the world state in memory. LoadStatic parses the scenario XML into node
 * property definitions, edge property definitions, associations and a forest of nodes. Load then
 * adds the vendor and order managers, the optional rule engine and learner, the change listeners
 * and two background threads. Nodes reach the listeners through NotifyNodeChange and
 * NotifyNodeScoreUpdated, which call them in registration order. SaveBackup writes the same XML
 * shape back through WriteScenario, under a lock on the adapter. The flags for rooms requests,
 * elicitation and confirmations are plain fields that other code sets and polls.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using Ch.Elca.Iiop.Idl;
using SpaceTime.DataModel.VendorOrders;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// The world state: the node tree read from a .stp file, its property definitions, the
	/// parameters, the vendors and orders managers and the change listeners.
	/// </summary>
	public class SpaceTimeDataAdapterImpl : MarshalByRefObject, SpaceTimeDataAdapter, IIdlEntity
	{
		/// <summary>
		/// Id of the node that holds conference-wide values: the budget listener watches it,
		/// UpdateCurrentTotalCost writes to it, and GetRooms skips assignTo or fixTo edges that
		/// point to it.
		/// </summary>
		private static readonly string CONFERENCE_NODE = "grass";
		/// <summary>
		/// Relative to the working path, and read only when save/multiOrders.ord does not exist.
		/// </summary>
		private static readonly string VENDOR_ORDERS_CONFIG = "/db/vendorOrders.xml";
		/// <summary>
		/// Passed to ScoreUpdater and AutomatedOrdering as their delay and request frequency.
		/// </summary>
		private static readonly int SCORE_UPDATE_DELAY = 1000;
		private static readonly int ORDER_REQUEST_FREQUENCY = 1000;
		/// <summary>
		/// Relative to the working path; the rule engine is created from it only when the
		/// defaultRules parameter is true.
		/// </summary>
		private static readonly string RULE_FUNCTIONS = "/db/RuleFunctions.cs";

		private string _workingPath;
		private ParametersImpl _parameters;
		/// <summary>
		/// Nodes read without an isa edge, and also any node whose isa target had not been read
		/// when that node was reached.
		/// </summary>
		private ArrayList _roots = new ArrayList();
		/// <summary>
		/// Node property definitions. _epdefs holds edge property definitions, and CreateProperty
		/// searches this list first, so an id defined in both lists gets the node definition.
		/// </summary>
		private ArrayList _pdefs = new ArrayList();
		private ArrayList _epdefs = new ArrayList();
		private ArrayList _associations = new ArrayList();
		/// <summary>
		/// Called in the order they were added, and nothing in this class removes one.
		/// </summary>
		private ArrayList _listeners = new ArrayList();
		private VendorsManagerImpl _vendorsManager;
		private OrdersManagerImpl _ordersManager;
		/// <summary>
		/// True only while LoadStatic reads the file. NotifyNodeScoreUpdated stays silent while it
		/// is set, and nodes can query it through IsUpdateSuppressed.
		/// </summary>
		private bool _updateSuppressed;
		private bool _scoreUpdateRequired;
		/// <summary>
		/// SaveBackup clears this flag, and setting BackupRequired to true also restamps
		/// _lastBackupRequestTime.
		/// </summary>
		private bool _backupRequired;
		private DateTime _lastBackupRequestTime = DateTime.Now;
		/// <summary>
		/// The global score that UpdateScore reports; it starts as UNSCORED, and
		/// SetLastOptScoreToUnknown puts it back there.
		/// </summary>
		private double _lastOptScore = SpaceTimeNodeImpl.UNSCORED;
		private CertainPlf _bumpingPenaltyFunction;
		private int _bumpingPenaltyFunctionPriority = SpaceTimePropertyImpl.PRIORITY_UNDEFINED;
		private bool _roomsRequested;
		private bool _roomsRequestWorldChanged;
		private string _vendorElicitorOutput;
		private SpaceTimeMain.DefaultRuleApp.DefaultRuleApplication _defaultRuleApplication;
		private bool _vendorOrdersConfirmed;
		private AutomatedOrdering _automatedOrdering;
		private RoomRequestorImpl _roomRequestor;

		private SpaceTimeDataAdapterImpl(string workingPath)
		{
			// Made absolute: the XML readers take a relative "D:/..." as a drive path, not a folder.
			_workingPath = Path.GetFullPath(workingPath);
		}

		/// <summary>
		/// A null lease makes .NET remoting keep this object alive for as long as the process runs,
		/// instead of disconnecting it when a lease expires.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Loads the world state with everything that keeps it current: vendor orders (from the
		/// backup in save/ when there is one), costs, budget, scores, plugins and backups.
		/// </summary>
		public static SpaceTimeDataAdapterImpl Load(string stpFile, string workingPath)
		{
			// The managers take the filled adapter, so they are created after the file is read and
			// before the orders loader runs.
			SpaceTimeDataAdapterImpl da = LoadStatic(stpFile, workingPath);
			da._vendorsManager = new VendorsManagerImpl(da);
			da._ordersManager = new OrdersManagerImpl(da);
			VendorOrdersLoader loader;
			// When save/multiOrders.ord exists, the loader is built without a file name; otherwise
			// it reads the db configuration file.
			if (File.Exists(da.WorkingPath + "/save/multiOrders.ord"))
				loader = new VendorOrdersLoader(da);
			else
				loader = new VendorOrdersLoader(da.WorkingPath + VENDOR_ORDERS_CONFIG, da);
			loader.InitializationFinished();

			// bool.Parse accepts only "true" or "false" in any letter case, so any other
			// defaultRules text makes Load throw a FormatException.
			Parameters p = da.GetParameters();
			// The rule engine registers itself as a change listener. It comes first, so that a node's
			// defaults are written before the costs calculator works out that node's change.
			if (bool.Parse(p.defaultRules))
				da._defaultRuleApplication = new SpaceTimeMain.DefaultRuleApp.DefaultRuleApplication(da,
					da.WorkingPath + RULE_FUNCTIONS, "RuleFunctions", "SpaceTimeMain");
			// The learner learns from the world as loaded, writes what it learned, then follows changes.
			if (da._defaultRuleApplication != null && p.defaultLearner)
			{
				IntegratedDynamicLearning.WorldStateAdapter ws = new IntegratedDynamicLearning.WorldStateAdapter(da);
				IntegratedDynamicLearning.IntegratedDynamicLearning learner = new IntegratedDynamicLearning.IntegratedDynamicLearning(ws);
				learner.registerListener(ws);
				learner.learnInitialPUDs();
				ws.flushUpdates(learner);
				da._defaultRuleApplication.AddApplicabilityChangeListener(learner);
				da.AddGlobalChangeListener(learner);
			}
			// Init is called before the calculator joins the listeners. Listeners are then called
			// in the order added: rule engine, learner, costs, budget, scores and plugins.
			CostsCalculator costs = new CostsCalculator(da);
			costs.Init();
			da.AddGlobalChangeListener(costs);
			// GetNodeById returns null when the file has no grass node, and that null goes to
			// BudgetListener as it is.
			da.AddGlobalChangeListener(new BudgetListener(da.GetNodeById(CONFERENCE_NODE)));
			da.AddGlobalChangeListener(new ScoreUpdateListener());
			PluginListeners.RegisterPlugins(da);

			// The two updaters run on background threads (see StartThread), so Load returns
			// without waiting for them.
			StartThread(new ThreadStart(new BackupUpdater(da, p.backupFreq, p.backupDelay).Run));
			StartThread(new ThreadStart(new ScoreUpdater(da, SCORE_UPDATE_DELAY).Run));
			da._roomRequestor = new RoomRequestorImpl(da);
			// With "none" the changes are accepted as a whole by hand (vendorOrdersUI).
			if (!"none".Equals(p.autoOrdering))
			{
				da._automatedOrdering = new AutomatedOrdering(da, ORDER_REQUEST_FREQUENCY);
				// Called once, after every listener and thread is in place.
				da._automatedOrdering.ProcessAllOrderChanges();
			}
			return da;
		}

		private static void StartThread(ThreadStart run)
		{
			Thread t = new Thread(run);
			// A background thread does not keep the process alive after the foreground threads
			// end.
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>
		/// Reads the world state file and the parameters only: no managers, listeners, plugins or
		/// threads.
		/// </summary>
		public static SpaceTimeDataAdapterImpl LoadStatic(string stpFile, string workingPath)
		{
			SpaceTimeDataAdapterImpl da = new SpaceTimeDataAdapterImpl(workingPath);
			da._parameters = new ParametersImpl(da.WorkingPath);
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the .stp file
			// loads.
			doc.XmlResolver = null;
			doc.Load(stpFile);
			da._updateSuppressed = true;
			// The root element must be named scenario; otherwise ReadScenario receives null and
			// fails.
			da.ReadScenario(doc.SelectSingleNode("scenario"));
			da._updateSuppressed = false;
			// Nothing listens yet: this only empties the change histories the load wrote.
			foreach (SpaceTimeNodeImpl root in da._roots)
				FlushHistory(root);
			return da;
		}

		private static void FlushHistory(SpaceTimeNodeImpl node)
		{
			// Each parent is handled before its children, and the recursion goes as deep as the
			// tree.
			node.NotifyChange(SpaceTimeNodeImpl.DONT_WRITE_HISTORY, "", false);
			for (int i = 0; i < node.GetChildrenCount(); i++)
				FlushHistory((SpaceTimeNodeImpl)node.GetChild(i));
		}

		#region world state file

		private void ReadScenario(XmlNode scenario)
		{
			// Maps each id to its node for this read only, so that ReadNode can resolve an isa
			// edge to a node already read. A repeated id replaces the earlier entry for later
			// lookups.
			Hashtable nodes = new Hashtable();
			// Elements with other names, and text or comments, are skipped; definitions keep their
			// file order.
			foreach (XmlNode xn in scenario.ChildNodes)
			{
				if (xn.Name == "pdef")
					_pdefs.Add(ReadPdef(xn));
				else if (xn.Name == "epdef")
					_epdefs.Add(ReadPdef(xn));
				else if (xn.Name == "association")
					_associations.Add(new SpaceTimeNodeAssociationImpl(Attr(xn, "property"), Attr(xn, "requestWeight"),
						Attr(xn, "requestPref"), Attr(xn, "assocType")));
				else if (xn.Name == "node")
					ReadNode(xn, nodes);
			}
		}

		private static string Attr(XmlNode xn, string name)
		{
			XmlAttribute a = xn.Attributes[name];
			// A missing attribute gives null rather than an empty string, and the callers pass
			// that null on.
			return a == null ? null : a.Value;
		}

		private static SpaceTimeNodePropertyDef ReadPdef(XmlNode xn)
		{
			// Example: allowed="a;b;c" becomes three values. A missing allowed attribute stays
			// null, not an empty array. hidden is true only for the exact text "true".
			string allowed = Attr(xn, "allowed");
			return new SpaceTimeNodePropertyDefImpl(Attr(xn, "id"), Attr(xn, "type"), Attr(xn, "label"),
				Attr(xn, "category"), "true".Equals(Attr(xn, "hidden")), Attr(xn, "editable"),
				Attr(xn, "serviceCategory"), allowed == null ? null : allowed.Split(';'));
		}

		/// <summary>
		/// An isa edge (or an edge without type) names the parent, which must come earlier in the
		/// file; other edges are kept with their properties.
		/// </summary>
		private void ReadNode(XmlNode xn, Hashtable nodes)
		{
			string id = Attr(xn, "id");
			string active = Attr(xn, "active");
			// Without an active attribute the short constructor is used. WriteNode writes active
			// back only when ActiveAttrAbsent is false. bool.Parse throws on text other than true
			// or false.
			SpaceTimeNodeImpl node = active == null ? new SpaceTimeNodeImpl(this, id)
				: new SpaceTimeNodeImpl(this, id, bool.Parse(active));
			nodes[id] = node;
			SpaceTimeNodeImpl parent = null;
			foreach (XmlNode child in xn.ChildNodes)
			{
				if (child.Name == "edge")
				{
					string type = Attr(child, "type");
					// A missing type counts as isa, and isa is matched in any letter case. When a
					// node has several isa edges, the last one sets both the parent and
					// ParentEdge.
					if (type == null || type.ToLower() == "isa")
					{
						// A target not yet read gives null here, and the node then becomes a root.
						parent = (SpaceTimeNodeImpl)nodes[Attr(child, "to")];
						node.ParentEdge = new SpaceTimeEdgeImpl(Attr(child, "to"), "isa");
						// isa edges never enter the edge list; WriteNode rebuilds one from Parent.
						continue;
					}
					SpaceTimeEdgeImpl edge = new SpaceTimeEdgeImpl(Attr(child, "to"), type);
					foreach (XmlNode p in child.ChildNodes)
						if (p.Name == "p")
							edge.AddProperty(LoadProperty(this, p));
					node.AddEdge(edge);
				}
				else if (child.Name == "p")
					node.AddProperty(LoadProperty(this, child));
			}
			// The node is attached only after all of its child elements have been read.
			if (parent != null)
				parent.AddChild(node);
			else
				_roots.Add(node);
		}

		/// <summary>
		/// Writes definitions, then associations, then nodes, each parent before its children,
		/// which is the order ReadNode needs to resolve isa edges.
		/// </summary>
		private void WriteScenario(string file)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement scenario = doc.CreateElement("scenario");
			doc.AppendChild(scenario);
			foreach (SpaceTimeNodePropertyDef pdef in _pdefs)
				scenario.AppendChild(WritePdef(doc, "pdef", pdef));
			foreach (SpaceTimeNodePropertyDef pdef in _epdefs)
				scenario.AppendChild(WritePdef(doc, "epdef", pdef));
			foreach (SpaceTimeNodeAssociation a in _associations)
			{
				XmlElement e = doc.CreateElement("association");
				SetAttr(e, "property", a.Prop);
				SetAttr(e, "requestWeight", a.RequestWeight);
				SetAttr(e, "requestPref", a.RequestPref);
				SetAttr(e, "assocType", a.AssocType);
				scenario.AppendChild(e);
			}
			foreach (SpaceTimeNodeImpl root in _roots)
				WriteNode(doc, scenario, root);
			// Overwrites the file if it already exists.
			doc.Save(file);
		}

		private static void SetAttr(XmlElement e, string name, string value)
		{
			// A null value writes no attribute, and Attr turns that absence back into null when
			// the file is read.
			if (value != null)
				e.SetAttribute(name, value);
		}

		private static XmlElement WritePdef(XmlDocument doc, string name, SpaceTimeNodePropertyDef pdef)
		{
			XmlElement e = doc.CreateElement(name);
			SetAttr(e, "id", pdef.Id);
			SetAttr(e, "type", pdef.Type);
			SetAttr(e, "label", pdef.Label);
			SetAttr(e, "category", pdef.Category);
			// Written only when true, which matches the reader: any text other than "true" reads
			// back as false.
			if (pdef.IsHidden)
				SetAttr(e, "hidden", "true");
			SetAttr(e, "editable", pdef.IsEditable);
			SetAttr(e, "serviceCategory", pdef.ServiceCategory);
			if (pdef.GetAllowedValues() != null)
				SetAttr(e, "allowed", string.Join(";", pdef.GetAllowedValues()));
			return e;
		}

		private static void WriteNode(XmlDocument doc, XmlElement scenario, SpaceTimeNodeImpl node)
		{
			XmlElement e = doc.CreateElement("node");
			e.SetAttribute("id", node.Name);
			if (!node.ActiveAttrAbsent)
				e.SetAttribute("active", node.Active ? "true" : "false");
			// The isa edge is built from Parent rather than ParentEdge, and it always gets an
			// explicit type.
			if (node.Parent != null)
			{
				XmlElement isa = doc.CreateElement("edge");
				isa.SetAttribute("to", node.Parent.Name);
				isa.SetAttribute("type", "isa");
				e.AppendChild(isa);
			}
			for (int i = 0; i < node.GetEdgeCount(); i++)
			{
				SpaceTimeEdge edge = node.GetEdgeAt(i);
				XmlElement ee = doc.CreateElement("edge");
				ee.SetAttribute("to", edge.Target);
				ee.SetAttribute("type", edge.Type);
				for (int j = 0; j < edge.GetPropertyCount(); j++)
					ee.AppendChild(WriteProperty(doc, edge.GetPropertyAt(j)));
				e.AppendChild(ee);
			}
			for (int i = 0; i < node.GetLocalPropertyCount(); i++)
				e.AppendChild(WriteProperty(doc, node.GetLocalProperty(i)));
			scenario.AppendChild(e);
			// Children follow their parent in the output, so every isa target comes before the
			// node that names it.
			for (int i = 0; i < node.GetChildrenCount(); i++)
				WriteNode(doc, scenario, (SpaceTimeNodeImpl)node.GetChild(i));
		}

		private static XmlElement WriteProperty(XmlDocument doc, SpaceTimeProperty prop)
		{
			XmlElement p = doc.CreateElement("p");
			p.SetAttribute("type", prop.PropertyType);
			if (prop.IsDefault)
				p.SetAttribute("default", "true");
			// An undefined priority is left out, so the reader keeps the default.
			if (prop.Priority != SpaceTimePropertyImpl.PRIORITY_UNDEFINED)
				p.SetAttribute("priority", prop.Priority.ToString());
			// Text that starts with "<" is inserted as markup, so LoadProperty finds it again as a
			// pud or plf element. Other text is escaped. Malformed markup makes InnerXml throw.
			string value = prop.ToString();
			if (value != null && value.StartsWith("<"))
				p.InnerXml = value;
			else
				p.InnerText = value;
			return p;
		}

		#endregion

		#region XML values

		/// <summary>
		/// Reads <c>&lt;p type default priority&gt;VALUE&lt;/p&gt;</c> into a new property that
		/// belongs to no node yet. VALUE is plain text (int, money, string, unknown, absent), a
		/// &lt;pud&gt; or a &lt;plf&gt;.
		/// </summary>
		public static SpaceTimeProperty LoadProperty(SpaceTimeDataAdapterImpl da, XmlNode xn)
		{
			// The definition comes from the type attribute; a type that has no definition gets
			// none.
			SpaceTimeProperty prop = da.CreateProperty(Attr(xn, "type"));
			XmlNode value = null;
			// The last element child is the value, and text around it is ignored.
			foreach (XmlNode child in xn.ChildNodes)
				if (child.NodeType == XmlNodeType.Element)
					value = child;
			if (value != null && value.Name == "pud")
			{
				XmlNode piece = value.SelectSingleNode("piece");
				// A pud whose first piece holds a plf is a distribution over functions. Any other
				// pud is a plain distribution of low, high and nominal items.
				if (piece != null && piece.SelectSingleNode("plf") != null)
					prop.SetUncertainPlf(LoadUncertainPlf(value));
				else
					prop.SetUncertaintyData(LoadUncertainty(value));
			}
			else if (value != null && value.Name == "plf")
			{
				// If any v2 holds a pud, the y values are uncertain. Otherwise the data type is
				// kept when the definition says PLFTIME or PLFDURATION, and in every other case it
				// is stored as PLFINT.
				if (value.SelectSingleNode("v2/pud") != null)
					prop.SetYUncertainPlf(LoadYUncertainPlf(value));
				else
					prop.SetCertainPlf(LoadCertainPlf(value), prop.DataType == SpaceTimePropertyImpl.DATATYPE_PLFTIME
						|| prop.DataType == SpaceTimePropertyImpl.DATATYPE_PLFDURATION ? prop.DataType : SpaceTimePropertyImpl.DATATYPE_PLFINT);
			}
			else
			{
				// Example: "42" on a money property is money 42, on an int property or one without
				// a definition it is int 42, and on a string property it is the text "42". "12.5"
				// or "abc" always stay text.
				string text = xn.InnerText.Trim();
				int number;
				bool isNumber = int.TryParse(text, out number);
				if (isNumber && prop.DataType == SpaceTimePropertyImpl.DATATYPE_MONEY)
					prop.SetMoneyValue(number);
				else if (isNumber && prop.DataType != SpaceTimePropertyImpl.DATATYPE_STRING)
					prop.SetIntValue(number);
				else
					prop.SetStringValue(text);
			}
			string priority = Attr(xn, "priority");
			if (priority != null)
				prop.Priority = int.Parse(priority);
			// default is true only for the exact text "true".
			prop.IsDefault = "true".Equals(Attr(xn, "default"));
			return prop;
		}

		private static XmlNode FindElement(XmlNode xn, string name)
		{
			// Takes the element itself, or else the first descendant with that name in document
			// order.
			if (xn.Name == name)
				return xn;
			return xn.SelectSingleNode(".//" + name);
		}

		/// <summary>
		/// Takes the &lt;plf&gt; element or a node that holds one.
		/// </summary>
		public static CertainPlf LoadCertainPlf(XmlNode xn)
		{
			XmlNode plf = FindElement(xn, "plf");
			CertainPlfImpl result = new CertainPlfImpl();
			XmlNodeList v1 = plf.SelectNodes("v1");
			XmlNodeList v2 = plf.SelectNodes("v2");
			// x and y are paired by position, and both are parsed with double.Parse in the current
			// culture. A v1 with no matching v2 fails at that index.
			for (int i = 0; i < v1.Count; i++)
				result.AddPoint(double.Parse(v1[i].InnerText), double.Parse(v2[i].InnerText));
			return result;
		}

		public static YUncertainPlf LoadYUncertainPlf(XmlNode xn)
		{
			XmlNode plf = FindElement(xn, "plf");
			ArrayList xs = new ArrayList();
			ArrayList ys = new ArrayList();
			XmlNodeList v1 = plf.SelectNodes("v1");
			XmlNodeList v2 = plf.SelectNodes("v2");
			for (int i = 0; i < v1.Count; i++)
			{
				xs.Add(double.Parse(v1[i].InnerText));
				XmlNode pud = v2[i].SelectSingleNode("pud");
				// Each y is either a pud or a plain text value, which is wrapped as a
				// distribution.
				ys.Add(pud != null ? LoadUncertainty(pud) : new UncertaintyDistributionDataImpl(v2[i].InnerText.Trim()));
			}
			return new YUncertainPlfImpl(xs, ys);
		}

		private static UncertainPlf LoadUncertainPlf(XmlNode pud)
		{
			ArrayList probs = new ArrayList();
			ArrayList plfs = new ArrayList();
			foreach (XmlNode piece in pud.SelectNodes("piece"))
			{
				// float.Parse throws when a piece has no prob attribute.
				probs.Add(float.Parse(Attr(piece, "prob")));
				// Each piece's plf is read as a y-uncertain function, so its v2 values may be puds
				// or plain text.
				plfs.Add(LoadYUncertainPlf(piece.SelectSingleNode("plf")));
			}
			return new UncertainPlfImpl(probs, plfs);
		}

		private static UncertaintyDistributionData LoadUncertainty(XmlNode pud)
		{
			ArrayList items = new ArrayList();
			foreach (XmlNode piece in pud.SelectNodes("piece"))
				items.Add(new ItemImpl(float.Parse(Attr(piece, "prob")), Attr(piece, "low"), Attr(piece, "high"),
					Attr(piece, "nominal")));
			return new UncertaintyDistributionDataImpl(items);
		}

		public static XmlElement CreateLinearFunctionElement(CertainPlf plf, XmlDocument doc)
		{
			XmlElement e = doc.CreateElement("plf");
			for (int i = 0; i < plf.Size(); i++)
			{
				// v1 and v2 alternate, and LoadCertainPlf pairs them by position.
				e.AppendChild(doc.CreateElement("v1")).InnerText = plf.GetX(i).ToString();
				e.AppendChild(doc.CreateElement("v2")).InnerText = plf.GetY(i).ToString();
			}
			return e;
		}

		public static XmlElement CreateLinearFunctionElement(YUncertainPlf plf, XmlDocument doc)
		{
			XmlElement e = doc.CreateElement("plf");
			for (int i = 0; i < plf.Size(); i++)
			{
				e.AppendChild(doc.CreateElement("v1")).InnerText = plf.GetX(i).ToString();
				// Each y is written inside v2 as a pud element, which LoadYUncertainPlf reads
				// back.
				e.AppendChild(doc.CreateElement("v2")).AppendChild(CreateUncertaintyElem(plf.GetY(i), doc));
			}
			return e;
		}

		public static XmlElement CreateLinearFunctionElement(UncertainPlf plf, XmlDocument doc)
		{
			// One piece per function under a pud element, the shape that LoadUncertainPlf reads.
			XmlElement e = doc.CreateElement("pud");
			for (int i = 0; i < plf.Size(); i++)
			{
				XmlElement piece = doc.CreateElement("piece");
				piece.SetAttribute("prob", plf.GetItemProb(i).ToString());
				piece.AppendChild(CreateLinearFunctionElement(plf.GetItem(i), doc));
				e.AppendChild(piece);
			}
			return e;
		}

		public static XmlElement CreateUncertaintyElem(UncertaintyDistributionData data, XmlDocument doc)
		{
			XmlElement e = doc.CreateElement("pud");
			for (int i = 0; i < data.Size(); i++)
			{
				Item item = data.GetItem(i);
				XmlElement piece = doc.CreateElement("piece");
				piece.SetAttribute("prob", item.Uncertainty.ToString());
				SetAttr(piece, "low", item.Low);
				SetAttr(piece, "high", item.High);
				SetAttr(piece, "nominal", item.Nominal);
				e.AppendChild(piece);
			}
			return e;
		}

		#endregion

		#region navigation and editing

		public string WorkingPath
		{
			get { return _workingPath; }
		}

		public Parameters GetParameters()
		{
			return _parameters;
		}

		public VendorsManager GetVendorsManager()
		{
			return _vendorsManager;
		}

		public OrdersManager GetOrdersManager()
		{
			return _ordersManager;
		}

		/// <summary>
		/// Searches the whole tree, so nodes added under others later are found too; null when
		/// there is no such node.
		/// </summary>
		public SpaceTimeNode GetNodeById(string id)
		{
			// Roots are searched in load order, each root before its subtree, and the first match
			// wins.
			foreach (SpaceTimeNodeImpl root in _roots)
			{
				if (root.Name.Equals(id))
					return root;
				SpaceTimeNode found = root.FindChild(id);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void AddLeaves(SpaceTimeNode node, ArrayList leaves)
		{
			// A node with no children is its own leaf; nodes that have children are walked but
			// never added.
			if (node.GetChildrenCount() == 0)
				leaves.Add(node);
			for (int i = 0; i < node.GetChildrenCount(); i++)
				AddLeaves(node.GetChild(i), leaves);
		}

		public DMArrayList GetLeafNodesById(string id)
		{
			// Example: for a node with no children, the result is that node alone, unlike
			// LeavesBelow.
			ArrayList leaves = new ArrayList();
			SpaceTimeNode node = GetNodeById(id);
			if (node != null)
				AddLeaves(node, leaves);
			return new DMArrayListImpl(leaves);
		}

		/// <summary>
		/// The leaf rooms, and every other node that a request is assigned or fixed to except the
		/// conference node.
		/// </summary>
		public DMArrayList GetRooms()
		{
			// Empty when the room node is missing or has no children.
			ArrayList rooms = LeavesBelow("room");
			DMArrayList requests = GetRequests();
			for (int i = 0; i < requests.Count(); i++)
			{
				SpaceTimeNode request = (SpaceTimeNode)requests.GetAt(i);
				// A target that is already listed is not added again, so a room that is both a
				// leaf and a target appears once.
				foreach (string type in new string[] {"assignTo", "fixTo"})
				{
					SpaceTimeEdge edge = request.GetEdge(type);
					// Compares string values, because == on two strings compares their text.
					if (edge == null || edge.Target == CONFERENCE_NODE)
						continue;
					SpaceTimeNode target = GetNodeById(edge.Target);
					if (target != null && !rooms.Contains(target))
						rooms.Add(target);
				}
			}
			return new DMArrayListImpl(rooms);
		}

		/// <summary>
		/// The leaf requests: the events.
		/// </summary>
		public DMArrayList GetRequests()
		{
			return new DMArrayListImpl(LeavesBelow("request"));
		}

		/// <summary>
		/// The leaves under the node of that id; none when it has no children.
		/// </summary>
		private ArrayList LeavesBelow(string id)
		{
			ArrayList leaves = new ArrayList();
			SpaceTimeNode node = GetNodeById(id);
			// Example: a request node with no children gives an empty list, not the node itself.
			if (node != null && node.GetChildrenCount() > 0)
				AddLeaves(node, leaves);
			return leaves;
		}

		public int PdefCount()
		{
			return _pdefs.Count;
		}

		public SpaceTimeNodePropertyDef PdefAt(int index)
		{
			return (SpaceTimeNodePropertyDef)_pdefs[index];
		}

		public int EpdefCount()
		{
			return _epdefs.Count;
		}

		public SpaceTimeNodePropertyDef EpdefAt(int index)
		{
			return (SpaceTimeNodePropertyDef)_epdefs[index];
		}

		private static SpaceTimeNodePropertyDef FindPdef(ArrayList pdefs, string id)
		{
			foreach (SpaceTimeNodePropertyDef pdef in pdefs)
				if (pdef.Id.Equals(id))
					return pdef;
			return null;
		}

		/// <summary>
		/// A new property with the node (or else edge) property definition of that name.
		/// </summary>
		public SpaceTimeProperty CreateProperty(string type)
		{
			SpaceTimePropertyImpl prop = new SpaceTimePropertyImpl(type);
			SpaceTimeNodePropertyDef pdef = FindPdef(_pdefs, type);
			// When the type is in neither list, the definition is set to null.
			prop.SetPropertyDefinition(pdef != null ? pdef : FindPdef(_epdefs, type));
			return prop;
		}

		/// <summary>
		/// For the request weight or preference of an association, the property it is about;
		/// otherwise null.
		/// </summary>
		public string GetAssociatedPropertyName(string name)
		{
			// The name is matched against both the weight and the preference, and the first
			// matching association wins.
			foreach (SpaceTimeNodeAssociation a in _associations)
				if (name.Equals(a.RequestWeight) || name.Equals(a.RequestPref))
					return a.Prop;
			return null;
		}

		#endregion

		#region listeners

		public void AddGlobalChangeListener(ChangeListener listener)
		{
			_listeners.Add(listener);
		}

		public bool IsUpdateSuppressed()
		{
			return _updateSuppressed;
		}

		public void NotifyNodeChange(SpaceTimeNode node, NodeChangeSummary summary)
		{
			// The loop runs over a copy, so a listener added during a callback does not break the
			// loop; the new listener is first called on the next change.
			foreach (ChangeListener l in (ArrayList)_listeners.Clone())
				l.WorldStateNodeChanged(node, summary);
		}

		public void NotifyNodeScoreUpdated(SpaceTimeNode node)
		{
			// Only score notifications are held back during loading; NotifyNodeChange does not
			// check this flag.
			if (_updateSuppressed)
				return;
			foreach (ChangeListener l in (ArrayList)_listeners.Clone())
				l.WorldStateNodeScoreUpdated(node.Name, ((SpaceTimeNodeImpl)node).Score);
		}

		public void SetLastOptScoreToUnknown()
		{
			_lastOptScore = SpaceTimeNodeImpl.UNSCORED;
		}

		#endregion

		#region default rules

		public void ApplyDefaultRulesToNode(SpaceTimeNode node)
		{
			// Without the rule engine, nodes are left unchanged.
			if (_defaultRuleApplication != null)
				_defaultRuleApplication.applyRules(node, this);
		}

		public void LoadRoomDefaultRules(string ruleFile)
		{
			// Needs defaultRules to have been true at load, because _defaultRuleApplication exists
			// only then. Rules are loaded before they are initialised.
			_defaultRuleApplication.loadRoomRules(ruleFile);
			_defaultRuleApplication.initRoomRules();
		}

		public void LoadEventDefaultRules(string ruleFile)
		{
			_defaultRuleApplication.loadEventRules(ruleFile);
			_defaultRuleApplication.initEventRules();
		}

		public void SetBumpingPenaltyFunction(CertainPlf plf)
		{
			_bumpingPenaltyFunction = plf;
		}

		public void SetBumpingPenaltyFunctionPriority(int priority)
		{
			_bumpingPenaltyFunctionPriority = priority;
		}

		public CertainPlf BumpingPenaltyFunction
		{
			get { return _bumpingPenaltyFunction; }
		}

		public int BumpingPenaltyFunctionPriority
		{
			get { return _bumpingPenaltyFunctionPriority; }
		}

		#endregion

		#region scores, costs, backup

		public bool ScoreUpdateRequired
		{
			get { return _scoreUpdateRequired; }
			set { _scoreUpdateRequired = value; }
		}

		/// <summary>
		/// The scheduling engine that scores nodes is outside and sets their scores itself; this
		/// reports the last known global score to every listener.
		/// </summary>
		public void UpdateScore()
		{
			// Iterates over a copy of the list, as the node notifications do.
			foreach (ChangeListener l in (ArrayList)_listeners.Clone())
				l.WorldStateGlobalScoreUpdated(_lastOptScore);
		}

		/// <summary>
		/// grass totalCurrentCost = currentRoomsCost + currentVendorsCost (a missing one counts 0).
		/// </summary>
		public void UpdateCurrentTotalCost()
		{
			// Needs the grass node to exist.
			SpaceTimeNode grass = GetNodeById(CONFERENCE_NODE);
			SpaceTimeProperty rooms = grass.GetProperty("currentRoomsCost");
			SpaceTimeProperty vendors = grass.GetProperty("currentVendorsCost");
			// Example: currentRoomsCost 300 with no currentVendorsCost gives 300 + 0 = 300.
			int total = (rooms == null ? 0 : rooms.MoneyValue) + (vendors == null ? 0 : vendors.MoneyValue);
			SpaceTimeProperty prop = grass.GetProperty("totalCurrentCost");
			// A property owned by another node is left alone, and a local property is added to
			// grass instead.
			if (prop != null && prop.OwnerNode == grass)
			{
				((SpaceTimePropertyImpl)prop).IsDerived = true;
				prop.SetMoneyValue(total);
			}
			else
			{
				prop = CreateProperty("totalCurrentCost");
				prop.SetMoneyValue(total);
				((SpaceTimePropertyImpl)prop).IsDerived = true;
				grass.AddProperty(prop);
			}
		}

		public bool BackupRequired
		{
			get { return _backupRequired; }
			set
			{
				_backupRequired = value;
				// Setting false leaves the last request time as it was.
				if (value)
					_lastBackupRequestTime = DateTime.Now;
			}
		}

		public DateTime LastBackupRequestTime
		{
			get { return _lastBackupRequestTime; }
		}

		/// <summary>
		/// Writes the vendor order files and the world state (save/worldstate.stp) into save/.
		/// </summary>
		public void SaveBackup()
		{
			// The lock keeps two SaveBackup calls from writing the same files at once. The flag is
			// cleared before the writes, so a request made during a write sets it again.
			lock (this)
			{
				_backupRequired = false;
				// Does nothing when the folder already exists.
				Directory.CreateDirectory(_workingPath + "/save");
				VendorOrdersLoader.Backup(_vendorsManager, _ordersManager, _workingPath);
				// Written to save/worldstate.stp; the loaded .stp file is not overwritten.
				WriteScenario(_workingPath + "/save/worldstate.stp");
			}
		}

		#endregion

		#region notifications from rooms requests, elicitation and ordering

		public void NotifyRoomsRequested()
		{
			_roomsRequested = true;
		}

		public void NotifyRoomsRequestProcessed(bool worldstateChanged)
		{
			// Clears the request flag and keeps whether the last processed request changed the
			// world state.
			_roomsRequested = false;
			_roomsRequestWorldChanged = worldstateChanged;
		}

		public bool RoomsRequested
		{
			get { return _roomsRequested; }
		}

		public bool RoomsRequestWorldChanged
		{
			get { return _roomsRequestWorldChanged; }
		}

		public void NotifyVendorElicitorDone(string outputFile)
		{
			_vendorElicitorOutput = outputFile;
		}

		public string VendorElicitorOutput
		{
			get { return _vendorElicitorOutput; }
		}

		public void NotifyVendorOrdersPlaced()
		{
		}

		public void NotifyVendorOrdersConfirmed()
		{
			// Nothing in this class clears this flag again.
			_vendorOrdersConfirmed = true;
		}

		public bool VendorOrdersConfirmed
		{
			get { return _vendorOrdersConfirmed; }
		}

		/// <summary>Sends the order changes to the vendors; null when autoOrdering is none.</summary>
		public AutomatedOrdering AutomatedOrdering
		{
			get { return _automatedOrdering; }
		}

		/// <summary>Room requests and reservations exchanged with the scheduler, which reaches it remotely
		/// (the data model server publishes it as RoomRequestor).</summary>
		public RoomRequestor RoomRequestor
		{
			get { return _roomRequestor; }
		}

		#endregion
	}
}
