/*
 * Applies default rules to a world of grass, room and request nodes, writing each rule's effect
 * into node properties. The constructor reads the parameters and may compile a functions source
 * file. It opens the debug log, loads the grass object and parses the rule files into four rule
 * lists, then registers for world changes. The first applyRules call, or the counted
 * applyEventRules call, loads rooms and requests and queues every rule on the objects of its kind;
 * later changes queue only the rules that read a changed property, and applyRules drains an
 * object's queue. Applicability of rules with unknown effects is tracked per object and passed on
 * to registered listeners, one of which may be a learner that supplies learned effects.
 */
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using System.IO;
using System.Xml;
using System.Collections;
using Microsoft.CSharp;
using Ch.Elca.Iiop.Idl;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;

using SpaceTimeMain.DefaultRuleApp.Def;
using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTimeMain.DefaultRuleApp.Variables;




namespace SpaceTimeMain.DefaultRuleApp
{
	/// <summary>
	/// Sits in the middle of the applicability chain: its own rule code raises ApplicabilityStarted
	/// and ApplicabilityStopped, and these are passed to every listener registered here, while node
	/// changes arrive through the ChangeListener methods.
	/// </summary>
	public class DefaultRuleApplication : ApplicabilityChangeSource, ApplicabilityChangeListener, ChangeListener, IIdlEntity
	{
		/// <summary>
		/// Set when a DefaultRuleLearning registers as a listener; the last one registered wins.
		/// While it is null, applyRule skips default values whose effect is unknown.
		/// </summary>
		DefaultRuleLearning learner = null;
		private ArrayList listeners = new ArrayList();
		/// <summary>
		/// Room rules are queued on room objects, event rules on request objects, and cost and
		/// bumping rules on the grass object.
		/// </summary>
		private SortedRuleList roomRules;
		private SortedRuleList eventRules;
		private SortedRuleList costRules;
		private SortedRuleList bumpingRules;

		/// <summary>
		/// Each flag gates one rule file in loadRules; all start true and nothing here changes
		/// them.
		/// </summary>
		bool applyableRoomRules = true;
		bool applyableEventRules = true;
		bool applyableCostRules = true;
		bool applyableBumpingRules = true;
		bool applyableGlobalRules = true;

		/// <summary>
		/// objects keeps every world object in load order and drives the init and applyEventRules
		/// loops; objectMap finds an object by its node for change notifications. A room or request
		/// whose node is already a key goes into objects but not into the map.
		/// </summary>
		private ArrayList objects = new ArrayList();
		private Hashtable objectMap = new Hashtable();
		

		private Assembly functionAssembly;
		private string functionClassName;
		private string functionNamespace;

		private int maxPUDPerPLF;
		private FileStream debugFS;
		private bool debugMode;

		private int maxPriority;
		private int defaultInheritedPriority;

		/// <summary>
		/// Passed to every rule's extractRule, so it must be loaded before any rule file is parsed;
		/// the constructor keeps that order.
		/// </summary>
		private WorldObject grass;

		/// <summary>
		/// While false, applyRule writes effects directly through setRuleEffect and never builds an
		/// XML value through computeRuleEffect.
		/// </summary>
		private static bool USE_XML_MEDIUM = false;
		
		#region SpaceTimeChangeListenerImplementation
		/// <summary>
		/// Queues, on the changed node's own object, the rules of its kind that read each changed
		/// property, then drains that queue. Nodes not in objectMap are ignored; until the first
		/// applyRules call that map holds only grass.
		/// </summary>
		public void WorldStateNodeChanged(SpaceTimeNode node , NodeChangeSummary changeSummary ) 
		{
            // Set by applyRule while it writes a property, so its own writes do not start another
            // round of rule application.
            if (ignoreChanges == true) return; 
			if(changeSummary._propertiesChanged == null) return;

			WorldObject wo = (WorldObject) objectMap[node];

			if(wo != null)
			{
				foreach(Change change in changeSummary._propertiesChanged)
				{
					string propertyChanged = change._sourceId;

					if(wo.isRoom())
					{
						foreach(WorldRule rule in roomRules)
						{
							registerChange(rule, wo, propertyChanged);
						}
					}

					if(wo.isRequest())
					{
						foreach(WorldRule rule in eventRules)
						{
							registerChange(rule, wo, propertyChanged);
						}
					}

					if(wo.isGrass())
					{
						foreach(WorldRule rule in costRules)
						{
							registerChange(rule, wo, propertyChanged);
						}

						foreach(WorldRule rule in bumpingRules)
						{
							registerChange(rule, wo, propertyChanged);
						}

						

						// A change on grass can alter inputs for every room and request, so their
						// rules that read the changed property are queued and applied too, not
						// just the rules of grass itself. A copy is walked, because the first
						// applyRules call loads the world objects into objectMap.
						IEnumerator worldObjectList = new ArrayList(objectMap.Values).GetEnumerator();

						// The grass object is in the map as well, so its queue is drained inside
						// this loop too, each time its turn comes.
						while(worldObjectList.MoveNext())
						{
							WorldObject wObj = (WorldObject)worldObjectList.Current;

							if(wObj.isRequest())
								foreach(WorldRule rule in eventRules)
								{
									registerChange(rule,wObj,propertyChanged);
								}
							if(wObj.isRoom())
								foreach(WorldRule rule in roomRules)
								{
									registerChange(rule,wObj,propertyChanged);
								}
					
							applyRules(wObj, node.GetAdapter());
						}
					}
				}

				// The node overload looks the object up again and first runs the one-time loading
				// if it has not happened.
				applyRules(node, node.GetAdapter());
			}
			
		}

		/// <summary>
		/// The rule's property table is keyed by the property names the rule reads; a rule that
		/// does not read propName is not queued.
		/// </summary>
		public void registerChange(WorldRule rule, WorldObject wo, string propName)
		{
			if(rule.getProperties().ContainsKey(propName))
				wo.getPriorityQueue().Add(rule);
		}

		public void WorldStateNodeAdded(SpaceTimeNode node)
		{
		}

		public void WorldStateGlobalScoreUpdated(double score) {}

		public void WorldStateNodeScoreUpdated(string nodeId, double score) {}

		#endregion

		#region ApplicabilityListenerImplementation

		/// <summary>
		/// Before the listener is added, it is told ApplicabilityStarted for every rule that is
		/// already recorded as applicable on every known object, so it starts with the current
		/// state.
		/// </summary>
		public void AddApplicabilityChangeListener(ApplicabilityChangeListener acl)
		{
			System.Console.Error.WriteLine("LISTEN!!");

			if(acl is DefaultRuleLearning)
				learner = (DefaultRuleLearning) acl;
			
			IEnumerator worldObjects = objectMap.Values.GetEnumerator();

			while(worldObjects.MoveNext())
			{
				WorldObject wo = (WorldObject) worldObjects.Current;

				foreach(IRule rule in wo.ApplicabilityTable.Keys)
				{
					acl.ApplicabilityStarted(wo,rule);
				}
			}

			listeners.Add(acl);
		}
		public void RemoveApplicabilityChangeListener(ApplicabilityChangeListener acl)
		{
			listeners.Remove(acl);
		}

		/// <summary>
		/// Raised by this class's init and apply code and passed to each listener in the order they
		/// registered.
		/// </summary>
		public void ApplicabilityStarted(Node node, DynamicLearningAdapter.Rule rule)
		{
			foreach(ApplicabilityChangeListener acl in listeners)
			{
				acl.ApplicabilityStarted(node, rule);
			}
		} 

		public void ApplicabilityStopped(Node node, DynamicLearningAdapter.Rule rule)
		{
			foreach(ApplicabilityChangeListener acl in listeners)
			{
				acl.ApplicabilityStopped(node, rule);
			}
		} 

		#endregion

		#region RuleApplication API functions.

		/// <summary>
		/// The rule lists must exist before loadRules fills them, and loadGrassObject must run
		/// before loadRules because every extractRule call receives the grass object. With a null
		/// functions file name, functionAssembly stays null and ExecuteFunction returns null.
		/// </summary>
		public DefaultRuleApplication(SpaceTimeDataAdapter worldStateDataInput, string functionsFileNameInput, string functionClassNameInput, string functionNameSpaceInput)
		{
			System.Console.Error.WriteLine("CONST");
			
			eventRules = new SortedRuleList();
			roomRules = new SortedRuleList();
			costRules = new SortedRuleList();
			bumpingRules = new SortedRuleList();

			// set up parameters from world state parameters object
			Parameters ruleApplicationParameters = worldStateDataInput.GetParameters();
			if(functionsFileNameInput != null)
				functionAssembly = BuildAssembly(functionsFileNameInput);
			functionClassName = functionClassNameInput;
			functionNamespace = functionNameSpaceInput;
			maxPUDPerPLF = ruleApplicationParameters.defaultRuleGranularity;
			maxPriority = ruleApplicationParameters.maxPriority;
			defaultInheritedPriority = ruleApplicationParameters.inheritedPriorityVal;
			debugMode = ruleApplicationParameters.debugModeOn;


			// Whatever the parameter says, debug mode is on from here, so the log below is always
			// opened.
			debugMode = true;

			Debug.setDebugMode(debugMode);
			// set up a global log file.
			if(debugMode)
			{
				// The debug directory under WorkingPath must already exist. FileMode.Create
				// truncates an earlier log. Shared, so that a second world loaded from the same
				// folder can open it too.
				debugFS = new FileStream(worldStateDataInput.WorkingPath + "/debug/fastRules.txt", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
				// AutoFlush writes each log line to the file as soon as it is logged.
				Debug.setDebuggingLog(new System.IO.StreamWriter(debugFS) { AutoFlush = true });
			}
			
			loadGrassObject(worldStateDataInput);	
			loadRules(worldStateDataInput);
			
			// Registered last, so change notifications only arrive once the rules are loaded.
			worldStateDataInput.AddGlobalChangeListener(this);
		}

		public void loadGrassObject(SpaceTimeDataAdapter worldStateDataInput)
		{
			SpaceTimeNode node = worldStateDataInput.GetNodeById("grass");
			// loadWorldObjects calls loadGrassObject again, and the key check keeps the second
			// call from adding a second grass object to the list or the map.
			if(!objectMap.ContainsKey(node))
			{
				grass = new WorldObject(ref node,"grass");
				objects.Add(grass);
				objectMap.Add(node, grass);
			}
		}

		/// <summary>
		/// Runs once, under the init flag in the apply methods, and turns every room and request
		/// node into a world object of that kind.
		/// </summary>
		public void loadWorldObjects(SpaceTimeDataAdapter worldStateDataInput)
		{
			loadGrassObject(worldStateDataInput);

			SpaceTimeNode node;

			DMArrayList rooms = worldStateDataInput.GetRooms();
			DMEnumerator roomEnum = rooms.GetEnumerator();
			while(roomEnum.MoveNext())
			{
				node = (SpaceTimeNode) roomEnum.Current();
				WorldObject p = new WorldObject(ref node,"room");
				objects.Add(p);
				if(!objectMap.ContainsKey(node))
					objectMap.Add(node,p);
			}

			DMArrayList events = worldStateDataInput.GetRequests();
			DMEnumerator eventEnum = events.GetEnumerator();
			while(eventEnum.MoveNext())
			{
				node = (SpaceTimeNode) eventEnum.Current();
				WorldObject e = new WorldObject(ref node,"request");
				objects.Add(e);
				if(!objectMap.ContainsKey(node))
					objectMap.Add(node,e);

			}
		}
		/// <summary>
		/// All files are read from the db folder under WorkingPath. The event, room and global
		/// loaders catch only IOException and then leave their lists as they were; the cost and
		/// bumping loaders catch nothing, so a missing file there throws out of the constructor.
		/// </summary>
		public void loadRules(SpaceTimeDataAdapter worldStateDataInput)
		{
			if(applyableEventRules)
				loadEventRules(worldStateDataInput.WorkingPath + "/db/event.rul");

			if(applyableRoomRules)
				loadRoomRules(worldStateDataInput.WorkingPath + "/db/room.rul");

			if(applyableBumpingRules)
				loadBumpingRules(worldStateDataInput.WorkingPath + "/db/bumpFunction.cmr");

			if(applyableCostRules)
				loadCostRules(worldStateDataInput.WorkingPath + "/db/costFunction.ord");

			if(applyableGlobalRules)
				loadGlobalRules(worldStateDataInput.WorkingPath +"/db/global.rul");

		}

		/// <summary>
		/// Needs loadWorldObjects first, because each init method walks the object list to attach
		/// rules to objects.
		/// </summary>
		public void initRules()
		{
			initEventRules();

			initRoomRules();

			initBumpingRules();
			
			initCostRules();

		}

			
			
		/// <summary>
		/// One file holds rules of all kinds, sorted into the lists by the type attribute. An
		/// element whose type is missing or unknown is skipped, and a deprecated rule is parsed and
		/// given its owner but never added.
		/// </summary>
		public void loadGlobalRules(string filename)
		{
			XmlDocument globalRulesDoc = new XmlDocument();
			
			try
			{


				XmlTextReader reader = new XmlTextReader(filename);
				// A null resolver stops the reader from fetching external DTDs or entities that
				// the file refers to.
				reader.XmlResolver = null;
				globalRulesDoc.Load(reader); 
			}
			catch(IOException ioe)
			{
				Console.Error.WriteLine("Error loading global rules");
				Console.Error.WriteLine(ioe);
				return;
			}
			
			// "//rule" selects rule elements at any depth in the document.
			XmlNodeList rules = globalRulesDoc.SelectNodes(XMLELEM_RULE_LIST);
				
			foreach(XmlElement rule in rules)
			{
				string ruleType = rule.GetAttribute("type");

				switch(ruleType)
				{
					case "room":
						RoomRule rRule = RoomRule.extractRule(rule, grass);
						rRule.setOwner(this);
						if(!rRule.Deprecated)
							roomRules.Add(rRule);
						break;

					case "event":
						EventRule eRule = EventRule.extractRule(rule, grass);
						eRule.setOwner(this);
						if(!eRule.Deprecated)
							eventRules.Add(eRule);

						break;
					case "cost":
						CostRule cRule = CostRule.extractRule(rule, grass);
						cRule.setOwner(this);
						if(!cRule.Deprecated)
							costRules.Add(cRule);
						
						break;
					case "bumping":
						BumpingRule brule = BumpingRule.extractRule(rule, grass);
						brule.setOwner(this);
						if(!brule.Deprecated)
							bumpingRules.Add(brule);
						break;
				}

			}
		}
		
		public void loadEventRules(string filename)
		{
			
			XmlDocument eventRulesDoc = new XmlDocument();
			
			try
			{


				XmlTextReader reader = new XmlTextReader(filename);
				reader.XmlResolver = null;
				eventRulesDoc.Load(reader); 
			}
			catch(IOException ioe)
			{
				Console.Error.WriteLine("Error loading event rules");
				Console.Error.WriteLine(ioe);
				return;
			}
			
			XmlNodeList rules = eventRulesDoc.SelectNodes(XMLELEM_RULE_LIST);
				
			foreach(XmlNode rule in rules)
			{
				EventRule eRule = EventRule.extractRule(rule, grass);
				eRule.setOwner(this);
				if(!eRule.Deprecated)
					eventRules.Add(eRule);
			}

		}

		/// <summary>
		/// For each event rule and each request object: queues the rule, registers it on every
		/// object property the rule reads, and for a rule with unknown effect records whether it
		/// applies now and reports it if so.
		/// </summary>
		public void initEventRules()
		{

			IEnumerator ruleList = eventRules.GetEnumerator();
			while(ruleList.MoveNext())
			{
				EventRule rule = (EventRule) ruleList.Current;
				// A fresh enumerator for each rule, since the one from the previous rule is used
				// up.
				ObjectEnumerator objectEnum = new ObjectEnumerator(objects.GetEnumerator());

				while(objectEnum.MoveNextRequest())
				{
					WorldObject wo = (WorldObject) objectEnum.Current;
					wo.getPriorityQueue().Add(rule);
					Hashtable properties = rule.getProperties();
					IDictionaryEnumerator ruleEnum = properties.GetEnumerator();
					while(ruleEnum.MoveNext())
					{
						ObjectProperty p = wo.getProperty((string)ruleEnum.Key); 

						if(p != null)
							p.addRule(ref rule);
					}

					if(rule.hasUnknownEffect())
					{
						bool applicable = rule.checkApplicability(wo.getNode());

						Console.Error.WriteLine("ERule: " + rule.getName() + " is applicable to: " + wo.getNode().GetDisplayName() + "?  " + applicable);
						if(applicable)
						{
							// A rule is a key of ApplicabilityTable only while it applies;
							// applyRules compares this against the next check to find when it
							// starts and stops applying.
							wo.ApplicabilityTable.Add(rule,true);
							ApplicabilityStarted(wo,rule);
						}
					}
				}
			}
		}
		
		public void loadRoomRules(string filename)
		{
			XmlDocument roomRulesDoc = new XmlDocument();
			
			try
			{


				XmlTextReader reader = new XmlTextReader(filename);
				reader.XmlResolver = null;
				roomRulesDoc.Load(reader); 
			}
			catch(IOException ioe)
			{
				Console.Error.WriteLine("Error loading room rules");
				Console.Error.WriteLine(ioe);
				return;
			}
			
			XmlNodeList rules = roomRulesDoc.SelectNodes(XMLELEM_RULE_LIST);
				
			foreach(XmlNode rule in rules)
			{
				RoomRule rRule = RoomRule.extractRule(rule, grass);
				rRule.setOwner(this);
				if(!rRule.Deprecated)
					roomRules.Add(rRule);
			}

		}

		/// <summary>
		/// Same steps as initEventRules, for room rules on room objects.
		/// </summary>
		public void initRoomRules()
		{

			IEnumerator ruleList = roomRules.GetEnumerator();
			while(ruleList.MoveNext())
			{
				RoomRule rule = (RoomRule) ruleList.Current;
				ObjectEnumerator objectEnum = new ObjectEnumerator(objects.GetEnumerator());

				while(objectEnum.MoveNextRoom())
				{
					WorldObject wo = (WorldObject) objectEnum.Current;
					wo.getPriorityQueue().Add(rule);
					Hashtable properties = rule.getProperties();
					IDictionaryEnumerator ruleEnum = properties.GetEnumerator();
					while(ruleEnum.MoveNext())
					{
						ObjectProperty p = wo.getProperty((string)ruleEnum.Key); 

						if(p != null)
							p.addRule(ref rule);
					}

					if(rule.hasUnknownEffect())
					{
						bool applicable = rule.checkApplicability(wo.getNode());

						Console.Error.WriteLine("RRule: " + rule.getName() + " is applicable to: " + wo.getNode().GetDisplayName() + "?  " + applicable);
						if(applicable)
						{
							wo.ApplicabilityTable.Add(rule,true);
							ApplicabilityStarted(wo,rule);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the event and room loaders, a missing or malformed file throws from here.
		/// </summary>
		public void loadCostRules(string filename)
		{
			XmlTextReader reader = new XmlTextReader(filename);
			reader.XmlResolver = null;
			XmlDocument costRulesDoc = new XmlDocument();
			costRulesDoc.Load(reader);
			XmlNodeList rules = costRulesDoc.SelectNodes(XMLELEM_RULE_LIST);
				
			foreach(XmlNode rule in rules)
			{
				CostRule cRule = CostRule.extractRule(rule, grass);
				cRule.setOwner(this);
				if(!cRule.Deprecated)
					costRules.Add(cRule);
			}
		}

		/// <summary>
		/// Same steps as initEventRules, for cost rules on the grass object; the local grass hides
		/// the field of that name.
		/// </summary>
		public void initCostRules()
		{

			IEnumerator ruleList = costRules.GetEnumerator();
			while(ruleList.MoveNext())
			{
				CostRule rule = (CostRule) ruleList.Current;
				ObjectEnumerator objectEnum = new ObjectEnumerator(objects.GetEnumerator());

				while(objectEnum.MoveNextGrass())
				{
					
					
					WorldObject grass = (WorldObject) objectEnum.Current;
					grass.getPriorityQueue().Add(rule);
					Hashtable properties = rule.getProperties();
					IDictionaryEnumerator ruleEnum = properties.GetEnumerator();
					while(ruleEnum.MoveNext())
					{
						ObjectProperty p = grass.getProperty((string)ruleEnum.Key); 

						if(p != null)
							p.addRule(ref rule);
					}

					if(rule.hasUnknownEffect())
					{
						bool applicable = rule.checkApplicability(grass.getNode());

						Console.Error.WriteLine("RRule: " + rule.getName() + " is applicable to: " + grass.getNode().GetDisplayName() + "?  " + applicable);
						if(applicable)
						{
							grass.ApplicabilityTable.Add(rule,true);
							ApplicabilityStarted(grass,rule);
						}
					}

				}
			}
		}

		
		public void loadBumpingRules(string filename)
		{
			XmlTextReader reader = new XmlTextReader(filename);
			reader.XmlResolver = null;
			XmlDocument bumpingRulesDoc = new XmlDocument();
			bumpingRulesDoc.Load(reader);
			XmlNodeList rules = bumpingRulesDoc.SelectNodes(XMLELEM_RULE_LIST);
				
			foreach(XmlNode rule in rules)
			{
				BumpingRule bRule = BumpingRule.extractRule(rule, grass);
				bRule.setOwner(this);
				if(!bRule.Deprecated)
					bumpingRules.Add(bRule);
			}
		}

		/// <summary>
		/// Same steps as initCostRules, for bumping rules on the grass object.
		/// </summary>
		public void initBumpingRules()
		{
			IEnumerator ruleList = bumpingRules.GetEnumerator();
			while(ruleList.MoveNext())
			{
				BumpingRule rule = (BumpingRule) ruleList.Current;
				ObjectEnumerator objectEnum = new ObjectEnumerator(objects.GetEnumerator());

				while(objectEnum.MoveNextGrass())
				{
					WorldObject grass = (WorldObject) objectEnum.Current;
					grass.getPriorityQueue().Add(rule);
					Hashtable properties = rule.getProperties();
					IDictionaryEnumerator ruleEnum = properties.GetEnumerator();
					while(ruleEnum.MoveNext())
					{
						ObjectProperty p = grass.getProperty((string)ruleEnum.Key); 

						if(p != null)
							p.addRule(ref rule);
					}

					if(rule.hasUnknownEffect())
					{
						bool applicable = rule.checkApplicability(grass.getNode());

						Console.Error.WriteLine("RRule: " + rule.getName() + " is applicable to: " + grass.getNode().GetDisplayName() + "?  " + applicable);
						if(applicable)
						{
							grass.ApplicabilityTable.Add(rule,true);
							ApplicabilityStarted(grass,rule);
						}
					}

				}

			}
		}

		#endregion
		#region ApplyRules API functions.
		/// <summary>
		/// Nodes with no world object in objectMap are ignored after the one-time loading.
		/// </summary>
		public void applyRules(SpaceTimeNode node, SpaceTimeDataAdapter worldStateDataInput)
		{
            if (ignoreChanges == true) return; 
			if(!init)
			{
				
				loadWorldObjects(worldStateDataInput);
				initRules();
				init = true;
			}

			WorldObject worldObject = (WorldObject) objectMap[node];

			if(worldObject != null)
				applyRules(worldObject,worldStateDataInput);
		}
		public void applyRules(WorldObject worldObject, SpaceTimeDataAdapter worldStateDataInput)
		{
            if (ignoreChanges == true) return; 
			if(!init)
			{
				
				loadWorldObjects(worldStateDataInput);
				initRules();
				init = true;
			}

			IRule rule;
			// Runs until getTop returns null. A rule queued again while its effects are being
			// written is handled within the same call.
			while((rule = worldObject.getPriorityQueue().getTop()) != null)
			{
				// Starts at the rule's own priority and goes into applyRule by reference as the
				// priority of the values it writes.
				int appPriority = rule.getPriority();
				Hashtable validVariables = new Hashtable();
				ArrayList specifiedVariables = new ArrayList();

				bool condCheck = rule.checkApplicability(worldObject.getNode());
					
				if(condCheck)
					applyRule(worldObject, rule, ref appPriority, validVariables, specifiedVariables, worldStateDataInput);

				if(rule.hasUnknownEffect())
				{
					// Only changes are reported. Absent and now applicable: the rule is added and
					// Started is raised. Present and no longer applicable: it is removed and
					// Stopped is raised. Present and still applicable, or absent and still not:
					// nothing happens.
					bool appliedPrevious = (worldObject.ApplicabilityTable[rule] != null);

					if(!appliedPrevious)
					{
						if(condCheck)
						{
							worldObject.ApplicabilityTable.Add(rule,true);
							ApplicabilityStarted(worldObject, rule);
						}
					} 

					if ((appliedPrevious) && (!condCheck))
					{
						worldObject.ApplicabilityTable.Remove(rule);
						ApplicabilityStopped(worldObject, rule);
					}
				}
			}
		}

		/// <summary>
		/// Handles each default value of the rule in turn, writing the property named by its type.
		/// An unknown effect takes the learner's distribution; otherwise the rule's computations
		/// and variables are gathered into a table from which the value is computed.
		/// </summary>
		public void applyRule(WorldObject worldObject, IRule rule, ref int appPriority,Hashtable validVariables, ArrayList specifiedVariables, SpaceTimeDataAdapter worldStateDataInput)
		{
			string modifiedPropertyName = "";
			
			UncertaintyDistributionData eudd;
			int currpriority = -1000;
			foreach(Defaults defaultVal in rule.getDefaultValues().Values)
			{
				modifiedPropertyName = defaultVal.getType();

				SpaceTimeProperty exProperty = worldObject.getNode().GetProperty(modifiedPropertyName);
				if(exProperty != null)
					currpriority = exProperty.Priority;
                
				


				if (defaultVal.UnknownEffect)
				{
					if(learner!=null)
					{
						
				
						UncertaintyDistributionData modifiedPropertyUdd = learner.getLearnedEffect(rule,modifiedPropertyName);
						string name = modifiedPropertyName;

						SpaceTimeProperty cProp = worldObject.getNode().GetProperty(name);
						// A property found on the node but owned by another node is not changed; a
						// local property of the same name is created on this node and written
						// instead.
						if(cProp == null || !cProp.OwnerNode.Name.Equals(worldObject.getNode().Name))
						{
							cProp = worldStateDataInput.CreateProperty(name);
							worldObject.getNode().AddProperty(cProp);
						}
			
						cProp.SetUncertaintyData(modifiedPropertyUdd);
						cProp.Priority = appPriority;
						cProp.IsDefault = true;
					}
				}
				else
				{
					string valxml = null;
					
					// Maps computation ids and variable names to values. Hashtable.Add throws if a
					// variable name repeats or equals a computation id.
					Hashtable copiedValues = new Hashtable();
					ArrayList variables = rule.getVariables();


					foreach(IComputation comp in defaultVal.getComputations())
					{
						copiedValues.Add(comp.getId(), new UncomputedValue(comp.getId(),comp));
					}

					foreach(Variable item in variables)
					{
						// A variable with no property on the object uses its own Value. An int
						// stored as an uncertainty distribution gives its minimum as a double, so
						// a distribution with minimum 3 becomes DoubleValue 3.0. Other data types
						// add no entry for the variable.
						SpaceTimeProperty devar = item.getValue(worldObject);
						if(devar == null)
							copiedValues.Add(item.getVariableName(), new Value(item.Value));
						else
						{
							if(devar.DataType == SpaceTimePropertyImpl.DATATYPE_INT)
							{
								if(devar.StoredDataType == SpaceTimePropertyImpl.STOREDDATA_PUD)
								{
									eudd = devar.GetUncertaintyData();
									copiedValues.Add(item.getVariableName(), new DoubleValue((double) eudd.GetMin()));
								}
								else
									copiedValues.Add(item.getVariableName(), new IntValue(devar.IntValue));
							}

							if(devar.DataType == SpaceTimePropertyImpl.DATATYPE_MONEY)
								copiedValues.Add(item.getVariableName(), new IntValue(devar.MoneyValue));

							if(devar.DataType == SpaceTimePropertyImpl.DATATYPE_STRING)
								copiedValues.Add(item.getVariableName(), new Value(devar.StringValue));
						}
				
					}

					XmlNode valueDoc = null;
					if (USE_XML_MEDIUM)
						valueDoc = ((WorldRule) rule).computeRuleEffect(copiedValues);
					else
					{
						// Cost and bumping rules write their own effect through the adapter; every
						// other rule kind takes the default-value path below.
						bool do_old = true;
						if(rule is CostRule)
						{
							((CostRule) rule).setRuleEffect(copiedValues,worldStateDataInput);
							do_old = false;
						}
						if(rule is BumpingRule)
						{
							((BumpingRule) rule).setRuleEffect(copiedValues,worldStateDataInput);
							do_old = false;
						}
						if(do_old) 
						{
							// Raised before the property is created or written, so the change
							// notifications from AddProperty and setRuleEffect are ignored by
							// WorldStateNodeChanged and applyRules. It is lowered again after the
							// write, also when the write throws.
							ignoreChanges = true; 
							try
							{

								string name = modifiedPropertyName;
                        SpaceTimeProperty cProp = worldObject.getNode().GetProperty(name);

						if(cProp == null || !cProp.OwnerNode.Name.Equals(worldObject.getNode().Name))
						{
							cProp = worldStateDataInput.CreateProperty(name);
							worldObject.getNode().AddProperty(cProp);
						}
			
						// Written only when the rule outranks the stored value, or ties with a
						// value that is itself a default. Stored priority 5, not default, rule 5:
						// kept. Stored 5 as default, rule 5: overwritten. Rule 6: overwritten
						// either way.
						if((appPriority > cProp.Priority) || ((cProp.IsDefault) &&(appPriority == cProp.Priority)))
						{
							defaultVal.setRuleEffect(copiedValues, cProp);
							cProp.Priority = appPriority;
							cProp.IsDefault = true;


						}
							}
							finally
							{
								ignoreChanges = false; 
							}
						}
					}

					// Only the XML path sets valueDoc. If writing it throws, the exception is
					// logged and the rule's remaining default values are not handled.
					if(valueDoc != null)
					{
						try
						{
							if(!modifiedPropertyName.Equals(""))
								SetPropertyValue(valueDoc.OuterXml, modifiedPropertyName, worldObject.getNode(), worldStateDataInput, appPriority);
						}
						catch(Exception e)
						{
							Debug.WriteLine("An exception occurred: {0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
							return;
						}
					}

					Debug.WriteLine(valxml);
					if(valxml != null)
					{
						try
						{
							if(!modifiedPropertyName.Equals(""))
								SetPropertyValue(valxml, modifiedPropertyName, worldObject.getNode(), worldStateDataInput, appPriority);
						}
						catch(Exception e)
						{
							Debug.WriteLine("An exception occurred: {0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
							return;
						}
					}
				

				}//if UnknownEffect...else...



			}

		}
		#endregion
		#region Private methods used by the API, typically RuleApplication methods.

		/// <summary>
		/// Nothing happens when the object has no property of that name; otherwise every rule
		/// registered on it is queued on the object again.
		/// </summary>
		public void handleChange(WorldObject worldObject, IRule rule, string changedProperties)
		{
			ObjectProperty p = worldObject.getProperty(changedProperties);
			if(p != null)
			{
				ArrayList rules = p.getRules();
				p.deleteRule(changedProperties);
				IEnumerator ruleArray = rules.GetEnumerator();
				while(ruleArray.MoveNext())
				{
					worldObject.getPriorityQueue().Add(ruleArray.Current);
				}
			}
		}

		/// <summary>
		/// Wraps the value in a p element with the node name, property type, default flag and
		/// priority, then replaces the node's local property with the one loaded from it. Node
		/// "R1", type "cost", priority 3 gives &lt;p nodeName="R1" type="cost" default="true"
		/// priority="3"&gt;…&lt;/p&gt;. The adapter and node must be the Impl classes, or the casts
		/// throw.
		/// </summary>
		private void SetPropertyValue(string valueXml, string modifiedPropertyName,SpaceTimeNode currNode, SpaceTimeDataAdapter worldData, int appPriority)
		{
			valueXml = "<p nodeName=\""+currNode.Name+"\" type=\""+modifiedPropertyName+"\" default=\"true\" priority=\""+appPriority+"\">"+valueXml+"</p>";

			XmlDocument valDoc = new XmlDocument();
			valDoc.XmlResolver = null;
			valDoc.LoadXml(valueXml);

			SpaceTimeProperty n = SpaceTimeDataAdapterImpl.LoadProperty((SpaceTimeDataAdapterImpl) worldData, valDoc.DocumentElement);

			((SpaceTimeNodeImpl)currNode).RemoveLocalProperty(modifiedPropertyName);
			currNode.AddProperty(n);
		}

		/// <summary>
		/// The node must already have the property form LoadProperty reads, as no wrapper is added.
		/// </summary>
		private void SetPropertyValue(XmlNode valueDoc, string modifiedPropertyName,SpaceTimeNode currNode, SpaceTimeDataAdapter worldData, int appPriority)
		{
			SpaceTimeProperty n = SpaceTimeDataAdapterImpl.LoadProperty((SpaceTimeDataAdapterImpl) worldData, valueDoc);
			((SpaceTimeNodeImpl)currNode).RemoveLocalProperty(modifiedPropertyName);
			currNode.AddProperty(n);
		}
		#endregion


		#region Private Methods that may be used sometime.

		/// <summary>
		/// These getters return the parameter values read in the constructor.
		/// </summary>
		public int getMaxPUDPerPLF()
		{
			return maxPUDPerPLF;
		}

		public int getMaxPriority()
		{
			return maxPriority;
		}

		public int getDefaultInheritedPriority()
		{
			return defaultInheritedPriority;
		}

		/// <summary>
		/// Compiles the file in memory into a library. Any compile error throws an Exception
		/// listing each error's line, column and text, which ends construction.
		/// </summary>
		private Assembly BuildAssembly(string fileNameInput)
		{


			// Build the parameters for source compilation.
			CSharpCodeProvider codeProvider = new CSharpCodeProvider();

			ICodeCompiler compiler = codeProvider.CreateCompiler();
            CompilerParameters cp = new CompilerParameters();

			cp.GenerateExecutable =  false;
			cp.GenerateInMemory   =  true;
			// The functions may call the library's own helpers (SpaceTime.Utilities).
			cp.ReferencedAssemblies.Add(typeof(SpaceTime.Utilities.MathUtilities).Assembly.Location);

			// Invoke compilation.
			CompilerResults cr = compiler.CompileAssemblyFromFile(cp,fileNameInput);

			if(cr.Errors.HasErrors)
			{
				System.Text.StringBuilder errors = new System.Text.StringBuilder("Compiler Errors :\r\n");
				foreach (CompilerError err in cr.Errors)
					errors.AppendFormat("Line {0},{1}\t: {2}\n", err.Line, err.Column, err.ErrorText);


				throw new Exception(errors.ToString());
			}

			return cr.CompiledAssembly;
		}

		/// <summary>
		/// A missing assembly, namespace, class name or function name gives null with a debug
		/// message. A static call looks the type up and invokes with a null target; otherwise an
		/// instance is made with the parameterless constructor. GetMethod matches by name only, so
		/// overloads of one name throw. Load and invoke failures are logged, then rethrown.
		/// </summary>
		public Object ExecuteFunction(string functionName, bool isStatic, params Object[] args)
		{
			if(functionAssembly == null)
			{
				Debug.WriteLine("\nError: Could not execute code because Assembly was null.  This is possibly due to the file name for the code to compile being missing.\n");
				return null; 
			}
			if(functionNamespace == null || functionNamespace.Equals(""))
			{
				Debug.WriteLine("\nError: Namespace for functions to be executed from file was missing or blank.\n");
				return null;
			}
			if(functionClassName == null || functionClassName.Equals(""))
			{
				Debug.WriteLine("\nError: Class name for functions to be executed from file was missing or blank.\n");
				return null;
			}
			if(functionName == null || functionName.Equals(""))
			{
				Debug.WriteLine("\nError: Function name for function to be executed from file was missing or blank.\n");
				return null;
			}
			
			Object o = null;
			object instancemember = null; // NULL if static
			
			Type member = null; 
			
			
			try
			{
				if (isStatic)
					// Lookup a class type within the assembly, or create an instance of it.
					member = functionAssembly.GetType (functionNamespace + "."    + functionClassName);
				else
				{
					instancemember = functionAssembly.CreateInstance(functionNamespace + "." + functionClassName);
					member = instancemember.GetType();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("ERROR: problem loading class: " + functionNamespace + "." +functionClassName);
				throw e;
			}
						
			try
			{
				System.Reflection.MethodInfo mi = member.GetMethod(functionName);
				
				string argText = "";
				foreach(Object arg in args)
					argText += arg.ToString() + ", ";

				o = mi.Invoke(instancemember,args);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("ERROR: problem invoking function: " +functionName);
				throw e;
			}
			
			return o;
		}

		public bool applyEventRules(SpaceTimeDataAdapter worldData, XmlNode rulesDocInput, ArrayList validEvents)
		{
			objectCount++;
			
			// On every call except the one where the static counter, shared by all instances,
			// equals 84, this returns true without doing anything. The world objects are loaded
			// and the rules attached only if no rule application has done so already.
			if(objectCount != 84)
				return true;
			
			if(!init)
			{
				loadWorldObjects(worldData);
				initRules();
				init = true;
			}

			// Drains the queue of every loaded object, grass included, in load order.
			IEnumerator list = objects.GetEnumerator();

			while(list.MoveNext())
			{
				applyRules((WorldObject)list.Current,worldData);
			}
			Console.Error.WriteLine("AND");
			return true;
		}

		bool init = false;
		/// <summary>
		/// Like applyCostRules and applyBumpingRules below, returns true without touching the
		/// world.
		/// </summary>
		public bool applyRoomRules(SpaceTimeDataAdapter worldDataInput, XmlNode rulesDocInput, ArrayList validRoomsInput)
		{
			return true;
		}

		public bool applyCostRules(SpaceTimeDataAdapter worldData, XmlNode rulesDoc, int functionPriority)
		{
			return true;
		}

		public bool applyBumpingRules(SpaceTimeDataAdapter worldData, XmlNode rulesDoc, int functionPriority)
		{
			return true;
		}
		/// <summary>
		/// True only while applyRule writes a property; the finally block there resets it.
		/// </summary>
		bool ignoreChanges = false;
		private static readonly string XMLELEM_RULE_LIST = "//rule";
		/// <summary>
		/// Static, so calls of applyEventRules on every instance share it; it is never reset.
		/// </summary>
		private static int objectCount = 0;

		#endregion
	}
}
