/*
 * Reads rule elements from an XML node, keeps the valid ones of one type, sorts them by priority
 * and writes their effects into a world state. Cost and bumping rules are checked against the node
 * with id "grass", and the first rule that yields a single value becomes a piecewise function on
 * the vendors manager or the data adapter. Room and event rules are checked for each named node
 * and rewrite that node's properties in repeated passes until a pass writes nothing. Preconditions
 * test property values against literal values or against numeric and nominal ranges. Effects are
 * built from computations that may call methods of a C# file compiled at construction, and
 * uncertainty distributions (PUDs) are discretized and expanded into weighted pieces whose count
 * is bounded by the configured granularity.
 */
using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Reflection;
using Microsoft.CSharp;

using SpaceTime.DataModel;
using SpaceTime.DataModel.VendorOrders;
using Numeric_PUDW;

namespace SpaceTimeMain
{
    /*
     * This class applies deterministic rules to a given WorldState.  The class
     * takes in an XmlDocument that represents a set of domain rules in XML.  It
     * also has the option of taking in a C# file for more complex computations that
     * cannot be represented with XML.
     * 
     * The rules go through differing stages of application depending on what type of rule they are.
     * Cost rules are of one type, bumping rules are of another, and room and event rules have the
     * same application algorithm.  Each set of rules gets its own 'apply' function.
     * 
     * The following happens to cost and bumping rules:
     * - The rules are parsed from the passed XML.  Each rule is analyzed for validity.
     * - A rule is checked to determine whether it is applicable in its context.
     * - All applicable rules are weeded out to keep only the rules whose preconditions
     *   were met by the highest priority property in the graph.
     * - This set of rules is evaluated to determine which rule has the highest priority
     *   (the priority on the rule level) and that rule is applied.
     * - If multiple rules are applicable at that highest priority and they compute different
     *   results, the rule applied is the first one in the group of rules found in the XML document.
     * 
     * The following happens to room and event rules:
     * - The engine iterates over each node in the graph. (One node may be a leaf.)
     * - The rules are parsed from the passed XML.  Each rule is analyzed for validity.
     * - For each node in the graph, a rule is checked to determine whether it is applicable in its context.
     * - All applicable rules are ordered by their priority on the rule level.
     * - These rules are applied in order from lowest priority to highest priority, 
     *   where previously applied rules are overwritten by rules of a higher priority.
     *       - Each rule may only modify one property, and each property modified by all
     *         applied rules must be defined in the input root world state.
     */
    public class DefaultRuleApplication
    {
        /// <summary>
        /// PUD granularity. 0 allows no distribution in a v1 slot, 1 replaces such a distribution
        /// by its mean, and a larger value caps the number of pieces produced through computeK.
        /// </summary>
        private int m_maxPUDPerPLF;
        /// <summary>
        /// Upper bound for a rule's declared priority. A property whose priority is one above this
        /// and whose owner is another node is given m_defaultInheritedPriority instead.
        /// </summary>
        private int m_maxPriority;
        /// <summary>
        /// Stands in for the max+1 priority of inherited properties, both when lowering a rule's
        /// priority and when comparing against an existing property before overwriting it.
        /// </summary>
        private int m_defaultInheritedPriority;
        /// <summary>
        /// ExecuteFunction joins this with the namespace as "Namespace.Class" to find the compiled
        /// functions.
        /// </summary>
        private string m_functionClassName;
        private string m_functionNamespace;
        /// <summary>
        /// Null when no functions file was given; ExecuteFunction then logs and returns null for
        /// every call.
        /// </summary>
        private Assembly m_functionAssembly;
        /// <summary>
        /// Gates all debugPrint output for this instance.
        /// </summary>
        private bool m_debugMode;
        /// <summary>
        /// Ids of every pdef and epdef at construction. getRulesData rejects preconditions that
        /// name other properties, and for room and event rules also effects that do.
        /// </summary>
        private ArrayList m_propertiesInWorldState;
        /// <summary>
        /// Gates the piece-by-piece PUD dumps in cartesian and functionCartesian; the constructor
        /// sets it false.
        /// </summary>
        private bool m_printPUDs;

        // These are just used to compare the priorities for event/room rules
        private class UnknownPropPriority {
            /// <summary>
            /// Instances carry no data. A priority slot holding one marks a property whose value is
            /// unknown, and computeRuleEffect tests it with "is" so it never blocks an effect.
            /// </summary>
            public UnknownPropPriority () { }
        }

        /// <summary>
        /// Single shared marker that applyRoomOrEventRules puts into the priority list in place of
        /// a number.
        /// </summary>
        private UnknownPropPriority unknownPropPriority = new UnknownPropPriority();
        /// <summary>
        /// Static, so one log file and writer are shared by every instance and created by the first
        /// instance built in debug mode.
        /// </summary>
        private static FileStream m_debugFS;
        /// <summary>
        /// AutoFlush is on, and debugPrint also flushes after every line.
        /// </summary>
        private static StreamWriter m_debuggingLog;

        /// <summary>
        /// Reads limits and debug settings from the world state's parameters, compiles the optional
        /// functions file and records the ids of all pdefs and epdefs for rule validation. A
        /// compile error in the functions file propagates out of this constructor as the exception
        /// thrown by BuildAssembly.
        /// </summary>
        public DefaultRuleApplication(SpaceTimeDataAdapter worldStateDataInput,
                                      string functionsFileNameInput,
                                      string functionClassNameInput,
                                      string functionNameSpaceInput)
        {
            Parameters parameters = worldStateDataInput.GetParameters();
            m_maxPUDPerPLF = parameters.defaultRuleGranularity;
            m_debugMode = parameters.debugModeOn;

            // The writer is created only when none exists yet, because the field is static; a
            // later instance in debug mode reuses it.
            if (m_debugMode && m_debuggingLog == null)
            {
                if (!Directory.Exists("../debug"))
                    Directory.CreateDirectory("../debug");

                // OpenOrCreate does not truncate, so each run writes from the start of any
                // existing file.
                m_debugFS = new FileStream("../debug/rules.txt", FileMode.OpenOrCreate, FileAccess.Write);
                m_debuggingLog = new StreamWriter(m_debugFS);
                m_debuggingLog.AutoFlush = true;
            }

            // The PUD dumps stay off regardless of debug mode.
            m_printPUDs = false;
            m_maxPriority = parameters.maxPriority;
            m_defaultInheritedPriority = parameters.inheritedPriorityVal;
            m_functionClassName = functionClassNameInput;
            m_functionNamespace = functionNameSpaceInput;
            // With no file name the assembly stays null, and every function call in a computation
            // then returns null from ExecuteFunction.
            if (functionsFileNameInput != null)
                m_functionAssembly = BuildAssembly(functionsFileNameInput);

            m_propertiesInWorldState = new ArrayList();

            // Only Contains is used on this list, so the order of pdef and epdef ids does not
            // matter.
            for (int i = 0; i < worldStateDataInput.PdefCount(); i++)
                m_propertiesInWorldState.Add(worldStateDataInput.PdefAt(i).Id);
            for (int i = 0; i < worldStateDataInput.EpdefCount(); i++)
                m_propertiesInWorldState.Add(worldStateDataInput.EpdefAt(i).Id);
        }

        /// <summary>
        /// Applies the cost rules from the input rules document to worldData
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDoc"></param>
        /// <returns></returns>
        public bool applyCostRules(SpaceTimeDataAdapter worldData, XmlNode rulesDoc,
            int functionPriority)
        {
            // "cost" selects the cost-function target in applyCostOrBumpingRules and also filters
            // rules by their type attribute, which is compared in lowercase.
            return applyCostOrBumpingRules(worldData, rulesDoc, functionPriority, "cost");
        }

        /// <summary>
        /// Applies the bumping rules from the input rules document to worldData
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDoc"></param>
        /// <returns></returns>
        public bool applyBumpingRules(SpaceTimeDataAdapter worldData, XmlNode rulesDoc,
            int functionPriority) { 
            // "bump" must equal a rule's type attribute after lowercasing, and selects the bumping
            // penalty target.
            return applyCostOrBumpingRules(worldData, rulesDoc,functionPriority, "bump");
        }

        /// <summary>
        /// Applies the room rules from the input rulesDoc to worldData for all of the
        /// node (room) names in validRooms
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDocInput"></param>
        /// <param name="validRooms"></param>
        /// <returns></returns>
        public bool applyRoomRules(SpaceTimeDataAdapter worldData, XmlNode rulesDocInput,
            ArrayList validRooms)
        {
            // For room rules a property missing from a node reads as unknown.
            return applyRoomOrEventRules(worldData, rulesDocInput, validRooms, "room");
        }

        /// <summary>
        /// Applies the event rules from the input rulesDoc to worldData for all of the
        /// node (event) names in validEvents
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDocInput"></param>
        /// <param name="validEvents"></param>
        /// <returns></returns>
        public bool applyEventRules(SpaceTimeDataAdapter worldData, XmlNode rulesDocInput,
            ArrayList validEvents)
        {
            // For event rules a property missing from a node reads as absent instead of unknown.
            return applyRoomOrEventRules(worldData, rulesDocInput, validEvents, "event");
        }

        /// <summary>
        /// This function applies either bumping or cost rules to the worldData WorldState
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDoc"></param>
        /// <param name="ruleType"></param>
        /// <returns></returns>
        public bool applyCostOrBumpingRules(SpaceTimeDataAdapter worldData,
            XmlNode rulesDoc, int functionPriority, string ruleType)
        {
            int numApplicableRules;
            int currPriority;
            // Stays 0 unless a rule succeeds. It then holds that rule's priority after
            // checkApplicability has lowered it to the weakest precondition property.
            int highestPriority = 0;     // The priority of the rule whose effect is applied
            double x1tag, x2tag;
            bool assignedFirstTag;
            // Stays null until a rule yields a single value; it alone decides whether anything is
            // written.
            string ruleEffect = null; // Holds the XML as a string for a given effect of a rule
            string result;
            ArrayList allApplicableRules = new ArrayList();
            ArrayList allRulePriorities = new ArrayList();
            Hashtable allRules = new Hashtable();

            // Fills the three collections with the valid rules of this type: ids and priorities in
            // parallel lists, and a table from id to rule node.
            numApplicableRules = getRulesData(rulesDoc, ruleType, allApplicableRules,
                                              allRulePriorities, allRules);

            // Sort rules from lowest to highest using their priorities
            object[] applicableRules = allApplicableRules.ToArray();
            object[] rulePriorities = allRulePriorities.ToArray();
            // Sorts the priorities ascending and moves the ids with them, so the last index holds
            // the highest priority. Example: priorities [3,7,5] for ids [a,b,c] become [3,5,7] and
            // [a,c,b].
            Array.Sort(rulePriorities, applicableRules);

            XmlNode defaults = null;

            // Now we need to see which ones are applicable at the highest priority level
            for (int currIndex = numApplicableRules - 1; currIndex >= 0; currIndex--)
            {
                // The walk starts at the highest priority; currPriority is a copy that
                // checkApplicability may lower.
                XmlNode currRule = (XmlNode)allRules[applicableRules[currIndex]];
                currPriority = (int)rulePriorities[currIndex];
                // Created fresh for each rule, so values, allowed names and effect targets
                // gathered for one rule never reach the next.
                Hashtable validVarsOnlyForRule = new Hashtable();
                ArrayList specifiedVarsOnlyForRule = new ArrayList();
                ArrayList modifiedPropNamesOnlyForRule = new ArrayList();
                // Reset so a defaults element from an earlier rule is never reused; a rule with no
                // defaults gets no effect.
                defaults = null;
                // The checked node and the conference node are both the node with id "grass", so
                // property and conferenceProperty preconditions read the same node.
                if (checkApplicability(currRule, worldData.GetNodeById("grass"), worldData.GetNodeById("grass"), ref currPriority,
                    ruleType, validVarsOnlyForRule, specifiedVarsOnlyForRule, modifiedPropNamesOnlyForRule, ref defaults))
                {
                    if (defaults != null)
                    {
                        // The function priority takes the place of an existing property priority.
                        // The effect is computed only when the rule's priority is above
                        // functionPriority.
                        // A null list means the rule's effects were dropped; "" means the effect
                        // could not be computed, and an uncertain effect cannot become the
                        // function. Either way the walk goes on to the next rule.
                        ArrayList results = computeRuleEffect(defaults, currPriority, new ArrayList(new object[] { functionPriority }),
                            validVarsOnlyForRule, specifiedVarsOnlyForRule, ruleType);
                        // The priority list has one slot, so only the first effect's result is
                        // read. Example: with functionPriority 4, a rule whose effective priority
                        // is 4 gets a null result and is passed over, while one at 5 is computed.
                        result = results == null ? null : (string) results[0];
                        // A result containing "<pud>" comes from the cartesian expansion and is
                        // passed over, so only single-valued results become the function.
                        if (result != null && !result.Equals("") && result.IndexOf("<pud>") == -1)
                        {
                            // The walk goes down from the highest priority, so the first rule to
                            // succeed is the one applied.
                            ruleEffect = result;
                            highestPriority = currPriority;
                            break;
                        }
                    }
                }
            }

            if (ruleEffect != null)
            {
                try {

                    // Now we need to create some Plfs and convert our XML into a CertainPlf
                    XmlDocument doc = new XmlDocument();
                    // The effect is read as one element whose children alternate x and y values.
                    doc.LoadXml(ruleEffect);

                    CertainPlfImpl plf = new CertainPlfImpl();

                    // Get the values from the XML and create the plf with it
                    x1tag = x2tag = 0d;
                    // Children are read in pairs, the first of each pair as x and the second as y.
                    // Example: children 0, 10, 5, 20 give points (0,10) and (5,20); an odd last
                    // child is never added.
                    assignedFirstTag = false;
                    foreach (XmlNode currPoint in doc.DocumentElement)
                    {
                        if (!assignedFirstTag)
                        {
                            // Double.Parse throws on non-numeric text, and the catch below turns
                            // that into a false return.
                            x1tag = Double.Parse(currPoint.InnerText);
                            assignedFirstTag = true;
                        }
                        else if (assignedFirstTag)
                        {
                            x2tag = Double.Parse(currPoint.InnerText);
                            plf.AddPoint(x1tag, x2tag);
                            assignedFirstTag = false;
                        }
                    }

                    // Anything but "cost" or "bump" throws here and so returns false.
                    if (ruleType.Equals("cost"))
                    {
                        ((VendorsManagerImpl)worldData.GetVendorsManager()).SetCostFunction(plf);
                        ((VendorsManagerImpl)worldData.GetVendorsManager()).SetCostFunctionPriority(highestPriority);
                    }
                    else if (ruleType.Equals("bump"))
                    {
                        ((SpaceTimeDataAdapterImpl)worldData).SetBumpingPenaltyFunction(plf);
                        ((SpaceTimeDataAdapterImpl)worldData).SetBumpingPenaltyFunctionPriority(highestPriority);
                    }
                    else
                        throw new Exception();

                    return true;
                }
                catch (Exception e) {
                    // Parse failures and the unknown-type throw happen before anything is written
                    // to the world state.
                    debugPrint("An exception occurred: {0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
                    return false;
                }
            }

            else
                return false;
        }

        /// <summary>
        /// This function applies either room or event rules to the worldData WorldState
        /// </summary>
        /// <param name="worldData"></param>
        /// <param name="rulesDoc"></param>
        /// <param name="ruleType"></param>
        /// <returns></returns>
        public bool applyRoomOrEventRules(SpaceTimeDataAdapter worldData, XmlNode rulesDocInput,
            ArrayList validNodes, string ruleType)
        {
            ArrayList allApplicableRules = new ArrayList();
            ArrayList allRulePriorities = new ArrayList();
            Hashtable allRules = new Hashtable();
            // Collects the valid rules of this type the same way as for cost and bumping rules.
            int numApplicableRules = getRulesData(rulesDocInput, ruleType, allApplicableRules,
                                              allRulePriorities, allRules);

            // Sort rules from lowest to highest using their priorities
            object[] applicableRules = allApplicableRules.ToArray();
            object[] rulePriorities = allRulePriorities.ToArray();
            // Sorted ascending by priority with the ids moved along, so index numApplicableRules-1
            // is the highest.
            Array.Sort(rulePriorities, applicableRules);

            int i, numValid;
            bool checkIfNodeIsValid = true, notDone;

            // Each name is looked up in the world state, and names with no node are skipped
            // without a log line.
            IEnumerator validNodeNamesEnum = validNodes.GetEnumerator();
            while (validNodeNamesEnum.MoveNext())
            {
                String nodeName = (String)validNodeNamesEnum.Current;
                checkIfNodeIsValid = true;
                numValid = 0;
                SpaceTimeNode node = worldData.GetNodeById(nodeName);
                notDone = true;

                if (node == null)
                {
                    continue;
                }

                // checkIfNodeIsValid is set true before this loop and on every write and is
                // cleared only after it, so passes repeat while the previous pass wrote at least
                // one result. The first pass always runs.
                while (notDone && (checkIfNodeIsValid || numValid < (numApplicableRules-1)))
                {
                    // Cleared at the start of each pass; only a written result sets it again.
                    notDone = false;

                    // We need to apply rules from lowest priority to highest priority in order for the
                    // higher priority rules to be applied after lower priority rules
                    for (i = numApplicableRules - 1; i >= 0; i--)
                    {
                        // The loop visits the sorted rules from the highest index down. Precedence
                        // comes from the priority check in computeRuleEffect: the written XML
                        // carries the rule's priority, so a later rule whose priority is equal or
                        // lower skips that property.
                        numValid++;

                        XmlNode currRule = (XmlNode)allRules[applicableRules[i]];
                        int currPriority = (int)rulePriorities[i];
                        // Created fresh for each rule on each pass.
                        Hashtable validVarsOnlyForRule = new Hashtable();
                        ArrayList specifiedVarsOnlyForRule = new ArrayList();
                        ArrayList modifiedPropNamesOnlyForRule = new ArrayList();

                        XmlNode defaults = null;

                        // Preconditions of kind property read this node; those of kind
                        // conferenceProperty read the node with id "grass".
                        if (checkApplicability(currRule, node, worldData.GetNodeById("grass"), ref currPriority,
                            ruleType, validVarsOnlyForRule, specifiedVarsOnlyForRule, modifiedPropNamesOnlyForRule, ref defaults))
                        {
                            if (defaults != null)
                            {
                                // One slot per effect, in document order, matching how
                                // computeRuleEffect indexes effects.
                                ArrayList currPriorities = new ArrayList(modifiedPropNamesOnlyForRule.Count);
                                for (int j = 0; j < modifiedPropNamesOnlyForRule.Count; j++)
                                    currPriorities.Add(null);

                                int propPriorityIndex = -1;
                                foreach (String propName in modifiedPropNamesOnlyForRule)
                                {
                                    propPriorityIndex++;
                                    // -1000 marks a property the node lacks and never blocks the
                                    // effect; it is overwritten below when the node has the
                                    // property.
                                    currPriorities[propPriorityIndex] = -1000;
                                    SpaceTimeProperty varSTProperty = node.GetProperty(propName);
                                    if (varSTProperty != null)
                                    {
                                        // The existing priority decides whether the effect may
                                        // overwrite. Example: with maximum 10 and inherited
                                        // priority 4, a property at 11 owned by the parent counts
                                        // as 4, so a rule at 5 overwrites it.
                                        currPriorities[propPriorityIndex] = varSTProperty.Priority;
                                        // An unknown value gets the marker instead of its
                                        // priority, so unknown properties are filled whatever
                                        // their priority.
                                        if (varSTProperty.ToString().ToLower().Trim().Equals("unknown"))
                                            currPriorities[propPriorityIndex] = unknownPropPriority;
                                        else if ((int)currPriorities[propPriorityIndex] == m_maxPriority + 1 && !node.Name.Equals(varSTProperty.OwnerNode.Name))
                                            currPriorities[propPriorityIndex] = m_defaultInheritedPriority;
                                    }
                                }

                                // Returns one entry per effect: null when blocked by priority, ""
                                // when it could not be computed, otherwise the value XML.
                                ArrayList results = computeRuleEffect(defaults, currPriority, currPriorities,
                                    validVarsOnlyForRule, specifiedVarsOnlyForRule, ruleType);
                                // null means every effect of this rule was dropped.
                                if (results == null)
                                    continue;

                                // order walks the same effect positions as
                                // modifiedPropNamesOnlyForRule, so result i is written to property
                                // i.
                                int order = -1;
                                foreach (String result in results)
                                {
                                    ++order;

                                    // null results were skipped by priority, and "" results could
                                    // not be computed; neither is written. Writing any other result
                                    // counts as a change and forces another pass.
                                    if (result != null && !result.Equals(""))
                                    {
                                        // A write resets the counters and requests another pass,
                                        // so rules whose preconditions read the new value are
                                        // checked again.
                                        numValid = 0;
                                        checkIfNodeIsValid = true;
                                        notDone = true;

                                        try
                                        {
                                            // The property is stored with the rule's effective
                                            // priority, which later comparisons use.
                                            SetPropertyValue(result, (string) modifiedPropNamesOnlyForRule[order], node,
                                                worldData, currPriority);
                                        }
                                        catch (Exception e)
                                        {
                                            debugPrint("An exception occurred: {0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
                                            // A failed write stops the whole application with
                                            // false; writes already made stay in place.
                                            return false;
                                        }
                                    }
                                } // end results foreach
                            } // end if defaults != null
                        } // end checkApplicability
                    } // end for loop
                }
                checkIfNodeIsValid = false;
            } // end validNodes while
            // false is returned only from a failed write; nodes that were not found or had no
            // applicable rules still give true.
            return true;
        }

        /// <summary>
        /// This function sets the property value
        /// </summary>
        /// <param name="valueXml"></param>
        /// <param name="modifiedPropertyName"></param>
        /// <param name="currNode"></param>
        private void SetPropertyValue(String valueXml, String modifiedPropertyName, SpaceTimeNode currNode,
            SpaceTimeDataAdapter worldData, int appPriority)
        {
            // Wraps the computed value in a p element naming the property, flagged default and
            // carrying the given priority, so LoadProperty can build a property from it. The value
            // is inserted as raw XML text.
            valueXml = "<p type=\"" + modifiedPropertyName + "\" default=\"true\" "
                + "priority=\"" + appPriority + "\">" + valueXml + "</p>";

            debugPrint("  setting a property value for {0}. value XML:", currNode.Name);
            debugPrint("  {0}", valueXml);
            XmlDocument doc;

            doc = new XmlDocument();
            doc.LoadXml(valueXml);

            // The new property is built before the node is touched, so a parse error leaves the
            // node's old property in place; only then is the local property of that name removed
            // and the new one added.
            SpaceTimeProperty newProp = SpaceTimeDataAdapterImpl.LoadProperty((SpaceTimeDataAdapterImpl)worldData, doc.DocumentElement);
            ((SpaceTimeNodeImpl)currNode).RemoveLocalProperty(modifiedPropertyName);
            currNode.AddProperty(newProp);
        }

        /*
         * This function creates a list of the rules that can be applied
         * 
         */
        private int getRulesData(XmlNode rulesDocInput, string ruleTypeInput, ArrayList ruleListInput,
            ArrayList priorityListInput, Hashtable allRulesInput)
        {
            // Returns how many rules passed validation. Only those rules are appended to the three
            // collections, whose list indexes the caller then pairs through Array.Sort.
            int rulesApplicable = 0;
            int totalNumRules = 0;
            IEnumerator rulesCollection = rulesDocInput.GetEnumerator();
            while (rulesCollection.MoveNext())
            {
                totalNumRules++;
                XmlNode currRule = (XmlNode)rulesCollection.Current;
                // Ids are lowercased, so ids that differ only in case collide in the table.
                string ruleID = "";
                // A rule with no priority component keeps -1. The range check only runs on a
                // priority component, so such a rule is still accepted and sorts below every
                // checked rule.
                int currPriority = -1;
                bool currRuleIsValid = true;

                // Skip this rule if it's just a comment
                if (currRule.NodeType.Equals(XmlNodeType.Comment))
                    continue;

                // Get rule ID
                if (currRule.Attributes["id"] != null)
                    ruleID = currRule.Attributes["id"].Value.ToLower();
                else {
                    // Rules without an id are dropped before any other check.
                    debugPrint("Error: A rule did not have a name specified. Ignoring that rule.");
                    continue;
                }

                if (currRule.Attributes["type"] == null)
                {
                    debugPrint("Error: Rule {0} did not have a type specified. Ignoring that rule.", ruleID);
                    continue;
                }

                else if (!currRule.Attributes["type"].Value.ToLower().Equals(ruleTypeInput))
                {
                    // The rule's type is lowercased before comparing; the callers pass lowercase
                    // strings.
                    debugPrint("Skipping rule {0} because it is not of the correct type.", ruleID);
                    continue;
                }

                // Validate the rule
                IEnumerator ruleComponentsCollection = currRule.GetEnumerator();
                // Validation stops at the first bad component, and comment nodes are skipped.
                while (ruleComponentsCollection.MoveNext() && currRuleIsValid != false)
                {
                    XmlNode currRuleComponent = (XmlNode)ruleComponentsCollection.Current;
                    String componentType = "";

                    if (currRuleComponent.NodeType.Equals(XmlNodeType.Comment))
                        continue;

                    // Only p elements are checked for a missing type here; the next line reads the
                    // type attribute of every component.
                    if (currRuleComponent.Name.Equals("p") && currRuleComponent.Attributes["type"] == null)
                    {
                        debugPrint("Error: A rule property in rule {0} did not have a type specified.", ruleID);
                        currRuleIsValid = false;
                        break;
                    }

                    componentType = currRuleComponent.Attributes["type"].Value;

                    if (componentType.Equals("priority"))
                    {
                        try
                        {
                            // The priority must be an integer from 0 to m_maxPriority inclusive.
                            // Example: with maximum 10, "10" is accepted while "11" or "-1" makes
                            // the rule invalid.
                            currPriority = int.Parse(currRuleComponent.InnerText);
                        }
                        catch
                        {
                            debugPrint("Error: The priority for rule {0} was not a valid integer.", ruleID);
                            currRuleIsValid = false;
                            break;
                        }

                        if (currPriority < 0 || currPriority > m_maxPriority)
                        {
                            debugPrint("Error: Rule {0} did not have a priority between 0 and the maximum priority of {1}.",
                                ruleID, m_maxPriority);
                            currRuleIsValid = false;
                            break;
                        }
                    }
                    else if (componentType.Equals("property") || componentType.Equals("conferenceProperty"))
                    {
                        // Precondition property names are matched case-sensitively against the
                        // pdef and epdef ids.
                        if (currRuleComponent.Attributes["property"] == null)
                        {
                            debugPrint("Error: There was no property name specified for a precondition of rule {0}.", ruleID);
                            currRuleIsValid = false;
                            break;
                        }
                        else
                        {
                            if (!m_propertiesInWorldState.Contains(currRuleComponent.Attributes["property"].Value))
                            {
                                debugPrint("Error: Rule {0} references undefined property {1} in its preconditions", ruleID,
                                    currRuleComponent.Attributes["property"].Value);

                                currRuleIsValid = false;
                                break;
                            }
                        }
                    }
                    else if (componentType.Equals("defaults"))
                    {
                        IEnumerator effectsCollection = currRuleComponent.GetEnumerator();
                        while (effectsCollection.MoveNext())
                        {
                            XmlNode currEffect = (XmlNode)effectsCollection.Current;

                            if (currEffect.NodeType.Equals(XmlNodeType.Comment))
                                continue;

                            // Every effect must name the property it modifies in a type attribute.
                            if (currEffect.Attributes["type"] == null)
                            {
                                debugPrint("Error: The effect for rule {0} did not specify which property it modifies.", ruleID);
                                currRuleIsValid = false;
                                break;
                            }

                            if (!m_propertiesInWorldState.Contains(currEffect.Attributes["type"].Value))
                            {
                                // Only room and event rules require the target to be a known pdef
                                // or epdef; cost and bumping effects may name any property.
                                if (ruleTypeInput.Equals("room") || ruleTypeInput.Equals("event"))
                                {
                                    debugPrint("Error: The property being modified " +
                                        "by rule {0} is not found in any pdef or epdef tag in the worldstate.", ruleID);
                                    currRuleIsValid = false;
                                    break;
                                }
                            }
                        }
                    }
                } // end foreach component of the rule

                // If the rule was valid, put it in the list of rules that are applicable
                if (currRuleIsValid)
                {
                    // A second valid rule whose lowercased id is already in the table makes
                    // Hashtable.Add throw, and that exception is not caught here.
                    ruleListInput.Add(ruleID);
                    priorityListInput.Add(currPriority);
                    allRulesInput.Add(ruleID, currRule);
                    rulesApplicable++;
                }
                // Just ignore this rule if it was invalid
                else
                    debugPrint("Error: Ignoring rule {0} because it is invalid.", ruleID);
            }

            return rulesApplicable;
        }

        /*
         * This function checks for applicability and outputs the modifications we should make.
         * 
         * In these functions def refers to defaults
         * 
         */
        private bool checkApplicability(XmlNode ruleInput, SpaceTimeNode nodeInput, SpaceTimeNode grassInput,
            ref int appPriorityInputRef, String ruleTypeInput, Hashtable validVariablesInput, ArrayList specifiedVariablesInput,
            ArrayList modifiedPropertyNamesInput, ref XmlNode defaultsNodeInputRef)
        {
            // Scans components in document order, fills the caller's collections and ends with
            // false at the first failed condition. The ref priority is lowered to the lowest
            // priority among the precondition properties read, and the ref defaults is set to the
            // rule's defaults element when that element is reached.
            bool ruleIsApplicable = true;

            IEnumerator ruleComponentsEnum = ruleInput.GetEnumerator();
            while (ruleComponentsEnum.MoveNext() && ruleIsApplicable != false)
            {
                XmlNode currComponent = (XmlNode)ruleComponentsEnum.Current;

                if (currComponent.NodeType.Equals(XmlNodeType.Comment))
                    continue;

                // Type names are lowercased, so conferenceProperty arrives here as
                // conferenceproperty.
                String currType = currComponent.Attributes["type"].Value.ToLower();

                // Get the values of properties specified in this rule
                if (currType.Equals("property") || currType.Equals("conferenceproperty"))
                {
                    String propertyName = currComponent.Attributes["property"].Value;
                    // known, unknown and absent are keywords; any other expected value goes to
                    // evaluateIfValidProperty as a literal or range.
                    String expectedValue = currComponent.InnerText.ToLower().Trim();
                    SpaceTimeNode node = null;

                    // property reads the node being checked; conferenceproperty reads the node
                    // passed as grassInput.
                    if (currType.Equals("property"))
                        node = nodeInput;
                    else if (currType.Equals("conferenceproperty"))
                        node = grassInput;
                    else
                        throw new Exception();

                    // known requires a present property whose text is neither absent nor unknown.
                    if (expectedValue.Equals("known"))
                    {
                        if (node.GetProperty(propertyName) == null
                            || node.GetProperty(propertyName).ToString().ToLower().Trim().Equals("absent")
                            || node.GetProperty(propertyName).ToString().ToLower().Trim().Equals("unknown"))
                        {
                            ruleIsApplicable = false;
                            break;
                        }
                    }
                    else if (expectedValue.Equals("unknown"))
                    {
                        // unknown fails for a missing property only on event rules, since
                        // getPropertyValue reads a missing property as absent there; for room
                        // rules a missing property counts as unknown.
                        if ((node.GetProperty(propertyName) == null && ruleTypeInput.Equals("event"))
                            || (node.GetProperty(propertyName) != null
                            && !node.GetProperty(propertyName).ToString().ToLower().Trim().Equals("unknown")))
                        {
                            ruleIsApplicable = false;
                            break;
                        }
                    }
                    else if (expectedValue.Equals("absent"))
                    {
                        // absent mirrors this: a missing property counts as absent for event rules
                        // and fails for room rules. For cost and bumping rules a missing property
                        // passes both unknown and absent.
                        if ((node.GetProperty(propertyName) == null && ruleTypeInput.Equals("room"))
                            || (node.GetProperty(propertyName) != null
                            && !node.GetProperty(propertyName).ToString().ToLower().Trim().Equals("absent")))
                        {
                            ruleIsApplicable = false;
                            break;
                        }
                    }
                    else if (!evaluateIfValidProperty(currComponent, node.GetProperty(propertyName)))
                    {
                        // A literal value or range that does not match rejects the rule.
                        ruleIsApplicable = false;
                        break;
                    }

                    // The value is recorded under the property name for later computations; an
                    // unknown precondition records nothing.
                    if (!expectedValue.Equals("unknown"))
                    {
                        // A property whose text reads error rejects the rule, and the enclosing
                        // loop ends on the cleared flag.
                        String currentPropertyValue = getPropertyValue(node.GetProperty(propertyName), ruleTypeInput).ToLower();
                        if (currentPropertyValue.Equals("error"))
                        {
                            debugPrint("Error: There was an error getting the value for a property.");
                            ruleIsApplicable = false;
                        }
                        // A second precondition on the same property keeps the first value.
                        else if (!validVariablesInput.ContainsKey(propertyName))
                            validVariablesInput.Add(propertyName, currentPropertyValue);
                    }

                    // Check if the current priority needs to be updated
                    if (node.GetProperty(propertyName) != null &&
                        !node.GetProperty(propertyName).ToString().ToLower().Trim().Equals("unknown"))
                    {
                        // Lowers the rule's effective priority when this property's priority is
                        // lower. Example: a rule at 6 reading properties at 4 and 8 ends at 4; an
                        // undefined priority of -1 leaves it unchanged.
                        int propertyPriority = node.GetProperty(propertyName).Priority;
                        if (propertyPriority == m_maxPriority + 1 && !node.Name.Equals(node.GetProperty(propertyName).OwnerNode.Name))
                            propertyPriority = m_defaultInheritedPriority;
                        // A value with no priority set (-1) does not lower the rule's priority.
                        if (propertyPriority != SpaceTimePropertyImpl.PRIORITY_UNDEFINED && propertyPriority < appPriorityInputRef)
                        {
                            appPriorityInputRef = propertyPriority;
                        }
                    }
                }
                // Get the values of variable values specified in this rule
                else if (currType.Equals("variables") || currType.Equals("conferencevariables"))
                {
                    // Each listed name is exposed to computations and also added to the allowed
                    // list; once that list is non-empty, computations reject names not on it.
                    IEnumerator varsEnum = currComponent.GetEnumerator();
                    while (varsEnum.MoveNext())
                    {
                        XmlNode currV = (XmlNode)varsEnum.Current;
                        String varName = "";

                        if (currV.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        if (currV.Attributes["name"] == null
                            || currV.Attributes["name"].Value.Equals(""))
                        {
                            debugPrint("A variable in rule {0} does not have a valid name. Skipping this rule.",
                                ruleInput.Attributes["id"].Value);
                            ruleIsApplicable = false;
                            break;
                        }

                        varName = currV.Attributes["name"].Value;
                        specifiedVariablesInput.Add(varName);

                        // A value already recorded by a precondition for the same name is kept.
                        if (!validVariablesInput.ContainsKey(varName))
                        {
                            String varValue = "";

                            // variables read the node being checked and conferencevariables read
                            // grassInput; missing properties read as absent or unknown by rule
                            // type.
                            if (currType.Equals("variables"))
                                varValue = getPropertyValue(nodeInput.GetProperty(varName), ruleTypeInput).ToLower();
                            else
                                varValue = getPropertyValue(grassInput.GetProperty(varName), ruleTypeInput).ToLower();

                            if (varValue.Equals("error"))
                            {
                                debugPrint("Error: There was an error getting the value for a property.");
                                ruleIsApplicable = false;
                            }
                            else
                                validVariablesInput.Add(varName, varValue);
                        }
                    }
                }
                else if (currType.Equals("type"))
                {
                    // Passes when any listed type equals the name of the node or of one of its
                    // ancestors. Example: a node whose parent is named hall passes a type element
                    // listing hall.
                    bool typeFound = false;
                    IEnumerator typeComponents = currComponent.GetEnumerator();
                    while (!typeFound && typeComponents.MoveNext())
                    {
                        // n restarts from the node being checked for each listed type.
                        SpaceTimeNode n = nodeInput;
                        XmlNode currTypeComponent = (XmlNode)typeComponents.Current;

                        if (currTypeComponent.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        if (currTypeComponent.Attributes["type"] == null ||
                            currTypeComponent.Attributes["type"].Value.Equals(""))
                        {
                            ruleIsApplicable = false;
                            break;
                        }

                        String typeName = currTypeComponent.Attributes["type"].Value;

                        while (n != null)
                        {
                            if (n.Name != null && n.Name.Equals(typeName))
                            {
                                typeFound = true;
                                break;
                            }
                            n = n.Parent;

                        }
                    }

                    if (!typeFound)
                    {
                        ruleIsApplicable = false;
                        break;
                    }
                }

                // Get the modifications that were specified to be made
                else if (currType.Equals("defaults"))
                {
                    // Set as soon as the element is reached; callers use it only when the whole
                    // check returns true.
                    defaultsNodeInputRef = currComponent;
                    IEnumerator effectComponentsEnum = defaultsNodeInputRef.GetEnumerator();
                    while (effectComponentsEnum.MoveNext())
                    {
                        XmlNode currEffectComponent = (XmlNode)effectComponentsEnum.Current;
                        if (currEffectComponent != null && currEffectComponent.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        if (currEffectComponent == null
                            || currEffectComponent.Attributes["type"] == null)
                        {
                            ruleIsApplicable = false;
                            break;
                        }

                        // Target names are listed in document order, one per non-comment child,
                        // matching the slots computeRuleEffect fills.
                        modifiedPropertyNamesInput.Add(currEffectComponent.Attributes["type"].Value);
                    } // end effect components while
                }
            }
            return ruleIsApplicable;
        }

        /// <summary>
        /// Builds one result per effect in document order: null when an existing property at or
        /// above appPriority blocks it, "" when a computation or the value is missing or fails,
        /// otherwise the value XML with computation ids substituted. Returns null when an effect
        /// meets a v1 distribution at granularity 0 or a substitution throws, which drops every
        /// effect of the rule.
        /// </summary>
        private ArrayList computeRuleEffect(XmlNode defaultsNode, int appPriority, ArrayList currPriorities,
            Hashtable validVariables, ArrayList specifiedVariables, String ruleType)
        {
            // defaults is {}, appPriority is an int, and priorities is {} of ints
            ArrayList finalResults = new ArrayList(currPriorities.Count);
            // Slots start null, so a blocked effect stays null.
            for (int order = 0; order < currPriorities.Count; order++)
                finalResults.Add(null);

            XmlNode defaultNode;
            // propIndex counts only non-comment effects, keeping it aligned with currPriorities
            // and the caller's names list.
            int propIndex = -1;
            IEnumerator defaultsEnum = defaultsNode.GetEnumerator();
            while (defaultsEnum.MoveNext())
            {
                defaultNode = (XmlNode)defaultsEnum.Current;
                if (defaultNode.NodeType.Equals(XmlNodeType.Comment))
                    continue;
                // Example: an existing property at priority 5 blocks an effect whose rule is at 5
                // but not one at 6.
                propIndex++;

                // An existing property with priority >= appPriority is kept, and this effect is
                // skipped. The UnknownPropPriority marker and -1000, used for properties that do
                // not exist, never block, so unknown or missing properties are always filled.
                if (!(currPriorities[propIndex] is UnknownPropPriority) && (int)currPriorities[propIndex] != -1000 && (int)currPriorities[propIndex] >= appPriority)
                    continue;
                else if (currPriorities[propIndex] is UnknownPropPriority)
                    debugPrint("This property is unknown.");

                // get the information about this rule
                XmlNode valueNode = null;
                bool error = false;
                // SortedList keeps computations ordered by id, which fixes the order of the
                // substitutions below.
                SortedList computations = new SortedList();
                IEnumerator effectChildren = defaultNode.GetEnumerator();
                while (effectChildren.MoveNext())
                {
                    XmlNode currChild = (XmlNode)effectChildren.Current;

                    if (currChild.NodeType.Equals(XmlNodeType.Comment))
                        continue;

                    // Computations run in document order, and each result is added to
                    // validVariables so a later computation can use an earlier one's id.
                    if (currChild.Name.ToLower().Equals("computation"))
                    {
                        if (currChild.Attributes["id"] == null)
                        {
                            debugPrint("Error: A computation for a property in a rule did not have an id specified. Skipping this effect.");
                            error = true;
                            break;
                        }

                        // Create a variable for the current computation
                        String results = null;


                        try
                        {
                            // An exception is logged and leaves results null, which marks the
                            // effect as failed.
                            results = evaluateComputation(currChild, validVariables, specifiedVariables, null, null);
                        }
                        catch (Exception e)
                        {
                            debugPrint("{0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
                        }

                        if (results == null || results.ToLower().Trim().Equals("unknown") || results.Equals(""))
                        {
                            error = true;
                            break;
                        }

                        // Add stuff to the lists
                        computations.Add(currChild.Attributes["id"].Value, results);

                        // The allowed list only grows when it is already non-empty, since an empty
                        // list allows any name.
                        if (specifiedVariables.Count > 0 && !specifiedVariables.Contains(currChild.Attributes["id"].Value))
                            specifiedVariables.Add(currChild.Attributes["id"].Value);

                        // On a name clash the earlier value stays in validVariables.
                        if (validVariables[currChild.Attributes["id"].Value] != null)
                            debugPrint("Error: A variable or previous computation has the same name as the current computation being evaluated.");
                        else
                            validVariables.Add(currChild.Attributes["id"].Value, results);
                    }
                    else if (currChild.Name.ToLower().Equals("value"))
                    {
                        valueNode = currChild;
                        // The raw inner XML of value is the template in which computation ids are
                        // replaced below.
                        finalResults[propIndex] = currChild.InnerXml;
                    }
                }

                if (error)
                {
                    debugPrint("Error: Skipping this effect because its results could not be computed.");
                    finalResults[propIndex] = "";
                    continue;
                }

                // With no value tag the entry is still null; that is a missing value too.
                if (valueNode == null || ((String)finalResults[propIndex]).Equals(""))
                {
                    // A value element that is missing or empty fails this effect only; the other
                    // effects are still computed.
                    debugPrint("Error: The value for a property in an effect was missing or empty.");
                    finalResults[propIndex] = "";
                    continue;
                }

                // Compute the permuted PUD
                int size = computations.Count;
                // varNames and pudList stay parallel, one entry for each computation left as a
                // full distribution in a v1 slot.
                ArrayList varNames = new ArrayList();
                ArrayList pudList = new ArrayList();
                for (int i = 0; i < size; i++)
                {
                    String varName = (String)computations.GetKey(i);
                    String value = computations.GetByIndex(i).ToString();

                    bool replaced = false;

                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // Each computation result is parsed as XML whose root's first child
                        // carries the prob, low and high attributes.
                        doc.LoadXml(value);
                        XmlNode child = doc.DocumentElement.FirstChild;

                        // A single piece of probability 1 whose low equals high is a plain number.
                        // Example: computation rate with low and high 4 turns "<v1>rate</v1>" into
                        // "<v1>4</v1>".
                        if (child.Attributes["prob"].Value.Equals("1"))
                        {
                            if (child.Attributes["low"] != null && child.Attributes["high"] != null
                                && child.Attributes["low"].Value.Equals(child.Attributes["high"].Value))
                            {
                                value = child.Attributes["low"].Value;
                                finalResults[propIndex] = ((String)finalResults[propIndex]).Replace(varName, value);
                                replaced = true;
                            }
                        }
                        // A one-piece PUD whose low and high differ is substituted below like
                        // any other PUD.
                        if (!replaced && valueNode.FirstChild.NodeType.Equals(XmlNodeType.Text))
                            finalResults[propIndex] = ((String)finalResults[propIndex]).Replace(varName, value);
                        else if (!replaced)
                        {
                            // When the value's first child is an element, its children are
                            // searched for one whose text is exactly the id; a v2 slot receives
                            // the full distribution XML, a v1 slot is handled by granularity.
                            IEnumerator valueChildren = valueNode.FirstChild.GetEnumerator();
                            while (valueChildren.MoveNext())
                            {
                                XmlNode currValueChild = (XmlNode)valueChildren.Current;

                                if (currValueChild.InnerText.Equals(varName))
                                {
                                    if (currValueChild.Name.ToLower().Equals("v1"))
                                    {
                                        // Granularity 0 allows no distribution in a v1 slot and
                                        // drops every effect of the rule.
                                        if (m_maxPUDPerPLF == 0)
                                        {
                                            debugPrint("\nError: <v1> is a simple tag and cannot contain a pud.");
                                            return null;
                                        }
                                        else if (m_maxPUDPerPLF == 1)
                                        {
                                            Numeric_PUDW.RealPUDW pud = new Numeric_PUDW.RealPUDW(value);
                                            // Granularity 1 replaces the distribution by its mean.
                                            value = pud.Mean().ToString();
                                            finalResults[propIndex] = ((String)finalResults[propIndex]).Replace(varName, value);
                                        }
                                        else
                                        {
                                            // A larger granularity defers the distribution to the
                                            // cartesian expansion below.
                                            Numeric_PUDW.RealPUDW pud = new Numeric_PUDW.RealPUDW(value);
                                            pudList.Add(pud);
                                            varNames.Add(varName);
                                        }
                                    }
                                    else if (currValueChild.Name.ToLower().Equals("v2"))
                                        finalResults[propIndex] = ((String)finalResults[propIndex]).Replace(varName, value);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any parse or substitution error drops every effect of the rule.
                        debugPrint("Error: A computation was not properly computed." + e.Message);
                        return null;
                    }
                }

                // Compute the permuted PUD as a result of all pud variables found
                if (pudList.Count != 0)
                {
                    // k is the number of pieces each distribution is cut into so that k to the
                    // power of their count stays within the granularity. Example: granularity 9
                    // with two distributions gives k 3 and at most 9 pieces.
                    int k = computeK(m_maxPUDPerPLF, pudList.Count);
                    String results = "<pud>";
                    // Produces one piece per combination, with the product of the chosen pieces'
                    // probabilities and the template with every id replaced.
                    cartesian(pudList, varNames, 0, 1, (String)finalResults[propIndex], k, ref results);

                    finalResults[propIndex] = results + "</pud>";
                }
            }
            return finalResults;
        }

        /// <summary>
        /// Evaluates one computation element to the inner XML of a PUD, or to "unknown" when a
        /// needed variable is missing or unknown or a function call fails. Three forms are handled:
        /// text naming a variable, a function element, and a sequence of v1 and v2 pairs. Malformed
        /// input throws, and computeRuleEffect treats that as a failed effect.
        /// </summary>
        private string evaluateComputation(XmlNode computation,
        Hashtable firstValidVariables, ArrayList firstSpecifiedVariables,
        Hashtable secondValidVariables, ArrayList secondSpecifiedVariables)
        {

            if (firstValidVariables == null || firstSpecifiedVariables == null)
                throw new Exception("Error evaluating computation: firstValidVariables of firstSpecifiedVariables was null.");

            // If it is a basic-type computation
            if (computation.FirstChild.NodeType.Equals(XmlNodeType.Text))
            {
                // The text names one variable, and the room attribute chooses between the first
                // and second variable tables.
                String variableName = computation.InnerText.Trim();
                Hashtable allValidVariables = firstValidVariables;
                ArrayList allSpecifiedVariables = firstSpecifiedVariables;

                if (computation.Attributes["room"] != null)
                {
                    // computeRuleEffect passes null for the second tables, so secondroom throws on
                    // that path.
                    if (computation.Attributes["room"].Value.ToLower().Equals("secondroom"))
                    {
                        if (secondValidVariables == null || secondSpecifiedVariables == null)
                            throw new Exception("Error evaluating computation: " +
                                    "tried to access data from second room but valid variables " +
                                    "or specified variables was null");

                        allValidVariables = secondValidVariables;
                        allSpecifiedVariables = secondSpecifiedVariables;
                    }
                    else if (!computation.Attributes["room"].Value.ToLower().Equals("firstroom"))
                        throw new Exception("Error evaluating computation: " +
                            "the room attribute in a computation tag was not a valid value.");

                }

                // An empty allowed list permits any name; a non-empty one must contain it.
                if (allSpecifiedVariables.Count > 0 && !allSpecifiedVariables.Contains(variableName))
                    throw new Exception("Badly formed computation: variable specified in a computation tag was not in the list of allowed variables.  Variable name: " + variableName);

                if (allValidVariables[variableName] == null || allValidVariables[variableName].ToString().ToLower().Trim().Equals("unknown"))
                {
                    return "unknown";
                }

                Numeric_PUDW.RealPUDW pud;

                double x;
                // A numeric value becomes a single-value PUD, and any other text is parsed as PUD
                // XML.
                if (Double.TryParse((String)allValidVariables[variableName], NumberStyles.Any,
                    null, out x))
                    pud = new Numeric_PUDW.RealPUDW(x);
                else
                    pud = new Numeric_PUDW.RealPUDW((String)allValidVariables[variableName]);

                return pud.toXml().InnerXml;
            }
            // If it is a v1, v2 computation
            else
            {
                // Only the first non-comment child decides which form this computation takes.
                XmlNode firstChild = null;
                IEnumerator computationChildrenEnum = computation.GetEnumerator();
                XmlNode currChildNode;
                while (computationChildrenEnum.MoveNext())
                {
                    currChildNode = (XmlNode)computationChildrenEnum.Current;

                    if (currChildNode.NodeType.Equals(XmlNodeType.Comment))
                        continue;

                    firstChild = currChildNode;
                    break;
                }

                // If it is a function type
                if (firstChild.Name.Equals("function"))
                {
                    XmlNode function = firstChild;

                    if (function.Attributes["name"] == null
                        || function.Attributes["name"].Value.Equals(""))
                        throw new Exception("Badly formed computation: A function tag did " +
                            "not have the name of the function specified or the name was blank.");

                    String functionName = function.Attributes["name"].Value;
                    // nPUD counts the arguments whose value text contains "pud"; these are
                    // expanded piece by piece.
                    int nPUD = 0;
                    ArrayList functionValues = new ArrayList();

                    IEnumerator argumentsEnum = function.GetEnumerator();
                    while (argumentsEnum.MoveNext())
                    {
                        XmlNode currArg = (XmlNode)argumentsEnum.Current;

                        if (currArg.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        if (!currArg.Name.Equals("arg"))
                            throw new Exception("Badly formed computation: Expected arg tag in a function but got another tag instead.");

                        // A named argument reads a variable from the first table only; a value
                        // argument is passed on as literal text.
                        if (currArg.Attributes["name"] != null && !currArg.Attributes["name"].Value.Equals(""))
                        {
                            String argName = currArg.Attributes["name"].Value;
                            Hashtable allValidVariables = firstValidVariables;
                            ArrayList allSpecifiedVariables = firstSpecifiedVariables;

                            if (allSpecifiedVariables.Count > 0 && !allSpecifiedVariables.Contains(argName))
                                throw new Exception("Badly formed computation: variable specified in an arg tag was not in the list of allowed variables.  Variable name: " + argName);

                            // A missing variable makes the whole computation unknown.
                            if (allValidVariables[argName] == null)
                                return "unknown";

                            // The check is a plain substring test on the lowercased value text.
                            if (allValidVariables[argName].ToString().ToLower().IndexOf("pud") != -1)
                                nPUD++;

                            functionValues.Add(allValidVariables[argName]);
                        }
                        else if (currArg.Attributes["value"] != null && !currArg.Attributes["value"].Value.Equals(""))
                        {
                            functionValues.Add(currArg.Attributes["value"].Value);
                        }
                        else
                            throw new Exception("Badly formed computation: An argument for a " +
                                "function did not have a name specified or the name was blank.");
                    }

                    ArrayList resultingValues = new ArrayList();
                    ArrayList resultingProbs = new ArrayList();
                    ArrayList argsBuilt = new ArrayList(functionValues.Count);
                    for (int i = 0; i < functionValues.Count; i++)
                        argsBuilt.Add(null);
                    // Example: granularity 9 with two distribution arguments cuts each into 3
                    // pieces, giving 9 calls.
                    int k = computeK(m_maxPUDPerPLF, nPUD);

                    String result = null;
                    try {
                        // Calls the compiled static method once per combination of argument pieces
                        // and collects each return value with its probability.
                        functionCartesian(functionValues, argsBuilt, resultingValues, resultingProbs, 0, 1, k, functionName);

                        int size = resultingValues.Count;
                        // One call gives a plain result; several are gathered into a PUD of
                        // zero-width pieces and normalized as an integer PUD. Example: returns 4
                        // and 6 at probability 0.5 each give pieces low=high=4 and low=high=6.
                        if (size == 1)
                            result = resultingValues[0].ToString();
                        else
                        {
                            result = "<pud>";
                            for (int i = 0; i < size; i++)
                                result = result + "<piece prob=\"" + resultingProbs[i] + "\" low=\""
                                    + resultingValues[i] + "\" high=\"" + resultingValues[i] + "\" />";

                            result = result + "</pud>";
                            Numeric_PUDW.IntegerPUDW finalRes = new Numeric_PUDW.IntegerPUDW(result);
                            finalRes.Normalize();

                            result = finalRes.toXml().InnerXml;
                        }
                    }
                    catch (Exception e) {
                        debugPrint("An exception has occurred: " + e.Message + "\n" + e.StackTrace);
                        // A throwing call, including a null return on the single-call path where
                        // ToString fails, makes the computation unknown.
                        return "unknown";
                    }


                    if (result == null)
                        return "unknown";

                    Numeric_PUDW.RealPUDW pud;
                    double x;
                    // The result is read again as a number or a PUD so that every form returns the
                    // same XML shape.
                    if (Double.TryParse(result.ToString().Trim(), NumberStyles.Any,
                        null, out x))
                        pud = new Numeric_PUDW.RealPUDW(x);
                    else
                    {
                        try
                        {
                            pud = new Numeric_PUDW.RealPUDW(result);
                        }
                        catch (Exception e)
                        {
                            // A result that is neither a number nor a PUD counts as unknown.
                            debugPrint("A function result was not a number or a PUD: " + e.Message);
                            return "unknown";
                        }
                    }

                    return pud.toXml().InnerXml;
                }

                // It is a v1,v2 computation
                else
                {
                    // Children must alternate v1 then v2; a v2 without its v1 throws at once, and
                    // a v1 left open at the end throws after the loop.
                    bool expectingV1Tag = true;
                    Numeric_PUDW.RealPUDW currentResult = new Numeric_PUDW.RealPUDW();
                    Numeric_PUDW.RealPUDW finalResult = new Numeric_PUDW.RealPUDW();
                    IEnumerator computationChildren = computation.GetEnumerator();
                    while (computationChildren.MoveNext())
                    {
                        XmlNode currChild = (XmlNode)computationChildren.Current;

                        if (currChild.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        String name = currChild.Name.ToLower();

                        if (expectingV1Tag && !name.Equals("v1"))
                            throw new Exception("Badly formed computation: expected v1 tag but got another tag instead");

                        if (name.Equals("v1"))
                        {
                            double x;
                            // A v1 is either a numeric literal or a variable name.
                            if (!Double.TryParse(currChild.InnerText, NumberStyles.Any, null, out x))
                            {
                                String varName = currChild.InnerText;
                                Hashtable allValidVariables = firstValidVariables;
                                ArrayList allSpecifiedVariables = firstSpecifiedVariables;

                                if (currChild.Attributes["room"] != null)
                                {
                                    if (currChild.Attributes["room"].Value.ToLower().Equals("secondroom"))
                                    {
                                        if (secondValidVariables == null || secondSpecifiedVariables == null)
                                            throw new Exception("Error evaluating computation: " +
                                                    "tried to access data from second room but valid variables " +
                                                    "or specified variables was null");

                                        allValidVariables = secondValidVariables;
                                        allSpecifiedVariables = secondSpecifiedVariables;
                                    }
                                    else if (!currChild.Attributes["room"].Value.ToLower().Equals("firstroom"))
                                        throw new Exception("Error evaluating computation: " +
                                            "the room attribute in a v2 tag was not a valid value.");
                                }

                                if (allSpecifiedVariables.Count > 0 && !allSpecifiedVariables.Contains(varName))
                                    throw new Exception("Badly formed computation: variable specified in a v2 tag was not in the list of allowed variables.  Variable name: " + varName);

                                // A missing or unknown variable makes the whole computation
                                // unknown.
                                if (allValidVariables[varName] == null || allValidVariables[varName].ToString().ToLower().Trim().Equals("unknown"))
                                {
                                    return "unknown";
                                }
                                currentResult = new Numeric_PUDW.RealPUDW((String)allValidVariables[varName]);
                            }
                            else
                            {
                                currentResult = new Numeric_PUDW.RealPUDW(x);
                            }
                            expectingV1Tag = false;
                        }
                        else if (name.Equals("v2"))
                        {
                            String varName = currChild.InnerText;
                            Hashtable allValidVariables = firstValidVariables;
                            ArrayList allSpecifiedVariables = firstSpecifiedVariables;

                            if (currChild.Attributes["room"] != null)
                            {
                                if (currChild.Attributes["room"].Value.ToLower().Equals("secondroom"))
                                {
                                    if (secondValidVariables == null || secondSpecifiedVariables == null)
                                        throw new Exception("Error evaluating computation: " +
                                                "tried to access data from second room but valid variables " +
                                                "or specified variables was null");

                                    allValidVariables = secondValidVariables;
                                    allSpecifiedVariables = secondSpecifiedVariables;
                                }
                                else if (!currChild.Attributes["room"].Value.ToLower().Equals("firstroom"))
                                    throw new Exception("Error evaluating computation: " +
                                        "the room attribute in a v2 tag was not a valid value.");
                            }

                            if (allSpecifiedVariables.Count > 0 && !allSpecifiedVariables.Contains(varName))
                                throw new Exception("Badly formed computation: variable specified in a v2 tag was not in the list of allowed variables.  Variable name: " + varName);

                            if (allValidVariables[varName] == null || allValidVariables[varName].ToString().ToLower().Trim().Equals("unknown"))
                            {
                                return "unknown";
                            }

                            Numeric_PUDW.RealPUDW currValue;
                            double x;
                            if (Double.TryParse((String)allValidVariables[varName], NumberStyles.Any,
                                null, out x))
                                currValue = new Numeric_PUDW.RealPUDW(x);
                            else
                                currValue = new Numeric_PUDW.RealPUDW((String)allValidVariables[varName]);

                            // Each pair adds v1 times v2 to the running sum. Example: pairs (2,
                            // price 10) and (3, fee 1) give 2*10 + 3*1 = 23.
                            finalResult = finalResult + (currentResult * currValue);
                            // Cleared so a v2 cannot reuse the previous pair's v1.
                            currentResult = null;
                            expectingV1Tag = true;
                        }
                        else
                        {
                            throw new Exception("Badly formed computation: there was an " +
                                "invalid tag as part of the computation");
                        }
                    }

                    if (!expectingV1Tag)
                        throw new Exception("Badly formed computation: There was not a matching " +
                            "v2 tag for every v1 tag in a computation");

                    return finalResult.toXml().InnerXml;
                }
            }
        }

        /*
         * This method (with help from a couple other methods) is used to
         * compile the user code that is passed in as a file.  The result is
         * then executed by invoking certain functions.
         */
        private Assembly BuildAssembly(string fileNameInput)
        {
            // Compiles the functions file in memory as a library that references the
            // SpaceTime.Utilities assembly, and returns it.
            CSharpCodeProvider cp = new CSharpCodeProvider();
            ICodeCompiler cmp = cp.CreateCompiler();

            //Create parameters for the compiler
            CompilerParameters compilerParams = new CompilerParameters();
            compilerParams.GenerateExecutable = false;
            compilerParams.GenerateInMemory = true;
            // The functions may call the library's own helpers (SpaceTime.Utilities).
            compilerParams.ReferencedAssemblies.Add(typeof(SpaceTime.Utilities.MathUtilities).Assembly.Location);

            // Do the compilation
            CompilerResults cr = cmp.CompileAssemblyFromFile(compilerParams, fileNameInput);

            // Errors are gathered into one message with the line, column and text of each;
            // warnings alone do not stop the build.
            if (cr.Errors.HasErrors)
            {
                StringBuilder sb = new StringBuilder("Compiler Errors :\r\n");
                foreach (CompilerError ce in cr.Errors)
                    sb.AppendFormat("Line {0},{1}\t: {2}\n",
                           ce.Line, ce.Column, ce.ErrorText);
                throw new Exception(sb.ToString());
            }


            return cr.CompiledAssembly;
        }

        /// <summary>
        /// This function is given a function name and the arguments with which it 
        /// should be invoked. The function is invoked and the result is returned to
        /// the caller as an object.
        /// </summary>
        /// <param name="functionName">The name of the function to be invoked</param>
        /// <param name="args">The arguments for the method invocation in the proper order</param>
        /// <returns>The result of the method invocation as an object</returns>
        private Object ExecuteFunction(String functionName, bool isStatic, params object[] args)
        {
            // Returns null with a log line when the assembly, namespace, class or method name is
            // missing; otherwise finds the type by its full name and invokes the public method of
            // that name.
            if (m_functionAssembly == null)
            {
                debugPrint("\nError: Could not execute code because Assembly was null.  This is possibly due to the file name for the code to compile being missing.\n");
                return null;
            }

            // Ensure that the method specified for invocation is valid
            if (m_functionNamespace == null || m_functionNamespace.Equals(""))
            {
                debugPrint("\nError: Namespace for functions to be executed from file was missing or blank.\n");
                return null;
            }
            if (m_functionClassName == null || m_functionClassName.Equals(""))
            {
                debugPrint("\nError: Class name for functions to be executed from file was missing or blank.\n");
                return null;
            }
            if (functionName == null || functionName.Equals(""))
            {
                debugPrint("\nError: Function name for function to be executed from file was missing or blank.\n");
                return null;
            }

            Object returnVal = null;
            //Create the Instance
            Object instance = null;

            Type type = null;
            // A static call needs no instance and passes null as the target; otherwise an instance
            // is made with the parameterless constructor.
            if (isStatic)
                type = m_functionAssembly.GetType(m_functionNamespace + "." + m_functionClassName);
            else
            {
                instance = m_functionAssembly.CreateInstance(m_functionNamespace + "." + m_functionClassName);
                type = instance.GetType();
            }

            //Execute Method and return its result to caller
            MethodInfo method = type.GetMethod(functionName);
            // The arguments are passed as given; functionCartesian passes every one as a string.
            returnVal = method.Invoke(instance, args);

            return returnVal;
        }

        /// <summary>
        /// Fails when the property is missing or the precondition has no child nodes at all.
        /// </summary>
        private bool isInputParametersValid(XmlNode rule, SpaceTimeProperty property)
        {
            if (property == null)
                return false;
            else if (rule.FirstChild == null)
            {
                debugPrint("\nError: A precondition for a rule had no child nodes to use in evaluateIfValidProperty.\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// rangeTypeRef is empty only for the first range, so a second range for the same
        /// precondition throws.
        /// </summary>
        private void validateIntervalDataSyntax(XmlNode rangeNodeInput, ref string rangeTypeRef)
        {
            if (!rangeNodeInput.Name.ToLower().Equals("range"))
            {
                debugPrint("\nError: Expected a range tag but got another tag instead.");
                throw new Exception();
            }

            if (rangeTypeRef.Equals(""))
            {
                if (rangeNodeInput.Attributes["type"] == null)
                {
                    debugPrint("\nError: A range tag had no type specified.");
                    throw new Exception();
                }
                else
                    rangeTypeRef = rangeNodeInput.Attributes["type"].Value.ToLower();
            }
            else
            {
                debugPrint("\nError: More than one range was specified for a given precondition.");
                throw new Exception();
            }
        }

        /// <summary>
        /// Numeric children add their low and high as a pair, and nominal children add their
        /// lowercased text. Example: intervals 0..5 and 8..9 give [0, 5, 8, 9].
        /// </summary>
        private void parseIntervalData(XmlNode rangeNodeInput, string rangeTypeInput, ref ArrayList intervalValuesRef)
        {
            IEnumerator rangeValueIntervals = rangeNodeInput.GetEnumerator();
            while (rangeValueIntervals.MoveNext())
            {
                XmlNode rangeVal = (XmlNode)rangeValueIntervals.Current;

                if (rangeVal.NodeType.Equals(XmlNodeType.Comment))
                    continue;

                if (rangeTypeInput.Equals("numeric"))
                {
                    double low = double.Parse(rangeVal.Attributes["low"].Value);
                    double high = double.Parse(rangeVal.Attributes["high"].Value);

                    // A reversed interval throws, and evaluateIfValidProperty turns that into a
                    // failed match.
                    if (low > high)
                    {
                        debugPrint("\nError: The low attribute of an interval was greater than the high attribute.");
                        throw new Exception();
                    }

                    intervalValuesRef.Add(low);
                    intervalValuesRef.Add(high);
                }
                else if (rangeTypeInput.Equals("nominal"))
                {
                    intervalValuesRef.Add(rangeVal.InnerText.Trim().ToLower());
                }
                else
                {
                    debugPrint("\nError: The type of a range tag was not a valid type.");
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// An empty list, or an odd count for numeric data, throws.
        /// </summary>
        private void validateIntervalData(string rangeTypeInput, ArrayList intervalValuesInput)
        {
            // If there are no ranges, then there was no data in any interval
            if (intervalValuesInput.Count == 0)
            {
                debugPrint("\nError: No intervals or values were specified for a range.");
                throw new Exception();
            }

            // Numeric ranges should have an even number of ranges
            if (rangeTypeInput.Equals("numeric") && (intervalValuesInput.Count % 2) == 1)
            {
                debugPrint("\nError: The intervals for a numeric range were constructed improperly.");
                throw new Exception();
            }
        }

        /// <summary>
        /// Every piece must be covered by the intervals, and a piece may be split across several. A
        /// piece partly inside an interval has its covered end trimmed, and the scan repeats until
        /// the rest fits in one interval or a pass trims nothing.
        /// </summary>
        private bool numericRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput,
            ArrayList intervalValuesInput)
        {
            // Check if each piece falls into one of the allowed intervals.
            // Any piece that does not fall into an interval should be removed to ensure
            // validity
            for (int i = 0; i < numPiecesInput; i++)
            {
                Item piece = pudInput.GetItem(i);
                double piecelow = double.Parse(piece.Low);
                double piecehigh = double.Parse(piece.High);
                bool pieceFitsInInterval = false;
                bool breakOut = true;

                // Example: with intervals [0,5] and [5,10], piece 3..8 has its low trimmed to 5
                // and then fits the second. With only [0,5], piece 3..12 becomes 5..12, the next
                // pass trims nothing, and the PUD fails.
                while (!pieceFitsInInterval && breakOut != false)
                {
                    breakOut = false;

                    for (int j = 0; j < intervalValuesInput.Count; j += 2)
                    {
                        double interval1 = (double)intervalValuesInput[j];
                        double interval2 = (double)intervalValuesInput[j + 1];

                        // Check if the piece doesn't even fall into this interval
                        if (piecelow > interval2 || piecehigh < interval1)
                            continue;

                        // Check to see if it fits exactly
                        if (piecelow >= interval1 && piecehigh <= interval2)
                        {
                            pieceFitsInInterval = true;
                            break;
                        }

                        // A low end inside the interval moves up to the interval's top; otherwise
                        // a high end inside moves down to its bottom.
                        if (piecelow >= interval1 && piecelow < interval2)
                        {
                            piecelow = interval2;
                            breakOut = true;
                        }
                        else if (piecehigh <= interval2 && piecehigh > interval1)
                        {
                            piecehigh = interval1;
                            breakOut = true;
                        }
                    }
                }

                // One uncovered piece fails the whole PUD.
                if (!pieceFitsInInterval)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when every piece's nominal value is in the list. A piece with no
        /// nominal value, or one whose value is not in the list, returns false at once.
        /// </summary>
        private bool nominalRangeMatch(UncertaintyDistributionData pudInput, int numPiecesInput,
            ArrayList intervalValuesInput)
        {
            bool pudContainedInRange = false;

            // Iterate over all pieces in the PUD to ensure they fall in at least one of
            // the ranges given in the precondition.
            for (int i = 0; i < numPiecesInput; i++)
            {
                Item piece = pudInput.GetItem(i);

                if (piece.Nominal == null)
                {
                    debugPrint("\nError: A piece tag did not have a nominal attribute when attempting to compare a PUD to a nominal range.");
                    return false;
                }
                else
                {
                    String pieceVal = piece.Nominal.ToLower();

                    pudContainedInRange = false;
                    for (int j = 0; j < intervalValuesInput.Count; j++)
                    {
                        if (pieceVal.Equals((String)intervalValuesInput[j]))
                        {
                            pudContainedInRange = true;
                            break;
                        }
                    }
                    if (!pudContainedInRange)
                        return false;
                }
            }
            return pudContainedInRange;
        }

        /// <summary>
        /// A PUD with no pieces never matches.
        /// </summary>
        private bool pudFallIntoInterval(UncertaintyDistributionData pudInput, String rangeTypeInput,
            ArrayList intervalValuesInput)
        {
            int numPieces = pudInput.Size();

            if (numPieces == 0)
            {
                debugPrint("\nError: The PUD has no piece tags");
                return false;
            }

            // Any type other than numeric is checked as nominal.
            if (rangeTypeInput.Equals("numeric"))
                return numericRangeMatch(pudInput, numPieces, intervalValuesInput);
            else
                return nominalRangeMatch(pudInput, numPieces, intervalValuesInput);
        }

        /*
         * The following methods take in a value and determine whether it fits in a
         * given interval.
         */
        private bool numericValueMatch(string valueInput, ArrayList intervalValuesInput)
        {
            // absent and unknown never match, unparseable text fails with a log line, and
            // otherwise the value must lie in some closed interval. Example: 5 matches [0, 5] and
            // 5.1 does not.
            double propertyValue = 0.0;
            bool valueFallsIntoInterval = false;

            // The value is just a string - it is either "absent" or "unknown"
            if ("absent".Equals(valueInput) || "unknown".Equals(valueInput))
                return false;

            try
            {
                propertyValue = double.Parse(valueInput);
            }
            catch (Exception e)
            {
                debugPrint("\nError: There was an error extracting the property value in evaluateIfValidProperty.\n" +
                    "Stack Trace: {0}", e.StackTrace);
                return false;
            }

            for (int j = 0; j < intervalValuesInput.Count; j = j + 2)
            {
                double interval1 = (double)intervalValuesInput[j];
                double interval2 = (double)intervalValuesInput[j + 1];

                if (propertyValue >= interval1 && propertyValue <= interval2)
                {
                    valueFallsIntoInterval = true;
                    break;
                }
            }

            return valueFallsIntoInterval;
        }

        /// <summary>
        /// Exact match against the lowercased nominal values.
        /// </summary>
        private bool nominalValueMatch(string valueInput, ArrayList intervalValuesInput)
        {
            for (int j = 0; j < intervalValuesInput.Count; j++)
                if (valueInput.Equals((String)intervalValuesInput[j]))
                    return true;

            return false;
        }

        /// <summary>
        /// The property's text is lowercased and trimmed before either comparison.
        /// </summary>
        private bool valueFallIntoInterval(SpaceTimeProperty propertyInput, String rangeTypeInput,
            ArrayList intervalValuesInput)
        {
            String valueInput = propertyInput.ToString().ToLower().Trim();

            if (rangeTypeInput.Equals("numeric"))
                return numericValueMatch(valueInput, intervalValuesInput);
            else
                return nominalValueMatch(valueInput, intervalValuesInput);
        }

        /*
         * This function checks whether the value of a property falls inside
         * the range provided in the context rule.
         */
        private bool evaluateIfValidProperty(XmlNode rule, SpaceTimeProperty property)
        {
            // Element content means ranges; text content means a literal value.
            if (!isInputParametersValid(rule, property))
                return false;

            if (!rule.FirstChild.NodeType.Equals(XmlNodeType.Text))
            {
                IEnumerator rangeValues = rule.GetEnumerator();

                // If there are no ranges, then the syntax of the rule is incorrect
                if (rangeValues == null)
                {
                    debugPrint("\nError: There was no value or range specified for a property in the rule");
                    return false;
                }

                // Get a list of intervals/values from the interval/value list
                ArrayList intervalValues = new ArrayList();
                String rangeType = "";

                try
                {
                    while (rangeValues.MoveNext())
                    {
                        XmlNode currRange = (XmlNode)rangeValues.Current;

                        if (currRange.NodeType.Equals(XmlNodeType.Comment))
                            continue;

                        validateIntervalDataSyntax(currRange, ref rangeType);
                        parseIntervalData(currRange, rangeType, ref intervalValues);
                        validateIntervalData(rangeType, intervalValues);
                    }
                }
                catch (Exception e)
                {
                    debugPrint("\nError: There was an error constructing the interval data for a range " +
                        "in evaluateIfValidProperty.\nMessage: {0}\nStack Trace: {1}\n",
                        e.Message, e.StackTrace);
                    return false;
                }

                // A property with a PUD is matched piece by piece; without one, its text is
                // matched.
                UncertaintyDistributionData pud = property.GetUncertaintyData();

                if (pud != null)
                {
                    if (!pudFallIntoInterval(pud, rangeType, intervalValues))
                        return false;
                    else
                        return true;
                }

                return valueFallIntoInterval(property, rangeType, intervalValues);
            }
            else
            {
                // A literal value never matches a property holding a PUD.
                if (property.GetUncertaintyData() != null)
                    return false;

                // Example: expected "Large " matches a property whose text is "large".
                String desiredPropertyValue = rule.InnerText.ToLower().Trim();
                String ruleValue = property.ToString().ToLower().Trim();
                if (desiredPropertyValue.Equals(ruleValue))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A missing property reads as absent for event rules and as unknown for every other rule
        /// type.
        /// </summary>
        private String getPropertyValue(SpaceTimeProperty property, String ruleType) {
            if (property == null && ruleType.Equals("event"))
                return "absent";
            else if (property == null)
                return "unknown";

            return ((SpaceTimePropertyImpl)property).ToString();
        }

        /// <summary>
        /// Returns the largest whole k with k to the power b at most n, or 1 when b is 0 and n when
        /// b is 1. Example: n 9 and b 2 give 3; n 3 and b 2 give 1, since 2 squared already exceeds
        /// 3.
        /// </summary>
        private int computeK(int n, int b)
        {
            int result = 2;

            if (b == 0)
                return 1;
            if (b == 1)
                return n;

            while (Math.Pow(result, b) <= n)
                result++;

            return result - 1;
        }

        /// <summary>
        /// Recursively picks one discretized piece per distribution, multiplies their
        /// probabilities, replaces each id by the piece's lower bound, and appends one piece
        /// element per full combination to result.
        /// </summary>
        private void cartesian(ArrayList xPuds, ArrayList varNames, int pos, double prob,
            String valueXml, int k, ref String result)
        {
            // Base case when every distribution has a chosen piece. Example: pieces 0.5, 0.5 and
            // 0.2, 0.8 give four pieces with probabilities 0.1, 0.4, 0.1, 0.4.
            if (pos == xPuds.Count)
            {
                result = result + "<piece prob=\"" + prob + "\">" + valueXml + "</piece>";
            }
            else {
                String curVarName = (String)varNames[pos];
                Numeric_PUDW.RealPUDW curX = (Numeric_PUDW.RealPUDW)xPuds[pos];
                int numPieces = curX.Size();
                if (m_printPUDs)
                {
                    debugPrint("original PUD:");
                    for (int i = 0; i < numPieces; i++)
                    {
                        debugPrint("  prob: {0} low: {1} high: {2}", curX.GetProb(i), curX.GetLowerBound(i),
                            curX.GetUpperBound(i));
                    }
                }

                // Discretize(k) gives the pieces used at this position.
                Numeric_PUDW.RealPUDW newX = curX.Discretize(k);

                int newNumPieces = newX.Size();
                if (m_printPUDs)
                {
                    debugPrint("discretized PUD:");
                    for (int i = 0; i < newNumPieces; i++)
                    {
                        debugPrint("  prob: {0} low: {1} high: {2}", newX.GetProb(i), newX.GetLowerBound(i),
                            newX.GetUpperBound(i));
                    }
                }

                for (int i = 0; i < newNumPieces; i++)
                {
                    // Only the lower bound of each piece is used as its value.
                    String newValueXml = valueXml.Replace(curVarName, newX.GetLowerBound(i).ToString());
                    cartesian(xPuds, varNames, pos + 1, prob * newX.GetProb(i), newValueXml, k, ref result);
                }
            }
        }

        /*
         * Used only for bumping and cost rules - applies the function calls
         */
        private void functionCartesian(ArrayList args, ArrayList argsBuilt, ArrayList vals,
            ArrayList probs, int pos, double prob, int k, String functionName)
        {
            // Same recursion as cartesian, but over function arguments; each full combination
            // invokes the compiled static method.
            if (pos == args.Count)
            {
                // Execute the function and add the results to our lists
                Object result = ExecuteFunction(functionName, true, argsBuilt.ToArray());
                // vals and probs stay parallel, and a null return is stored as null.
                vals.Add(result);
                probs.Add(prob);
            }
            else
            {
                String curArg = (String)args[pos];
                // Arguments containing "pud" are expanded; other arguments are passed unchanged to
                // every call.
                if (curArg.IndexOf("pud") != -1) {
                    Numeric_PUDW.RealPUDW curX = new Numeric_PUDW.RealPUDW(curArg);
                    int numPieces = curX.Size();

                    if (m_printPUDs)
                    {
                        debugPrint("original PUD:");
                        for (int i = 0; i < numPieces; i++)
                        {
                            debugPrint("  prob: {0} low: {1} high: {2}", curX.GetProb(i), curX.GetLowerBound(i),
                                curX.GetUpperBound(i));
                        }
                    }

                    Numeric_PUDW.RealPUDW newX = curX.Discretize(k);

                    int newNumPieces = newX.Size();
                    if (m_printPUDs)
                    {
                        debugPrint("discretized PUD:");
                        for (int i = 0; i < newNumPieces; i++)
                        {
                            debugPrint("  prob: {0} low: {1} high: {2}", newX.GetProb(i), newX.GetLowerBound(i),
                                newX.GetUpperBound(i));
                        }
                    }

                    for (int i = 0; i < newNumPieces; i++)
                    {
                        // The slot is overwritten in place for each piece before recursing, so
                        // argsBuilt holds one full combination at the base case.
                        argsBuilt[pos] = newX.GetLowerBound(i).ToString();
                        functionCartesian(args, argsBuilt, vals, probs, pos + 1, prob * newX.GetProb(i), k, functionName);
                    }
                }
                else
                {
                    argsBuilt[pos] = curArg;
                    functionCartesian(args, argsBuilt, vals, probs, pos + 1, prob, k, functionName);
                }
            }
        }

        /// <summary>
        /// Writes only in debug mode, through the static writer made by the first debug-mode
        /// instance.
        /// </summary>
        private void debugPrint(Object msg)
        {
            if (m_debugMode)
            {
                m_debuggingLog.WriteLine(msg);
                m_debuggingLog.Flush();
            }
        }

        /// <summary>
        /// Same as above, with composite formatting of args.
        /// </summary>
        private void debugPrint(String format, params Object[] args)
        {
            if (m_debugMode)
            {
                m_debuggingLog.WriteLine(format, args);
                m_debuggingLog.Flush();
            }
        }
    }
}
