using System;
using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;

namespace IntegratedDynamicLearning {
  /// <summary>
  /// Dynamic learning over the live data model (a WorldStateAdapter): learned distributions are
  /// handed out as the data model's uncertainty data, for nodes and for the effects of rules.
  /// </summary>
  public class IntegratedDynamicLearning : DynamicLearning.DynamicLearning, DefaultRuleLearning {
    /// <summary>
    /// When set, learned rule effects are not written back into the rule files.
    /// </summary>
    public bool newDefaultRules = false;

    public IntegratedDynamicLearning(WorldStateAdapter ws) : base(ws) {}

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
