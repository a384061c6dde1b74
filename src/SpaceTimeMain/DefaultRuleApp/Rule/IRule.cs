/*
 * Contract for a prioritised rule that holds variables, default values, properties and types, and
 * that applies to or is tested against a SpaceTimeNode. It extends the learning adapter's Rule.
 */
using System.Collections;
using SpaceTime.DataModel;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;

namespace SpaceTimeMain.DefaultRuleApp.Rule
{
	public interface IRule : SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule
	{
		//outward facing interface

		string getName();
		void setName(string name);
		int getPriority();
		void setPriority(int priority);
		ArrayList getVariables();
		Hashtable getDefaultValues();
		Hashtable getProperties();
		ArrayList getTypes();
		ArrayList applyRule(SpaceTimeNode currNode);
	    bool checkApplicability(SpaceTimeNode currNode);
		/// <summary>
		/// The priority is passed by ref, so an implementation can write a value back to the
		/// caller.
		/// </summary>
		bool checkApplicability(SpaceTimeNode node, ref int appPriorityInputRef, Hashtable validVariablesInput, ArrayList specifiedVariablesInput);
		bool hasUnknownEffect();
        void setUnknownEffect(bool isUnknownEffect);
        DefaultRuleApplication getOwner(); 
        
    }
}
