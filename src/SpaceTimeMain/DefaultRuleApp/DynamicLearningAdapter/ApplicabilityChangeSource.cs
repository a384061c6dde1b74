/*
 * Lets ApplicabilityChangeListener callbacks subscribe to and unsubscribe from applicability
 * changes.
 */
namespace SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter {
  public interface ApplicabilityChangeSource {

    void AddApplicabilityChangeListener(ApplicabilityChangeListener acl);
    void RemoveApplicabilityChangeListener(ApplicabilityChangeListener acl);
  }
}
