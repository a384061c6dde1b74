/*
 * Wraps a SpaceTimeNode as an object that rules act on. The constructor records whether the object
 * is a request, room or grass, and creates a priority queue named after the node. It also indexes
 * every node property by name in an ObjectProperty. Each ObjectProperty keeps the list of rules
 * attached to its property, and deleteRule can remove a rule from that list by name.
 */
using System;
using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;
using System.Collections.Generic;
using SpaceTimeMain.DefaultRuleApp.Rule;

namespace SpaceTimeMain.DefaultRuleApp.WorldObjects
{
	public class WorldObject : Node
	{
		private SpaceTimeNode node;
		private bool typeRoom = false;
		private bool typeRequest = false;
		private bool typeGrass = false;
		private Hashtable properties = new Hashtable();
		private PriorityQueue priorityQueue = new PriorityQueue();
		private Hashtable applicabilityTable = new Hashtable();
        /// <summary>
        /// Read from the wrapped node on each access. Nothing is cached.
        /// </summary>
        public string Name { get { return getNode().Name; } }


        /// <summary>
        /// The table is returned as is, so callers share and change the same instance.
        /// </summary>
        public Hashtable ApplicabilityTable
        {
            get { return applicabilityTable; }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="node">Node of the Object from the xml file</param>
		/// <param name="type">Type of Object: room, request, grass, etc.</param>
		public WorldObject(ref SpaceTimeNode node, string type)
		{
			// Replaces the queue made by the field initializer with one labelled by the node's
			// name.
			priorityQueue = new PriorityQueue(node.Name);
			// Only exact, case-sensitive matches set a flag. Any other type string leaves all
			// three flags false.
			if (type.Equals("request")) typeRequest = true;
			if (type.Equals("room")) typeRoom = true;
			if (type.Equals("grass")) typeGrass = true;
			this.node = node;
			DMArrayList propertyNames = node.GetPropertyNames();

			// Properties are copied only here, so properties added to the node later are not
			// indexed. Hashtable.Add would throw ArgumentException on a repeated name.
			for (DMEnumerator it = propertyNames.GetEnumerator(); it.MoveNext(); ) 
			{
				SpaceTimeProperty stp = node.GetProperty((string) it.Current());
				properties.Add((string) it.Current(), new ObjectProperty(ref stp));
			}
		}

		public Hashtable getProperties() {
			return properties;
		}

		public ObjectProperty getProperty(string propertyName) {
			// Returns null for a name that has no entry.
			return (ObjectProperty) properties[propertyName];
		}

		public PriorityQueue getPriorityQueue() {
			return priorityQueue;
		}

		public SpaceTimeNode getNode() {
			return node;
		}

    public bool isGrass() {
      return typeGrass;
    }

    public bool isRoom() {
      return typeRoom;
    }

		public bool isRequest() {
			return typeRequest;
		}
	}

	public class ObjectProperty {
		private SpaceTimeProperty property;
		private ArrayList refRules = new ArrayList();

		public ObjectProperty(ref SpaceTimeProperty property) {
			this.property = property;
		}

		public void addRule(ref EventRule rule) {
			refRules.Add(rule);
		}

		public void addRule(ref RoomRule rule) {
			refRules.Add(rule);
		}

		public void addRule(ref CostRule rule) {
			refRules.Add(rule);
		}

        public void addRule(ref BumpingRule rule)
        {
            refRules.Add(rule);
        }

        public SpaceTimeProperty getProperty()
        {
            return property;
        }

		public ArrayList getRules() {
			return refRules;
		}

        /// <summary>
        /// We need this to delete crossconfDynamics rules after taking into account the effect.
        /// </summary>
        public void deleteRule(string ruleName)
        {
            for (int i = 0; i < refRules.Count; i++)
            {
                // Removes only the first rule with the given name, and does nothing when no rule
                // matches. Each stored rule must cast to IRule.
                if (((IRule)refRules[i]).getName().Equals(ruleName))
                {
                    refRules.RemoveAt(i);
                    break;
                }
            }
        }
	}
}
