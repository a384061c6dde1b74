/*
 * Keeps the totalBudget property of the node given to the constructor in step with that node's
 * crisisBudget property. The constructor records the crisis amount that is already counted. Each
 * change event for a node named "grass" reads the amount again and, if it differs, shifts
 * totalBudget by the difference. The other listener callbacks do nothing.
 */
using System;

namespace SpaceTime.DataModel
{
    public class BudgetListener : ChangeListener, Ch.Elca.Iiop.Idl.IIdlEntity
    {
        private SpaceTimeNode _grass;
        private int _extraBudgetValue = 0;
        public BudgetListener(SpaceTimeNode grass) 
        {
            _grass = grass;
            // Baseline for later differences: whatever crisis amount exists at construction is
            // taken as already included in totalBudget.
            _extraBudgetValue = GetCrisisBudgetValue();        
        }

        public void WorldStateNodeChanged(SpaceTimeNode node, NodeChangeSummary summary)
        {
            if (node.Name.Equals("grass"))
            {
                int budgetValue = GetCrisisBudgetValue();
                // Nothing is written when the crisis amount is unchanged, so other changes to the
                // node leave totalBudget alone.
                if (_extraBudgetValue != budgetValue)
                {                  
                    SpaceTimeProperty totalBudget = _grass.GetProperty("totalBudget");
                    // Only the difference is applied. For example, with totalBudget 1000, a
                    // recorded crisis amount of 200 and a new one of 300, the result is 1000 + 300
                    // - 200 = 1100.
                    int newBudget = totalBudget.MoneyValue + budgetValue - _extraBudgetValue;
                    _extraBudgetValue = budgetValue;
                    totalBudget.SetMoneyValue(newBudget);
                }
            }
        }
        
        private int GetCrisisBudgetValue()
        {
            int crisisBudgetValue = 0;
            SpaceTimeProperty crisisBudget = _grass.GetProperty("crisisBudget");
            // A missing property, or one whose text is "unknown", counts as 0. An uncertain crisis
            // budget contributes only the minimum of its distribution, truncated to int.
            if (crisisBudget != null && !"unknown".Equals(crisisBudget.StringValue))
            {
                UncertaintyDistributionData udd = crisisBudget.GetUncertaintyData();
                if (udd != null)
                    crisisBudgetValue = (int)udd.GetMin();
                else
                    crisisBudgetValue = crisisBudget.MoneyValue;
            }
            return crisisBudgetValue;
        }

        #region ChangeListener Members

        public void WorldStateGlobalScoreUpdated(double score)
        {
        }

        public void WorldStateNodeAdded(SpaceTimeNode node)
        {
        }

        public void WorldStateNodeScoreUpdated(string nodeId, double score)
        {
        }

        #endregion
    }
}
