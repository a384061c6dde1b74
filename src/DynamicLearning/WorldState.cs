/*
 * Shared store of the node tree, rule lists, property types, learned value ranges and bin counts.
 * learnedPropertyValue records each changed node and property once, for a later flush to write
 * out.
 */
using System;
using System.Collections;

namespace DynamicLearning {
  public abstract class WorldState {
    public ArrayList roots = new ArrayList();
    public Hashtable ruleLists = new Hashtable();
    public Hashtable types = new Hashtable();
    public Hashtable nodes = new Hashtable();
    public Hashtable learnLower = new Hashtable();
    public Hashtable learnUpper = new Hashtable();
    public Hashtable learnBinCount = new Hashtable();
    public Hashtable updatedNodes = new Hashtable();
    public abstract ArrayList Leafs {get;}

    public void learnedPropertyValue(Node n, String propName) {
      ArrayList updatedProps = (ArrayList)updatedNodes[n];
      if(updatedProps == null) {
        updatedProps = new ArrayList(); updatedNodes[n] = updatedProps;
      }
      if(!updatedProps.Contains(propName)) {
        updatedProps.Add(propName);
      }
    }
   
    /// <summary>
    /// Nodes with these names are skipped when the tree is built.
    /// </summary>
    public static ArrayList specialNodeNames = new ArrayList(new String[] {"grass"});
  }
}
