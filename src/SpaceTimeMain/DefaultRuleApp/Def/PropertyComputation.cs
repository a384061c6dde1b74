using System;
using System.Collections;
using System.Xml;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// PropertyComputation computes a value by looking up a property among the variables.
	/// </summary>
	public class PropertyComputation : IComputation
	{
		private String id;
		private String propertyName;
		private XmlNode computationNode;

		/// <summary>
		/// Constructs a new PropertyComputation value.
		/// </summary>
		/// <param name="id">The computation id.</param>
		/// <param name="propertyName">The property to look up.</param>
		public PropertyComputation(String id, String propertyName)
		{
			this.id = id;
			this.propertyName = propertyName;
		}

		public PropertyComputation(String id, String propertyName, XmlNode computationNode)
		{
			this.id = id;
			this.propertyName = propertyName;
			this.computationNode = computationNode;
		}

		public XmlNode getComputationNode()
		{
			return computationNode;
		}

		public String getId()
		{
			return id;
		}

		public void setId(String id)
		{
			this.id = id;
		}

		public String getPropertyName()
		{
			return propertyName;
		}

		public void setPropertyName(String propertyName)
		{
			this.propertyName = propertyName;
		}

		/// <summary>
		/// A missing property throws rather than giving a made-up value.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			if(!variables.ContainsKey(propertyName))
			{
				throw new Exception("Variable " + propertyName + " of computation " + id + " has no value.");
			}
			return (IValue)variables[propertyName];
		}
	}
}
