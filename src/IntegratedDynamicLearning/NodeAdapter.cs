/*
 * Wraps a SpaceTimeNode as a learning node. The constructor links the node under its parent,
 * creating and registering any missing parents recursively up the chain, then parses each of its
 * properties through initProp. The strings "unknown" and "absent" map to shared instances, stored
 * distributions become arrays of pieces, and int or money values become delta functions.
 */
using System;
using SpaceTime.DataModel;

namespace IntegratedDynamicLearning {
  public class NodeAdapter : DynamicLearning.Node {
    private SpaceTimeNode stn = null;
    public SpaceTimeNode STNode {get{return stn;}}
    
    /// <summary>
    /// The caller registers this node in ws.nodes; this constructor registers only the parents it
    /// creates.
    /// </summary>
    public NodeAdapter(WorldStateAdapter ws, SpaceTimeNode stn) {
      this.stn = stn;
      if(stn.Parent!=null) {
        String parName = stn.Parent.Name;
        DynamicLearning.Node parNode = (DynamicLearning.Node)ws.nodes[parName];
        if(parNode == null) {
          SpaceTimeNode parStn = ws.GetNodeById(parName);
          parNode = new NodeAdapter(ws, parStn);
          ws.nodes.Add(parNode.NodeName, parNode);
        }
        initParent(parNode);
      }

      DMArrayList propNames = stn.GetPropertyNames();
      for(int i=0; i<propNames.Count(); i++) {
        String propName = (String)propNames.GetAt(i);
        try {
          // A failure is logged with the node and property name and then thrown on.
          initProp(propName, stn, ws);
        } catch(Exception ex) {
          Console.Error.WriteLine("INITPROP: "+NodeName+"/"+propName);
          Console.Error.WriteLine("INITPROPEX: "+ex);
          throw ex;
        }
      }
    }

    public override DynamicLearning.ArrayPUD parseArrayPUDFromObject(String propName, Object obj) {
      return parseArrayPUDFromSpaceTimeNode(propName, (SpaceTime.DataModel.SpaceTimeNode)obj);
    }

    /// <summary>
    /// The original value is preferred, and the current value is used only when there is none; a
    /// missing property or any other string gives null.
    /// </summary>
    public static DynamicLearning.ArrayPUD parseArrayPUDFromSpaceTimeNode(String propName, SpaceTimeNode stn) {
      SpaceTime.DataModel.PropertyValue pv = null;
      if(stn.GetProperty(propName) != null) {
        pv = stn.GetProperty(propName).GetOriginalValue();
        if(pv==null) pv = stn.GetProperty(propName).GetValue();
      }

      if(pv == null) return null;
      if(pv.StoredDataType == PropertyValueImpl.STOREDDATA_STRING) {
        if(pv.StringValue == "unknown") {
          return DynamicLearning.UnknownPUD.Instance;
        } else if(pv.StringValue == "absent") {
          return DynamicLearning.AbsentPUD.Instance;
        }
      }
      else if(pv.StoredDataType == PropertyValueImpl.STOREDDATA_PUD) {
        return parseArrayPUDFromUDD(propName, pv.UncertaintyData);
      } else if(pv.StoredDataType == PropertyValueImpl.STOREDDATA_INT) {
        return DynamicLearning.ArrayPUD.createDeltaFunction(pv.IntValue);
      } else if(pv.StoredDataType == PropertyValueImpl.STOREDDATA_MONEY) {
        return DynamicLearning.ArrayPUD.createDeltaFunction(pv.MoneyValue);
      }
      return null;
    }
    /// <summary>
    /// Each item becomes one piece from Low to High carrying its Uncertainty value; int.Parse
    /// throws on bounds that are not integers.
    /// </summary>
    public static DynamicLearning.ArrayPUD parseArrayPUDFromUDD(String propName, UncertaintyDistributionData udd) {
      DynamicLearning.ArrayPUD arrayPUD = new DynamicLearning.ArrayPUD(udd.Size());
      for(int i=0; i<udd.Size(); i++) {
        Item item = udd.GetItem(i);
        arrayPUD.addPiece(int.Parse(item.Low), int.Parse(item.High), item.Uncertainty);
      }
      return arrayPUD;
    }

    public override String NodeName {
      get { return stn.Name; }
    }
  }
}
