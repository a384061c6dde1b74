/*
 * Polls the adapter in an endless loop and rescores only when its score-update flag is set.
 */
namespace SpaceTime.DataModel;

/**
 * Asynchronously updates the scores of nodes in the SpaceTimeDataAdapter.
 */
using System.Threading;

internal class ScoreUpdater
{
	SpaceTimeDataAdapterImpl _dataAdapter;
	int _delay;

	public ScoreUpdater(SpaceTimeDataAdapterImpl dataAdapter, int delay)
	{
		_dataAdapter = dataAdapter;
		_delay = delay;
	}

	public void Run()
	{
		while (true) {
	    	Thread.Sleep(_delay);
	    	if (_dataAdapter.ScoreUpdateRequired) {
	    	    // Cleared before scoring, so changes made during UpdateScore raise it again for
	    	    // the next pass.
	    	    _dataAdapter.ScoreUpdateRequired = false;
		    	_dataAdapter.UpdateScore();
	    	}
		}
	}
}
