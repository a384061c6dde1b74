namespace SpaceTime.DataModel;




/**
 * The interface for the event scheduler mechanism
 */
public class SpaceTimeEventImpl : SpaceTimeEvent
{	

	/**
	 * Creates a new instance of the spatiotemporal event.
	 */
	public SpaceTimeEventImpl ()
	{
	}

}
