/*
 * Minimal view of a node for the learning adapter: only a readable name.
 */
namespace SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter {
  public interface Node {
    string Name { get ; }
  }
}
