using System;
namespace SpaceTime.DataModel;
using System.Threading;

internal class BackupUpdater
{
	SpaceTimeDataAdapterImpl _dataAdapter;
	// frequency is how often the backup is run. delay is how long the updater will wait after seeing a change to take the backup.
	int _freq;
	int _delay;

	/// <summary>
	/// freq and delay are given in seconds and stored as milliseconds.
	/// </summary>
	public BackupUpdater(SpaceTimeDataAdapterImpl dataAdapter, int freq, int delay)
	{
		_dataAdapter = dataAdapter;
		_freq = freq*1000;
		_delay = delay*1000;
	}

	public void Run()
	{
		// After a save it waits a full period; while changes are too recent it rechecks every half
		// delay.
		int nextsleep = _freq;
		while(true)
		{
		    Thread.Sleep(nextsleep);
		    if (_dataAdapter.BackupRequired)
		    {
		    	// Backs up only once no change request has arrived for at least the delay, so a
		    	// burst of edits yields one backup.
		    	if((DateTime.Now - _dataAdapter.LastBackupRequestTime).TotalMilliseconds >= _delay)
		    	{
			    	_dataAdapter.SaveBackup();
			    	nextsleep = _freq;
		    	}
		    	else
		    		nextsleep = _delay/2;
		    }
		}
	}
}
