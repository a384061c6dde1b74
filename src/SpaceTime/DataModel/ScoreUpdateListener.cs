namespace SpaceTime.DataModel;
using Ch.Elca.Iiop.Idl;




// The purpose of this class is to set a flag

// in the SpaceTimeDataAdapter to specify that score update is

// required. Later, the aync ScoreUpdater will query the

// SpaceTimeDataAdapter and if the value is true will call

// SpaceTimeDataAdapter.UpdateScore().

internal class ScoreUpdateListener : ChangeListener, IIdlEntity
{

	/// <summary>
	/// Only sets flags; the actual rescoring and backup run later on the updater threads, which
	/// poll these flags.
	/// </summary>
	public void WorldStateNodeChanged (SpaceTimeNode node, NodeChangeSummary changeSummary)
  	{
	    ((SpaceTimeDataAdapterImpl)node.GetAdapter()).ScoreUpdateRequired = true;
	    ((SpaceTimeDataAdapterImpl)node.GetAdapter()).BackupRequired = true;
  	}

  	/// <summary>
  	/// A new node needs the same rescoring and backup as a changed one.
  	/// </summary>
  	public void WorldStateNodeAdded (SpaceTimeNode node)
  	{
	    ((SpaceTimeDataAdapterImpl)node.GetAdapter()).ScoreUpdateRequired = true;
	    ((SpaceTimeDataAdapterImpl)node.GetAdapter()).BackupRequired = true;
  	}

  	/// <summary>
  	/// Score notifications are ignored here, so score updates never re-trigger scoring.
  	/// </summary>
  	public void WorldStateGlobalScoreUpdated (double score)
  	{
  	}

 	public void WorldStateNodeScoreUpdated (string nodeId, double score)
 	{
 	}

}
