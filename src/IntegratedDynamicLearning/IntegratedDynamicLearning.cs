using System;
using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;

namespace IntegratedDynamicLearning {
  /// <summary>
  /// Dynamic learning over the live data model (a WorldStateAdapter): learned distributions are
  /// handed out as the data model's uncertainty data, for nodes and for the effects of rules. As a
  /// change listener it learns each changed value of a room or event and writes what it learned
  /// back into the world.
  /// </summary>
  public class IntegratedDynamicLearning : DynamicLearning.DynamicLearning, DefaultRuleLearning, ChangeListener {
    /// <summary>
    /// When set, learned rule effects are not written back into the rule files.
    /// </summary>
    public bool newDefaultRules = false;

    private bool flushing = false;

    public IntegratedDynamicLearning(WorldStateAdapter ws) : base(ws) {}

    /// <summary>
    /// Learns the changed values of a leaf (all of them when the change is not itemized) and
    /// writes the learned ones back; the writes themselves, on class nodes, are not learned from.
    /// </summary>
    public void WorldStateNodeChanged(SpaceTimeNode node, NodeChangeSummary summary) {
      DynamicLearning.Node n = (DynamicLearning.Node)ws.nodes[node.Name];
      if(flushing || n == null || !n.IsLeaf) return;
      ArrayList propNames = new ArrayList(n.Props.Keys);
      if(summary != null) {
        propNames.Clear();
        if(summary._propertiesChanged != null)
          foreach(Change c in summary._propertiesChanged)
            if(n.Props.Contains(c._sourceId)) propNames.Add(c._sourceId);
      }
      foreach(String propName in propNames)
        updateIntrinsicPropertyValue(n, propName, NodeAdapter.parseArrayPUDFromSpaceTimeNode(propName, node));
      flushing = true;
      try {
        ((WorldStateAdapter)ws).flushUpdates(this);
      } finally {
        flushing = false;
      }
    }

    public void WorldStateNodeAdded(SpaceTimeNode node) {}
    public void WorldStateGlobalScoreUpdated(double score) {}
    public void WorldStateNodeScoreUpdated(string nodeId, double score) {}

    /// <summary>
    /// Throws AbsentPUDException or UnknownPUDException when the learned value is absent or unknown.
    /// </summary>
    public UncertaintyDistributionData getLearnedPUD(SpaceTimeNode node, String propName) {
      return toUncertaintyData(getLearnedPUD(node.Name, propName));
    }

    public UncertaintyDistributionData getLearnedEffect(Rule rule, string propName) {
      return toUncertaintyData(getLearnedPUD(rule.getName(), propName));
    }

    private static UncertaintyDistributionData toUncertaintyData(DynamicLearning.PUD pud) {
      if(ReferenceEquals(pud, DynamicLearning.AbsentPUD.Instance)) throw new DynamicLearning.AbsentPUDException();
      if(ReferenceEquals(pud, DynamicLearning.UnknownPUD.Instance)) throw new DynamicLearning.UnknownPUDException();
      // The data model's values are present ones: the absent share is left out.
      ArrayList items = new ArrayList();
      for(int i=0; i<pud.probs.Count; i++)
        items.Add(new ItemImpl((float)((double)pud.probs[i] / (1 - pud.absentProb)), pud.lows[i].ToString(),
            pud.highs[i].ToString(), null));
      return new UncertaintyDistributionDataImpl(items);
    }
  }
}
