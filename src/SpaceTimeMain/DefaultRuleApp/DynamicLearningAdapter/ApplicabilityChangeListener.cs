/*
 * Callback pair that is told when a rule starts or stops applying to a node.
 */
namespace SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter {
  public interface ApplicabilityChangeListener {

    void ApplicabilityStarted(Node node, Rule rule);
    void ApplicabilityStopped(Node node, Rule rule);
  }
}
