using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.Rule;


namespace SpaceTimeMain.DefaultRuleApp.Properties
{	
	/// <summary>
	/// This decorator class for Property is designed to provide
	/// extra behavior in the sake of Propagation to accomodate for
	/// checking against Conferences for getting values. 
	/// </summary>
	public class ConferenceProperty : Property 
	{
		/// <summary>
		/// The wrapped property that all calls are passed on to.
		/// </summary>
		IProperty property;
		SpaceTimeNode grass;

		public ConferenceProperty(IProperty property, SpaceTimeNode grass)
		{
			this.property = property;
			this.grass = grass;
		}

		public override string getName()
		{
			return property.getName();
		}

		public override bool isUnknown()
		{
			return property.isUnknown();
		}

		public override bool check(object inputValue, IRule rule)
		{
			// The given input value is ignored and the stored node is checked instead, so setGrass
			// must be called before checking against another node.
			return property.check(grass, rule);
		}

		public void setGrass(SpaceTimeNode grass)
		{
			this.grass = grass;
		}

		public SpaceTimeNode getGrass()
		{
			return grass;
		}
	}
}
