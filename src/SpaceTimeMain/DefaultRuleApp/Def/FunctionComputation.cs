using System;
using System.Collections;
using System.Xml;

using SpaceTimeMain.DefaultRuleApp.Rule;

namespace SpaceTimeMain.DefaultRuleApp.Def
{
	/// <summary>
	/// FunctionComputation computes a value by executing a named function on the rule's owner.
	/// </summary>
	public class FunctionComputation : IComputation
	{
		private String id;
		private String functionName;
		private ArrayList arguments = new ArrayList();
		private XmlNode computationNode;
		private IRule rule;

		/// <summary>
		/// Constructs a new FunctionComputation value.
		/// </summary>
		/// <param name="id">The computation id.</param>
		/// <param name="functionName">The function to execute.</param>
		/// <param name="computationNode">The computation node.</param>
		/// <param name="rule">The rule owning this computation.</param>
		public FunctionComputation(String id, String functionName, XmlNode computationNode, IRule rule)
		{
			this.id = id;
			this.functionName = functionName;
			this.computationNode = computationNode;
			this.rule = rule;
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

		public String getFunctionName()
		{
			return functionName;
		}

		public void setFunctionName(String functionName)
		{
			this.functionName = functionName;
		}

		public ArrayList getArguments()
		{
			return arguments;
		}

		private static int barf = 0;
		/// <summary>
		/// Looks up a variable by name and returns its text; uncomputed values are evaluated
		/// against the same table first.
		/// </summary>
		public string getVariable(Hashtable variables, String propertyName)
		{
			// A missing variable throws, so the function never runs on a made-up argument.
			if(!variables.ContainsKey(propertyName))
			{
				Console.Error.WriteLine("BARF333: " + propertyName);
				throw new Exception("Variable " + propertyName + " of function " + functionName + " has no value.");
			}
			IValue value = (IValue)variables[propertyName];
			if(value is UncomputedValue)
			{
				return ((UncomputedValue)value).evaluate(variables).ToString();
			}
			return value.ToString();
		}
		
		/// <summary>
		/// Every argument name is resolved to text before the owner runs the function by name.
		/// </summary>
		public IValue evaluate(Hashtable variables)
		{
			ArrayList args = new ArrayList();
			foreach(String arg in arguments)
			{
				args.Add(getVariable(variables, arg).ToString());
			}
			Object result = rule.getOwner().ExecuteFunction(functionName, true, args.ToArray());
			// Double and int results are wrapped by type, float, long and decimal results become
			// a DoubleValue, and any other result, such as a string, is kept as a constant Value.
			if(result.GetType().Equals(typeof(double)))
			{
				return new DoubleValue((double)result);
			} else if(result.GetType().Equals(typeof(int))) {
				return new IntValue((int)result);
			} else if(result is float || result is long || result is decimal) {
				return new DoubleValue(Convert.ToDouble(result));
			} else {
				return new Value(result);
			}
		}
	}
}
