namespace SpaceTimeMain.DefaultRuleApp.WorldObjects
{
	/// <summary>
	/// Summary description for ObjectEnumerator.
	/// </summary>
	public class ObjectEnumerator
	{
		/// <summary>
		/// Wraps an enumerator of WorldObject items and steps only onto the kind asked for.
		/// </summary>
		private System.Collections.IEnumerator enumerator;

		/// <summary>
		/// Constructs a new iterator across WorldObject over the DefaultRuleAppllication.
		/// </summary>
		/// <param name="enumerator">The IEnumerator</param>
		public ObjectEnumerator(System.Collections.IEnumerator enumerator)
		{
			this.enumerator = enumerator;
		}
		
		/// <summary>
		/// Current holds the object the last successful move stopped on.
		/// </summary>
		public object Current = null;
		public bool MoveNextRoom()
		{
			bool result = false;
			// Skips items of other kinds; on false the enumerator is exhausted and Current keeps
			// its previous object.
			while(result = enumerator.MoveNext())
			{
				// Every item must be a WorldObject, or the cast throws InvalidCastException.
				if(((WorldObject)enumerator.Current).isRoom())
				{
					Current = enumerator.Current;
					return result;
				}
			}
			return result;
		}
		public bool MoveNextRequest()
		{
			bool result = false;
			while(result = enumerator.MoveNext())
			{
				if(((WorldObject)enumerator.Current).isRequest())
				{
					Current = enumerator.Current;
					return result;
				}
			}
			return result;
		}
		/// <summary>
		/// Moves to the next grass in the ObjectEnumerator.
		/// </summary>
		/// <returns>true if a grass was found</returns>
		
		public bool MoveNextGrass()
		{
			bool result = false;
			while(result = enumerator.MoveNext())
			{
				if(((WorldObject)enumerator.Current).isGrass())
				{
					Current = enumerator.Current;
					return result;
				}
			}
			return result;
		}
	}
}
