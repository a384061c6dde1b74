/*
 * Connects the learner to the SpaceTime data model. The constructor builds the world state from
 * the adapter's property definitions, rooms and requests. flushUpdates takes the node and property
 * pairs gathered by learnedPropertyValue and writes each learned distribution back, either into a
 * node property or into a rule's XML, and reloads changed rule files into the adapter. The
 * gathered pairs are cleared after each flush.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using SpaceTime.DataModel;

using DynamicLearning;

namespace IntegratedDynamicLearning {
  public class WorldStateAdapter : WorldState, LearnedValueListener {
    private SpaceTimeDataAdapter adapter = null;

    public void flushUpdates(IntegratedDynamicLearning idl) {
      int ruleCount = 0;
      // Only NodeAdapter nodes and rule effects are written; any other node is passed over.
      foreach(Node nAbstract in updatedNodes.Keys) {
        if(nAbstract is NodeAdapter) {
          NodeAdapter n = (NodeAdapter)nAbstract;
          ArrayList updatedProps = (ArrayList)updatedNodes[n];
          foreach(String propName in updatedProps) {
            if(!specialPropNames.Contains(propName)) {
              SpaceTimeProperty p = n.STNode.GetProperty(propName);
              // A property found through the node but owned by another node is inherited, so this
              // node gets its own property instead and the owner's value is left unchanged.
              if(p == null || !p.OwnerNode.Name.Equals(nAbstract.NodeName)) {
                p = adapter.CreateProperty(propName);
                n.STNode.AddProperty(p);
              }
              try {
                idl.getLearnedPUD(n.NodeName, propName);
                UncertaintyDistributionData udd = idl.getLearnedPUD(n.STNode, propName);
                p.SetUncertaintyData(udd);

              } catch(AbsentPUDException) {
                p.SetStringValue("absent");
              } catch(UnknownPUDException) {
                p.SetStringValue("unknown");
              }
            }
          }
        } else if(nAbstract is DynamicLearning.RuleEffect) {
          DynamicLearning.RuleEffect re = (DynamicLearning.RuleEffect)nAbstract;

          // Rule XML is rewritten only when newDefaultRules is off.
          if(!idl.newDefaultRules) {
            XmlRuleEffect xre = (XmlRuleEffect)re;
            XmlElement el = xre.defElem;
            // The definition element is emptied, then refilled with the learned distribution and
            // given the property name as its type.
            el.RemoveAll();
            DynamicLearning.PUD learned = idl.getLearnedPUD(xre.NodeName,
                xre.PropName);
            el.AppendChild(el.OwnerDocument.ImportNode(learned.toXml(false),true));
            el.SetAttribute("type",xre.PropName);
            ruleCount++;
          }
        }
      }
      // Only when some rule was rewritten are the rule lists saved to temporary files under the
      // working path, loaded back into the adapter and deleted.
      if(ruleCount > 0) {
        String roomRuleFileName = adapter.WorkingPath + "/temp/room1.rul";
        String eventRuleFileName = adapter.WorkingPath + "/temp/event1.rul";

        if(ruleLists["room"] != null) {
          ((DynamicLearning.RuleList)ruleLists["room"]).doc.Save(roomRuleFileName);
          adapter.LoadRoomDefaultRules(roomRuleFileName);
          File.Delete(roomRuleFileName);
        }
        
        if(ruleLists["event"] != null) {
    	((DynamicLearning.RuleList)ruleLists["event"]).doc.Save(eventRuleFileName);
    	adapter.LoadEventDefaultRules(eventRuleFileName);
	File.Delete(eventRuleFileName);
        }
      }
      // A new table, so the next flush sees only changes made after this one.
      updatedNodes = new Hashtable();
    }
    public SpaceTimeNode GetNodeById(String s) {
      return adapter.GetNodeById(s);
    }

    /// <summary>
    /// Registers every property definition with an empty learning range, then builds room and
    /// request nodes. A failure is logged and thrown on, so no partly built world state is used.
    /// </summary>
    public WorldStateAdapter(SpaceTimeDataAdapter adapter) {
      try {
      this.adapter = adapter;
      for(int i=0; i<adapter.PdefCount(); i++) {
        SpaceTimeNodePropertyDef pdef = adapter.PdefAt(i);
        String propName = pdef.Id;
        // In initProp, the type decides whether a property is learned at all.
        types[propName]=pdef.Type;
        learnLower[propName]=int.MaxValue;
        learnUpper[propName]=int.MinValue;
      }
      DMArrayList rooms = adapter.GetRooms();
      for(int i=0; i<rooms.Count(); i++) {
        SpaceTimeNode spaceTimeNode = (SpaceTimeNode)rooms.GetAt(i);
        if(!specialNodeNames.Contains(spaceTimeNode.Name)) {
          DynamicLearning.Node assignNode = new NodeAdapter(this, spaceTimeNode);
          nodes.Add(assignNode.NodeName, assignNode);
        }
      }
      // The node named "room" becomes a root; requests without a parent become roots too, and then
      // the node named "request" is added.
      DynamicLearning.Node roomNode = (DynamicLearning.Node)nodes["room"];
      roots.Add(roomNode);

      DMArrayList requests = adapter.GetRequests();
      for(int i=0; i<requests.Count(); i++) {
        SpaceTimeNode spaceTimeNode = (SpaceTimeNode)requests.GetAt(i);
        if(!specialNodeNames.Contains(spaceTimeNode.Name)) {
          DynamicLearning.Node requestNode = new NodeAdapter(this, spaceTimeNode);
          if(spaceTimeNode.Parent==null) roots.Add(requestNode);
          nodes.Add(requestNode.NodeName, requestNode);
        }
      }
      DynamicLearning.Node requestRoot = (DynamicLearning.Node)nodes["request"];
      roots.Add(requestRoot);

      } catch(Exception ex) {
        Console.Error.WriteLine("WSA: "+ex);
        throw;
      }
    }
    /// <summary>
    /// Builds new adapters for the room and request leaves on every call, and each one is linked
    /// under its registered parent.
    /// </summary>
    public override ArrayList Leafs {
      get {
        ArrayList leaves = new ArrayList();
        DMArrayList roomLeaves = adapter.GetLeafNodesById("room");
        for(int i=0;i<roomLeaves.Count();i++) {
          SpaceTimeNode spaceTimeNode = (SpaceTimeNode)roomLeaves.GetAt(i);
          leaves.Add(new NodeAdapter(this, spaceTimeNode));
        }
        roomLeaves = adapter.GetLeafNodesById("request");
        for(int i=0;i<roomLeaves.Count();i++) {
          SpaceTimeNode spaceTimeNode = (SpaceTimeNode)roomLeaves.GetAt(i);
          leaves.Add(new NodeAdapter(this, spaceTimeNode));
        }
        return leaves;
      }
    }
    /// <summary>
    /// Properties that flushUpdates never writes back.
    /// </summary>
    public static ArrayList specialPropNames = new ArrayList(new String[] {"currentRoomCost", "PerHourCost"});
  }
}
