/*
 * Abstract tree node that holds two property tables: its own parsed values, and effective values
 * that also include those copied from its parent. initParent links a node under a parent, extends
 * its ancestor list and puts the node in place of the parent in each higher ancestor's leaf list.
 * initProp parses one value, records it in both tables and widens the world state's learned range
 * for that property.
 */
using System;
using System.Collections;

namespace DynamicLearning {
  public abstract class Node {
    public abstract String NodeName {get;}
    public abstract ArrayPUD parseArrayPUDFromObject(String propName, Object obj);
   
    protected Hashtable props = new Hashtable();
    /// <summary>
    /// Effective values: the node's own values plus those copied from its parent; learning replaces
    /// the values on non-leaf nodes with bins.
    /// </summary>
    public Hashtable Props {get{return props;}}

    protected Hashtable rawProps = new Hashtable();
    /// <summary>
    /// Holds only values set on this node; a missing key means the property is inherited.
    /// </summary>
    public Hashtable RawProps {get{return rawProps;}}

    private int ancestorCount = 0;
    public int AncestorCount {get{return ancestorCount;}}

    private ArrayList ancestors = new ArrayList();
    /// <summary>
    /// The direct parent comes first, followed by the parent's ancestors in their order.
    /// </summary>
    public ArrayList Ancestors {get{return ancestors;}}

    protected ArrayList leafDesc = new ArrayList();
    public ArrayList LeafDesc {get{return leafDesc;}}

    protected ArrayList children = new ArrayList();
    public ArrayList Children {get{return children;}}

    public bool IsLeaf {get{return Children.Count==0;}}

    /// <summary>
    /// Returns a preorder list that starts with this node; a leaf returns an empty list.
    /// </summary>
    public ArrayList getNonLeafDesc() {
      ArrayList nonLeaves = new ArrayList();
      if(IsLeaf) return nonLeaves;
      nonLeaves.Add(this);
      foreach(Node child in Children) {
        ArrayList childNonLeaves = child.getNonLeafDesc();
        if(childNonLeaves != null) nonLeaves.AddRange(childNonLeaves);
      }
      return nonLeaves;
    }

    public bool inheritsProp(string propName) {
      return RawProps[propName]==null;
    }

    private Hashtable current = new Hashtable();
    public Hashtable Current {get{return current;}}

    public void addAncestor(Node n) {
      ancestors.Add(n); ancestorCount++;
    }
    /// <summary>
    /// Hashtable.Add throws on a key already present, so this runs before the node's own initProp
    /// calls, which then overwrite the copied values.
    /// </summary>
    internal void initParent(Node parNode) {
      addAncestor(parNode);
      foreach(String key in parNode.Props.Keys) {
        props.Add(key, parNode.Props[key]);
      }
      parNode.children.Add(this);
      // The parent and each of its ancestors now list this node as a leaf in place of the parent.
      parNode.LeafDesc.Add(this);
      for(int i=0; i<parNode.AncestorCount; i++) {
        Node anc = (Node)parNode.Ancestors[i];
        addAncestor(anc);
        anc.LeafDesc.Remove(parNode);
        anc.LeafDesc.Add(this);
      }
    }
    /// <summary>
    /// Only int and money properties are parsed; other types return null and change nothing.
    /// </summary>
    protected PUD initProp(String propName, Object obj, WorldState ws) {
      String type = (String)ws.types[propName];

      ArrayPUD curPUD = null;
      if(type.Equals("int") ||
         type.Equals("money")) {
        curPUD = parseArrayPUDFromObject(propName,obj);
      }

      if(curPUD != null) {
        // Starting at int.MaxValue and int.MinValue makes the first value's bounds the range;
        // bounds 5..9 followed by 3..7 give a range of 3..9.
        if(!ws.learnLower.ContainsKey(propName)) {
          ws.learnLower[propName] = int.MaxValue;
        }
        if(!ws.learnUpper.ContainsKey(propName)) {
          ws.learnUpper[propName] = int.MinValue;
        }
        props[propName] = curPUD;
        rawProps[propName] = curPUD;
        foreach(Node anc in Ancestors) {
          // Ancestors get an UnknownPUD placeholder so their Props contain the key, which the
          // update methods require before they change an ancestor's bins.
          if(anc.Props[propName] == null) anc.Props[propName] = UnknownPUD.Instance;
        }
        ws.learnLower[propName] = Math.Min((int)ws.learnLower[propName],
            curPUD.LowerBound);
        ws.learnUpper[propName] = Math.Max((int)ws.learnUpper[propName],
            curPUD.UpperBound);
      }
      return curPUD;
    }
  }
}
