/*
 * Serializable concrete summary whose constructor only calls the base constructor.
 */
namespace SpaceTime.DataModel {
  [System.Serializable]
  public class NodeChangeSummaryImpl : NodeChangeSummary {
    public NodeChangeSummaryImpl() : base() {}
  }
}
