namespace SpaceTime.DataModel {
  /// <summary>
  /// A concrete Change that only fills the inherited source id and change type.
  /// </summary>
  public class ChangeImpl : Change {
    public ChangeImpl(string sourceId, int changeType) {
      _sourceId = sourceId;
      _changeType = changeType;
    }
  }
}
