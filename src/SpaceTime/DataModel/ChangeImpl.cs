/*
 * Serializable change record that pairs a source id with an integer change type.
 */
namespace SpaceTime.DataModel {
  [System.Serializable]
  public class ChangeImpl : Change {
    public ChangeImpl(string sourceId, int changeType) {
      _sourceId = sourceId;
      _changeType = changeType;
    }
  }
}
