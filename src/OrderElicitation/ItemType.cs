using System.Collections;

namespace OrderElicitation
{
	#region Model classes for items.

	/// <summary>
	/// If there is no item then these answers are assigned to a certain item
	/// type.  If there is an item then the item's name should be added to the
	/// pretext of the question.
	/// </summary>
	public class ItemType
	{
		/// <summary>
		/// Item -specific item type answers. 
		/// </summary>
		private Hashtable answers = new Hashtable();
		
		private ItemType parentType;
		private string name;
		private ArrayList childTypes;

		public ItemType ParentType { get { return parentType;} }
		public string Name { get {return name;} }
		public Hashtable Answers { get {return answers;} }
		public ArrayList ChildTypes { get { return childTypes;} }

		public ItemType(string name, ItemType parentType)
		{
			this.name = name;
			this.parentType = parentType;
		}

		/// <summary>
		/// Does nothing with its argument.
		/// </summary>
		public static void init(ItemTypeInfo iti) {
			
		}
	}	

	#endregion
}
