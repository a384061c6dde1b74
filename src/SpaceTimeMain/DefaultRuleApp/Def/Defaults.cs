using System;
using System.Collections;
using System.Xml;

using SpaceTimeMain.DefaultRuleApp.Rule;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// Defaults is used for mapping propertyTypes to defaultValues.
	/// </summary>
	public class Defaults
	{
		/// <summary>
		/// Holds the property type this default applies to, the value written for it and the
		/// computations its values may refer to by id.
		/// </summary>
		private string type;
		public IValue defaultValue;
		private XmlNode defaultsNode;
		private ArrayList computations = new ArrayList();
		private bool unknownEffect = false;

		#region Constructors

		/// <summary>
		/// Constructs a new Defaults instance.
		/// </summary>
		/// <param name="type">The type (propertyName) of this instance.</param>
		public Defaults(string type)
		{
			this.type = type;
		}

		/// <summary>
		/// Constructs a new Defaults instance from an xml node.
		/// </summary>
		/// <param name="type">The type (propertyName) of this instance.</param>
		/// <param name="defaultsNode">The defaults node.</param>
		public Defaults(string type, XmlNode defaultsNode)
		{
			this.defaultsNode = defaultsNode;
			this.type = type;
		}
		#endregion

		public XmlNode getDefaultNode()
		{
			return defaultsNode;
		}

		public ArrayList getComputations()
		{
			return this.computations;
		}

		public void setValue(IValue defaultValue)
		{
			this.defaultValue = defaultValue;
		}

		public string compute()
		{
			return null;
		}

		/// <summary>
		/// Linear search by id; the first match wins if ids repeat, and null comes back when none
		/// matches.
		/// </summary>
		public IComputation getComputation(string computationId)
		{
			foreach(IComputation computation in computations)
			{
				if (computation.getId().Equals(computationId)) return computation;
			}
			return null;
		}

		public string getType()
		{
			return type;
		}

		public void setType(string type)
		{
			this.type = type;
		}

		/// <summary>
		/// Evaluates against the given variables first, so computed parts are resolved before the
		/// node is built.
		/// </summary>
		public XmlNode evaluate(Hashtable variables)
		{
			return defaultValue.evaluate(variables).getNode();
		}

		/// <summary>
		/// The evaluated value writes itself into the property; value types that do not override
		/// setProp leave it unchanged.
		/// </summary>
		public void setRuleEffect(Hashtable variables, SpaceTimeProperty prop)
		{
			IValue val = defaultValue.evaluate(variables);
			val.setProp(prop);
		}

		#region Accessor Methods

		public bool UnknownEffect
		{
			get { return unknownEffect; }
			set { unknownEffect = value; }
		}

		#endregion

	}
}
