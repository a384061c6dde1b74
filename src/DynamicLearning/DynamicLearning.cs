/*
 * Learns binned probability distributions for interior nodes and rule nodes from the values on the
 * leaves below them, and keeps those distributions current as leaf values change. The bin count
 * for each property is fixed from its learned value range. learnInitialPUDs then puts empty bins
 * on every non-leaf node and rule, and adds each leaf's value into all of its ancestors. Each
 * later change subtracts a node's old weighted contribution and adds the new one, drops the
 * ancestor's Current entry and tells the registered listeners which node and property changed.
 * ApplicabilityStarted and ApplicabilityStopped add or remove a node's contribution to a rule node
 * in the same way.
 */
using System;
using System.Collections;
using System.Xml;

namespace DynamicLearning {
  public class DynamicLearning : SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.ApplicabilityChangeListener {
    /// <summary>
    /// Listeners are called in registration order; a listener registered twice is notified twice,
    /// and unregistering removes one occurrence.
    /// </summary>
    private ArrayList listeners = new ArrayList();
    public void registerListener(LearnedValueListener lvl) {
      listeners.Add(lvl);
    }
    public void unregisterListener(LearnedValueListener lvl) {
      listeners.Remove(lvl);
    }
    public void notifyListeners(Node n, String propName) {
      foreach(LearnedValueListener lvl in listeners) {
        lvl.learnedPropertyValue(n, propName);
      }
    }

    /// <summary>
    /// Passed to the smoother by getLearnedPUD.
    /// </summary>
    public int smoothingConstant = 15;
    /// <summary>
    /// These two thresholds are passed to conform before smoothing in getLearnedPUD.
    /// </summary>
    public double lowerThreshold = 0.2;
    public double upperThreshold = 0.8;
    /// <summary>
    /// Weight of an inherited value's contribution to an ancestor, against weight 1 for a node's
    /// own value; for example, a leaf that inherits a value with all its probability in one bin
    /// adds 0.2 to that bin.
    /// </summary>
    public double inheritWeight = 0.2;

    public WorldState ws = null;
    private Smoother smoother = null;

    /// <summary>
    /// Uses TrivialSmoother when no smoother is given.
    /// </summary>
    public DynamicLearning(WorldState ws) : this(ws, new TrivialSmoother()) {
      Console.Error.WriteLine("DynamicLearning CONSTRUCTOR arg:WorldState");
    }
    public DynamicLearning(WorldState ws, Smoother smoother) {
      Console.Error.WriteLine("DynamicLearning CONSTRUCTOR arg:WorldState, Smoother");
      this.ws = ws; this.smoother = smoother;

      // A failure while computing bin counts is only logged, so construction still completes.
      try {
        findBinningParams();
      } catch(Exception ex) {
        Console.Error.WriteLine("fBP: "+ex.StackTrace);
      }
    }

    /// <summary>
    /// The bin count for each property is the number of integers in its learned range, capped at
    /// BinnedPUD.defaultBinCount; for example, a range of 3..7 gives 5 bins when the default is
    /// larger. This must run before any method that reads learnBinCount.
    /// </summary>
    public void findBinningParams() {
      foreach(String propName in ws.learnLower.Keys) {
        int lower = (int)ws.learnLower[propName];
        int upper = (int)ws.learnUpper[propName];
        int count = (upper - lower)+1;
        if(count < BinnedPUD.defaultBinCount)
          ws.learnBinCount[propName] = count;
        else
          ws.learnBinCount[propName] = BinnedPUD.defaultBinCount;
      }
    }

    /// <summary>
    /// Order matters here: every non-leaf node and rule gets fresh empty bins first, so the leaf
    /// pass at the end finds a BinnedPUD in each ancestor to add into.
    /// </summary>
    public void learnInitialPUDs() {
      foreach(Node root in ws.roots) {
        foreach(Node n in root.getNonLeafDesc()) {
          // The keys are copied first because overwriting a Hashtable value while enumerating its
          // keys invalidates the enumerator.
          ArrayList propNames = new ArrayList(n.Props.Keys);
          foreach(String propName in propNames) {
            int lower = (int)ws.learnLower[propName];
            int upper = (int)ws.learnUpper[propName];
            int count = (int)ws.learnBinCount[propName];
            BinnedPUD bPUD = BinnedPUD.createFixedCountBins(lower, upper, count);
            n.Props[propName] = bPUD;
          }
        }
      }

      // Each rule gets its own empty bins for the one property it sets.
      foreach(RuleList ruleList in ws.ruleLists.Values) {
        foreach(XmlRuleEffect rule in ruleList.rules) {
          String propName = rule.PropName;
          int lower = (int)ws.learnLower[propName];
          int upper = (int)ws.learnUpper[propName];
          int count = (int)ws.learnBinCount[propName];
          BinnedPUD bPUD = BinnedPUD.createFixedCountBins(lower, upper, count);
          rule.Props[propName] = bPUD;
        }
      }

      // Adds every leaf's current values into its ancestors' bins.
      foreach(Node root in ws.roots) {
        foreach(Node n in root.LeafDesc) {
          learnFromNovelNode(n);
        }
      }
    }

    /// <summary>
    /// A property with no raw value of its own on the leaf came from a parent and is counted at
    /// inheritWeight; a property with its own raw value is counted at weight 1.
    /// </summary>
    public void learnFromNovelNode(Node leaf) {
      foreach(String propName in leaf.Props.Keys) {
        ArrayPUD curPUD = (ArrayPUD)leaf.Props[propName];
        if(leaf.inheritsProp(propName)) {
          addInheritedPropertyValue(leaf, propName, curPUD);
        } else { addIntrinsicPropertyValue(leaf, propName, curPUD); }
      }
    }

    /// <summary>
    /// A Current entry is returned as is; the update methods remove that entry whenever the
    /// ancestor's bins change. Otherwise the raw bins are conformed with the two thresholds and
    /// then smoothed.
    /// </summary>
    public PUD getLearnedPUD(String nodeName, String propName) {
      Node n = (Node)ws.nodes[nodeName];
      if(n.Current.Contains(propName)) return (PUD)n.Current[propName];
      PUD p = (PUD)n.Props[propName];
      PUD conformP = p.conform(lowerThreshold, upperThreshold);
      PUD ret = smoother.smooth(conformP, smoothingConstant);
      return ret;
    }

    private void addIntrinsicPropertyValue(Node n, String propName, ArrayPUD d1) {
      updateIntrinsicPropertyValue(n, propName, null, d1);             
    }
    private void addInheritedPropertyValue(Node n, String propName, ArrayPUD d1) {
      updateInheritedPropertyValue(n, propName, null, d1);             
    }

    /// <summary>
    /// Does nothing when the node has no value of its own.
    /// </summary>
    public void removeIntrinsicPropertyValue(Node n, String propName) {
      if(n.RawProps[propName] != null)
        updateIntrinsicPropertyValue(n, propName, null);
    }

    /// <summary>
    /// With a new value d1, the node's old contribution is replaced by d1 as its own value; with d1
    /// null, its own value is removed and the node falls back to inheriting.
    /// </summary>
    public void updateIntrinsicPropertyValue(Node n, String propName, ArrayPUD d1) {
      // The old value is the node's own raw value or, failing that, the nearest one up the
      // Ancestors[0] chain, which initParent keeps as the direct parent.
      ArrayPUD d0 = (ArrayPUD)n.RawProps[propName];
      Node curRoot = n;
      while(d0 == null && curRoot.Ancestors.Count > 0) {
        curRoot = (Node)curRoot.Ancestors[0];
        d0 = (ArrayPUD)curRoot.RawProps[propName];
      }
      if(d1 != null) {
        updateIntrinsicPropertyValue(n, propName, d0, d1);
        return;
      }
      // The search for the value the node will now inherit begins with the parent.
      curRoot = n;
      while(d1 == null && curRoot.Ancestors.Count > 0) {
        curRoot = (Node)curRoot.Ancestors[0];
        d1 = (ArrayPUD)curRoot.RawProps[propName];
      }
      // Removing the node's own value first clears RawProps, so inheritsProp is true when the
      // inherited value is added next; in the other order, that call would skip the node.
      updateIntrinsicPropertyValue(n, propName, d0, null);
      updateInheritedPropertyValue(n, propName, null, d1);             
    }

    /// <summary>
    /// Both values are binned onto the property's fixed bins; a null or UnknownPUD value leaves
    /// that side out, so only the other side changes the bins.
    /// </summary>
    public void updateIntrinsicPropertyValue(Node n, String propName, ArrayPUD d0, ArrayPUD d1) {
      int lower = (int)ws.learnLower[propName];
      int upper = (int)ws.learnUpper[propName];
      int count = (int)ws.learnBinCount[propName];

      SparseArrayPUD sd0=null, sd1=null;
      if(d0 != null && !ReferenceEquals(d0, UnknownPUD.Instance)) {
        BinnedPUD bd0 = d0.binFixedCountBins(lower, upper, count);
        sd0 = new SparseArrayPUD(bd0);
      }
      if(d1 != null && !ReferenceEquals(d1, UnknownPUD.Instance)) {
        BinnedPUD bd1 = d1.binFixedCountBins(lower, upper, count);
        sd1 = new SparseArrayPUD(bd1);
      }

      // A leaf changes its own contribution to every ancestor; an interior node has no
      // contribution of its own, so the change goes to the leaves under it that inherit the value.
      if(n.IsLeaf) {
        foreach(Node anc in n.Ancestors) {
          updateIntrinsicPropertyValue(n, propName, sd0, sd1, anc);
        }
      }
      else {
        foreach(Node child in n.Children) {
          updateInheritedPropertyValueRec(child, propName, sd0, sd1);
        }
      }
      // Stored last, so the weight calls above still see whether the node inherited before this
      // change.
      n.RawProps[propName] = d1;
    }
    /// <summary>
    /// The old value is subtracted at inheritWeight if the node still inherits, otherwise at 1, and
    /// the new value is always added at 1. For example, with inheritWeight 0.2, an inherited value
    /// with 0.5 in bin 2 lowers that bin by 0.1. Ancestors without the property in Props are
    /// skipped.
    /// </summary>
    public void updateIntrinsicPropertyValue(Node n, String propName, SparseArrayPUD sd0, SparseArrayPUD sd1, Node ancNode) {
      double nodeWeight = 1, wt0=1;
      if(n.inheritsProp(propName)) {
        wt0 = inheritWeight;
      }
      if(ancNode.Props.Contains(propName)) {
        // Drops any value held for getLearnedPUD on this ancestor, since its bins are about to
        // change.
        ancNode.Current.Remove(propName);
        BinnedPUD bd = (BinnedPUD)ancNode.Props[propName];
        if(sd0 != null) {
          bd.incrementAbsentProb(-1 * wt0 * sd0.AbsentProb);
          for(int i=0; i<sd0.PieceCount; i++) {
            int cur_bin = sd0.getBinNum(i);
            bd.incrementBinProb(cur_bin, -1 * wt0 * sd0.getProb(i));
          }
        }
        if(sd1 != null) {
          bd.incrementAbsentProb(nodeWeight * sd1.AbsentProb);
          for(int i=0; i<sd1.PieceCount; i++) {
            int cur_bin = sd1.getBinNum(i);
            bd.incrementBinProb(cur_bin, nodeWeight * sd1.getProb(i));
          }
        }
        notifyListeners(ancNode, propName);
      }
    }
    /// <summary>
    /// Stops at any node with its own value, since the leaves below it do not depend on the value
    /// being changed.
    /// </summary>
    private void updateInheritedPropertyValueRec(Node n, String propName,
        SparseArrayPUD sd0, SparseArrayPUD sd1) {
      if(n.inheritsProp(propName)) {
        if(n.IsLeaf) {
          foreach(Node anc in n.Ancestors) {
            updateInheritedPropertyValue(n, propName, sd0, sd1, anc);
          }
        } else {
          foreach(Node child in n.Children) {
            updateInheritedPropertyValueRec(child, propName, sd0, sd1);
          }
        }
      }
    }
    /// <summary>
    /// Both the removal and the addition use inheritWeight.
    /// </summary>
    public void updateInheritedPropertyValue(Node n, String propName, SparseArrayPUD sd0, SparseArrayPUD sd1, Node ancNode) {

      double nodeWeight = inheritWeight;
      double wt0=inheritWeight, wt1=inheritWeight;
      
      if(ancNode.Props.Contains(propName)) {
        ancNode.Current.Remove(propName);
        BinnedPUD bd = (BinnedPUD)ancNode.Props[propName];
        if(sd0 != null) {
          bd.incrementAbsentProb(-1 * wt0 * sd0.AbsentProb);
          for(int i=0; i<sd0.PieceCount; i++) {
            int cur_bin = sd0.getBinNum(i);
            bd.incrementBinProb(cur_bin, -1 * wt0 * sd0.getProb(i));
          }  
        }
        if(sd1 != null) {
          bd.incrementAbsentProb(wt1 * sd1.AbsentProb);
          for(int i=0; i<sd1.PieceCount; i++) {
            int cur_bin = sd1.getBinNum(i);
            bd.incrementBinProb(cur_bin, wt1 * sd1.getProb(i));
          }
        }
        notifyListeners(ancNode, propName);
      }
    }

    /// <summary>
    /// Does nothing when the node has its own value; otherwise the change is binned and passed down
    /// starting from n itself, so a leaf updates its own ancestors.
    /// </summary>
    public void updateInheritedPropertyValue(Node n, String propName, ArrayPUD d0, ArrayPUD d1) {
      int lower = (int)ws.learnLower[propName];
      int upper = (int)ws.learnUpper[propName];
      int count = (int)ws.learnBinCount[propName];

      SparseArrayPUD sd0=null, sd1=null;
      if(n.inheritsProp(propName)) {
        if(d0 != null && !ReferenceEquals(d0, UnknownPUD.Instance)) {
          BinnedPUD bd0 = d0.binFixedCountBins(lower, upper, count);
          sd0 = new SparseArrayPUD(bd0);
        }
        if(d1 != null && !ReferenceEquals(d1, UnknownPUD.Instance)) {
          BinnedPUD bd1 = d1.binFixedCountBins(lower, upper, count);
          sd1 = new SparseArrayPUD(bd1);
        }

        updateInheritedPropertyValueRec(n, propName, sd0, sd1);
      }
    }

    /// <summary>
    /// Makes the node a child of the rule's node, creating and registering that node on first use.
    /// It then adds each of the node's binned values into the rule node only, at the weight the
    /// node's inheritance calls for.
    /// </summary>
    public void ApplicabilityStarted(SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Node node, SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule) {
      Console.Error.WriteLine("APPLIC+ :: "+node.Name+", "+rule.getName());
      Node curNode = (Node)ws.nodes[node.Name];
      RuleEffectNode ruleNode = (RuleEffectNode)ws.nodes[rule.getName()];
      if(ruleNode == null) {
        ruleNode = new RuleEffectNode(rule);
        ws.nodes.Add(ruleNode.NodeName, ruleNode);
      }
      // Adds the rule node as an ancestor and copies the rule node's properties into this node.
      curNode.initParent(ruleNode);
      foreach(String propName in curNode.Props.Keys) {
        int lower = (int)ws.learnLower[propName];
        int upper = (int)ws.learnUpper[propName];
        int count = (int)ws.learnBinCount[propName];

        ArrayPUD apud = (ArrayPUD)curNode.Props[propName];
        BinnedPUD bd0 = apud.binFixedCountBins(lower, upper, count);
        SparseArrayPUD sd0 = new SparseArrayPUD(bd0);

        if(curNode.inheritsProp(propName)) {
          updateInheritedPropertyValue(curNode, propName, null, sd0, ruleNode);
        } else {
          updateIntrinsicPropertyValue(curNode, propName, null, sd0, ruleNode);
        }
      }

    }

    /// <summary>
    /// Subtracts the same contributions that ApplicabilityStarted added; a rule with no node in
    /// ws.nodes is ignored, and the node stays linked under the rule node.
    /// </summary>
    public void ApplicabilityStopped(SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Node node, SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule) {
      Console.Error.WriteLine("APPLIC- :: "+node.Name+", "+rule.getName());
      Node curNode = (Node)ws.nodes[node.Name];
      RuleEffectNode ruleNode = (RuleEffectNode)ws.nodes[rule.getName()];
      if(ruleNode == null) {
        return;
      }

      foreach(String propName in curNode.Props.Keys) {
        int lower = (int)ws.learnLower[propName];
        int upper = (int)ws.learnUpper[propName];
        int count = (int)ws.learnBinCount[propName];

        ArrayPUD apud = (ArrayPUD)curNode.Props[propName];
        BinnedPUD bd0 = apud.binFixedCountBins(lower, upper, count);
        SparseArrayPUD sd0 = new SparseArrayPUD(bd0);

        if(curNode.inheritsProp(propName)) {
          updateInheritedPropertyValue(curNode, propName, sd0, null, ruleNode);
        } else {
          updateIntrinsicPropertyValue(curNode, propName, sd0, null, ruleNode);
        }
      }
    }
   
    /// <summary>
    /// Reads a world state from the XML file named by args[0]. With more than two arguments,
    /// args[1] is the number of passes and args[2] the output file; otherwise args[1] is the
    /// output. For example, "in.xml 3 out.xml" runs three passes and saves to out.xml.
    /// </summary>
    public static void Main(String[] args) {
      XmlDocument doc = new XmlDocument();
      doc.Load(args[0]);
      WorldState ws = WorldStateImpl.readWorldstate(doc.DocumentElement);
      BinnedPUD d = BinnedPUD.createFixedCountBins(1, 10, 3);
      Console.Error.WriteLine("BIN: "+d.toXml().OuterXml);

      int numIters = 1;
      if(args.Length>2) numIters = int.Parse(args[1]);
      while(numIters>0) {
        // Each pass learns afresh on the same world state, with the world state registered to
        // collect changed properties for flushUpdates.
        DynamicLearning dl = new DynamicLearning(ws, new TrivialSmoother());
        dl.registerListener((LearnedValueListener)ws);
        dl.learnInitialPUDs();
        ((WorldStateImpl)ws).flushUpdates(dl);
        numIters--;
      }
      ((WorldStateImpl)ws).doc.Save(args[args.Length>2 ? 2 : 1]);
    }
  }
}
