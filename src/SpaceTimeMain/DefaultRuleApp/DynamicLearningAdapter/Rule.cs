/*
 * Minimal view of a rule for the learning adapter, identified by its name.
 */
namespace SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter {
  public interface Rule {
    string getName();
  }
}
