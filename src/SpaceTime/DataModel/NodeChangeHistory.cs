/*
 * Records edge and property changes for one node and condenses them into a NodeChangeSummaryImpl
 * on request. Each Property* and Edge* call appends an (id, type) entry to its own list, and
 * GlobalNodeChange only sets a flag. PopChangeHistorySummary collapses each list to one net change
 * per id through ProcessChangesList and copies the results into ChangeImpl arrays. It then clears
 * all history, so each recorded change is reported at most once.
 */
using System.Collections;

namespace SpaceTime.DataModel {
  public class NodeChangeHistory {
    /// <summary>
    /// These codes pass unchanged into ChangeImpl, so summaries carry 0, 1 and 2 for added, removed
    /// and modified.
    /// </summary>
    private static readonly int ADDED    = 0;
    private static readonly int REMOVED  = 1;
    private static readonly int MODIFIED = 2;

    /// <summary>
    /// In-memory form of one recorded change, kept until the list is collapsed.
    /// </summary>
    private class _Change {
      public _Change(string id, int changeType) {
	this.id = id;
	this.changeType = changeType;
      }
      public string id;
      public int changeType;
    }

    private string _nodeName;
    /// <summary>
    /// When set, the next PopChangeHistorySummary returns null instead of a summary.
    /// </summary>
    private bool _globalChangeOccured;
    private ArrayList _edgeChangeHist;
    private ArrayList _propChangeHist;

    public NodeChangeHistory(string nodeName) {
      _nodeName = nodeName;
      _globalChangeOccured = false;
      _edgeChangeHist = new ArrayList();
      _propChangeHist = new ArrayList();
    }

    public void PropertyAdded(string name)    => _propChangeHist.Add(new _Change(name, ADDED));
    public void PropertyRemoved(string name)  => _propChangeHist.Add(new _Change(name, REMOVED));
    public void PropertyModified(string name) => _propChangeHist.Add(new _Change(name, MODIFIED));
      
    public void EdgeAdded(string name)    => _edgeChangeHist.Add(new _Change(name, ADDED));
    public void EdgeRemoved(string name)  => _edgeChangeHist.Add(new _Change(name, REMOVED));
    public void EdgeModified(string name) => _edgeChangeHist.Add(new _Change(name, MODIFIED));

    public void GlobalNodeChange() => _globalChangeOccured = true;
  

    /* This method will also flush the change history, so  */
    /* one may call PopChangeHistorySummary() only once.   */
    public NodeChangeSummary PopChangeHistorySummary() {
      // Stays null when a global change was recorded, so callers get null rather than an empty
      // summary.
      NodeChangeSummary result = null;
      if (!_globalChangeOccured) {
	result = new NodeChangeSummaryImpl();
	
	/* Find the changes to all edges */
	ArrayList edgesProcessedChanges = ProcessChangesList(_edgeChangeHist);
	// When nothing remains, for example an edge added and then removed, this array is not
	// assigned.
	if (edgesProcessedChanges.Count > 0) {
	  result._edgesChanged = new ChangeImpl[edgesProcessedChanges.Count];
	  for (int i = 0; i < edgesProcessedChanges.Count; i++) {
	    _Change currentChange = (_Change) edgesProcessedChanges[i];
	    result._edgesChanged[i] = new ChangeImpl(currentChange.id, currentChange.changeType);
	  }
	}

	/* Find the changes to all properties */
	ArrayList propProcessedChanges = ProcessChangesList(_propChangeHist);
	if (propProcessedChanges.Count > 0) {
	  result._propertiesChanged = new ChangeImpl[propProcessedChanges.Count];
	  for (int i = 0; i < propProcessedChanges.Count; i++) {
	    _Change currentChange = (_Change) propProcessedChanges[i];
	    result._propertiesChanged[i] = new ChangeImpl(currentChange.id, currentChange.changeType);
	  }
	}

      }
      // Runs on both branches, so a global change also discards the detailed entries recorded
      // before it.
      FlushHistory();
      return result;
    }
  

    private void FlushHistory() {
      _globalChangeOccured = false;
      _propChangeHist.Clear();
      _edgeChangeHist.Clear();
    }


    /// <summary>
    /// Entries are applied in recorded order. Removed then added becomes modified, added then
    /// modified stays added, added then removed drops the id, and modified then removed becomes
    /// removed. Any other pair keeps the earlier type, such as modified then modified, or removed
    /// then modified. After a drop, a later entry for that id counts as a first sighting.
    /// </summary>
    private ArrayList ProcessChangesList(ArrayList changes) {
      Hashtable lastChange = new Hashtable();

      for (int i = 0; i < changes.Count; i++) {
	_Change currentChange = (_Change) changes[i];
	// The Hashtable indexer returns null for a missing key, so the first entry for an id is stored
	// as it is. A stored 0 is a boxed int, not null.
	if (lastChange[currentChange.id] == null)
	  lastChange[currentChange.id] = currentChange.changeType;
	else {
	  int lastRecordedChangeType = (int) lastChange[currentChange.id];
	  if ((lastRecordedChangeType == REMOVED) && (currentChange.changeType == ADDED))
	    lastChange[currentChange.id] = MODIFIED;
	  else if ((lastRecordedChangeType == ADDED) && (currentChange.changeType == REMOVED))
	    lastChange.Remove(currentChange.id);
	  else if ((lastRecordedChangeType == ADDED) && (currentChange.changeType == MODIFIED))
	    lastChange[currentChange.id] = ADDED;
	  else if ((lastRecordedChangeType == MODIFIED) && (currentChange.changeType == REMOVED))
	    lastChange[currentChange.id] = REMOVED;
	}
      }
      // Output order follows Hashtable enumeration, not the order the changes were recorded in.
      ArrayList processedList = new ArrayList();
      IDictionaryEnumerator changeEnumerator = lastChange.GetEnumerator();
      while(changeEnumerator.MoveNext())
	processedList.Add(new _Change((string) changeEnumerator.Key, (int) changeEnumerator.Value));
      return processedList;
    }

  }
}
