namespace SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter {
  /*
   *
   * Common marriage of default rule application with dynamic learning
   *
   */
  public interface DefaultRuleLearning {
    /// <summary>
    /// Returns the learned effect of a rule on the named property.
    /// </summary>
    SpaceTime.DataModel.UncertaintyDistributionData getLearnedEffect(Rule rule, string propName);
  }
}
