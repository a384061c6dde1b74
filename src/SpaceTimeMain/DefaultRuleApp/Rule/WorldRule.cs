using System;
using System.Collections;
using System.Diagnostics;
using SpaceTimeMain.DefaultRuleApp.Def;
using SpaceTimeMain.DefaultRuleApp.Properties;
using SpaceTimeMain.DefaultRuleApp.Types;
using SpaceTimeMain.DefaultRuleApp.Variables;
using SpaceTimeMain.DefaultRuleApp.WorldObjects;
using SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter;
using Numeric_PUDW;
using System.Xml;


namespace SpaceTimeMain.DefaultRuleApp.Rule {
  /// <summary>
  /// This class is one of the basic form RuleIO
  /// </summary>

  public class WorldRule : IRule, SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule {   
    protected string name;
    protected int priority;
    public bool Deprecated { get { return deprecated; }}
    protected ArrayList variables = new ArrayList();
    protected Hashtable defaultValues = new Hashtable();
    protected Hashtable properties = new Hashtable();
    protected ArrayList types = new ArrayList();
    
    /*
     * The DefaultRuleApplication class must look for any property objects that are of the 
     * special property type that have the specialAction attribute set to unknown-effect 
     * and handle them specially.  This rule represents the effect used when the 
     * rule is applied.
     */
    protected bool isUnknownEffect = false;
    private bool deprecated = false;

    private DefaultRuleApplication defaultRuleApplication = null;


    public WorldRule() {
    }
    
    public WorldRule(
        string name, int priority, ArrayList variables,
      Hashtable defaultValues
      ) {
      this.name = name;
      this.priority = priority;
      this.variables = variables;
      this.defaultValues = defaultValues;
    }

    public WorldRule(
        string name, int priority, ArrayList variables,
    Hashtable defaultValues, DefaultRuleApplication defaultRuleApplication
    ) {
      this.name = name;
      this.priority = priority;
      this.variables = variables;
      this.defaultValues = defaultValues;
      this.defaultRuleApplication = defaultRuleApplication;
    }

    public string getName() {
      return name;
    }

    public void setName(string name) {
      this.name = name;
    }

    public int getPriority() {
      return priority;
    }

    public void setPriority(int priority) {
      this.priority = priority;
    }

    public ArrayList getVariables() {
      return variables;
    }

    public Hashtable getDefaultValues() {
      return defaultValues;
    }

    public Hashtable getProperties() {
      return properties;
    }

    public ArrayList getTypes() {
      return types;
    }

    public virtual bool checkApplicability(SpaceTime.DataModel.SpaceTimeNode currNode) {
      foreach (Object o in properties.Values) {
        if (o is Variable)
          continue;
        
        SpaceTimeMain.DefaultRuleApp.Properties.IProperty property = (SpaceTimeMain.DefaultRuleApp.Properties.IProperty) o;
        if (!(property.check(currNode, this)))
          return false;
      }
      return true;
    }

    public ArrayList applyRule(SpaceTime.DataModel.SpaceTimeNode currNode) {
      ArrayList resultNodes = new ArrayList();
      return resultNodes;
    }

    private void SetPropertyValue(SpaceTime.DataModel.SpaceTimeNode node, SpaceTime.DataModel.SpaceTimeProperty property) {
      ((SpaceTime.DataModel.SpaceTimeNodeImpl)node).RemoveLocalProperty(property.PropertyType);
      node.AddProperty(property);  
    }

    protected static bool extractName(XmlNode node, IRule rule) {
      rule.setName(node.Attributes.GetNamedItem("id").Value);
      if ((rule.getName() != null))
        return true;
      else
        return false;
    }

    /// <summary>
    /// Returns false, without changing the priority, when the text is not a valid integer.
    /// </summary>
    protected static bool extractPriority(XmlNode node, IRule rule) {
      try {
        rule.setPriority(Int32.Parse(node.InnerText));
      } catch (Exception) {
        return false;
      }
      return true;
    }

    protected static bool extractVariables(XmlNode node, IRule rule, String variableType) {
      XmlNodeList nodelist = node.ChildNodes;
      foreach (XmlNode n in nodelist) {
        if (n.Name.Equals("var")) {
          String name = n.Attributes.GetNamedItem("name").Value;
          Variable var = new Variable(name, variableType);
          if (variableType.Equals("constants"))
            var.Value = n.InnerText;
          rule.getVariables().Add(var);
          // A name that is already present keeps its earlier entry. Variables share this table
          // with properties, so a property with the same name added later throws.
          if (!(rule.getProperties().ContainsKey(name))) rule.getProperties().Add(name, var);
        }
      }
      return true;
    }

    protected static bool extractProperty(XmlNode node, IRule rule, bool isConferenceProperty, SpaceTime.DataModel.SpaceTimeNode grass) {
      String name = node.Attributes.GetNamedItem("property").Value;
      
      IProperty propertyObject = null;
      if (name == null)
        return false;

      if (node.HasChildNodes) {  
        XmlNode range = node.SelectSingleNode("range");
        if (range != null) {
          // A range type other than "nominal" or "numeric" leaves propertyObject null. In that
          // case a null, or a conference wrapper around null, is stored.
          if (range.Attributes.GetNamedItem("type").Value.Equals("nominal")) 
            propertyObject = new NominalProperty(name, range);
          if (range.Attributes.GetNamedItem("type").Value.Equals("numeric")) 
            propertyObject = new NumericProperty(name, range);
        } else {
          propertyObject = new SpecialProperty(name, node);
        }
      } else {
        //NOTE: <event-property name="type" value="space"/>
        propertyObject = new SpecialProperty(name, node);
      }
      if (isConferenceProperty)
        propertyObject = new ConferenceProperty(propertyObject, grass);
      // Properties are keyed by name, so defining the same property twice in a rule throws.
      rule.getProperties().Add(name, propertyObject);
      return true;
    }

    protected static bool extractTypes(XmlNode node, IRule rule) {
      XmlNodeList nodelist = node.ChildNodes;

      foreach (XmlNode n in nodelist)
        rule.getTypes().Add(new SpaceTimeMain.DefaultRuleApp.Types.Type(n.Name, n.Attributes.GetNamedItem("type").Value));
      return true;
    }


    protected static bool extractDefaults(XmlNode node, IRule rule) {
      XmlNodeList defaultList = node.SelectNodes("default");
      foreach (XmlNode defaults in defaultList) {
        Defaults defs = new Defaults(defaults.SelectSingleNode("@type").Value, defaults);
        Debug.WriteLine(defs.getType());
        XmlNodeList computationsList = defaults.SelectNodes("computation");
        foreach (XmlNode n in computationsList) {
          XmlNode func = n.SelectSingleNode("function");
          if (func != null) {
            FunctionComputation fc = new FunctionComputation(n.SelectSingleNode("@id").Value,
              func.SelectSingleNode("@name").Value, n, rule);
            XmlNodeList nodelist = func.SelectNodes("arg");
            foreach (XmlNode nl in nodelist)
              fc.getArguments().Add(nl.SelectSingleNode("@name").Value);
            defs.getComputations().Add(fc);
            Debug.WriteLine("Function");
          } else {
            PropertyComputation pc = new PropertyComputation(n.SelectSingleNode("@id").Value,
              n.InnerText, n);
            defs.getComputations().Add(pc);
            Debug.WriteLine("Property");
          }
        }
        XmlNode dv = defaults.SelectSingleNode("value");
        // The value element is required; a default without one fails here. When both plf and pud
        // are present, the pud is set last and wins.
        XmlNode plf = dv.SelectSingleNode("plf");
        XmlNode pud = dv.SelectSingleNode("pud");
        if (plf != null) {
          PLFValue plfValue = new PLFValue();
          XmlNodeList xnl = plf.SelectNodes("*");
          PLFValue.extractValue(plfValue, xnl, defs);
          defs.setValue(plfValue);
        }
        if (pud != null) {
          PUDValue pudValue = new PUDValue();
          XmlNodeList xnl = pud.SelectNodes("*");
          PUDValue.extractValue(pudValue, xnl, defs);
          defs.setValue(pudValue);
        }
        if (plf == null && pud == null)
          defs.setValue(new UncomputedValue(dv.InnerText, defs.getComputation(dv.InnerText)));

        // Defaults are keyed by type, so two defaults of the same type throw.
        rule.getDefaultValues().Add(defs.getType(), defs);
      }
      return true;
    }

    public bool hasUnknownEffect() {
      return (isUnknownEffect);
    }

    public void setUnknownEffect(bool isUnknownEffect) {
      this.isUnknownEffect = isUnknownEffect;
    }

    public static WorldRule extractRule(XmlNode node) {
      return new WorldRule();
    }

    //NOTE: We may want to be enumerating over the child elements of ruleEl here as well.  With XmlDocuments, xmlNode.ChildNodes means 
    //      that it is iterating over only the child elements.  Otherwise it will iterate over things like white space and comments
    //      that are basically children of the document, but not the actual document node.
    public void extractProperties(XmlElement ruleEl, WorldObject grass) {
      // Switch version of if statements below.
      Hashtable hash = new Hashtable(20, .5F);
      hash.Add("priority", 0);
      hash.Add("variables", 1);
      hash.Add("conferenceVariables", 2);
      hash.Add("constants", 3);
      hash.Add("property", 4);
      hash.Add("conferenceProperty", 5);
      hash.Add("type", 6);
      hash.Add("eventType", 7);
      hash.Add("defaults", 8);

      //Extract rule properties
      XmlNodeList attributes = ruleEl.SelectNodes("p");
      WorldRule rule = this;
      foreach (XmlNode nodel in attributes) {
        String type = nodel.Attributes.GetNamedItem("type").Value;
        // A type missing from the table makes hash[type] null, which falls to the default case.
        // The boxed int keys match the integer case labels.
        switch (hash[type]) {
          case (0):
          extractPriority(nodel, rule);
          break;
          case (1):
          extractVariables(nodel, rule, "variables");
          break;
          case (2):
          extractVariables(nodel, rule, "conferenceVariables");
          break;
          case (3):
          extractVariables(nodel, rule, "constants");
          break;
          case (4):
          extractProperty(nodel, rule, false, grass.getNode());
          break;
          case (5):
          extractProperty(nodel, rule, true, grass.getNode());
          break;
          case (6):
          extractTypes(nodel, rule);
          break;
          case (7):
          extractTypes(nodel, rule);
          break;
          case (8):
          extractDefaults(nodel, rule);
          break;
          default:
          Debug.WriteLine("Type: " + type + " is unknown!!!");
          break;
        }
      }

      // Extract processing-instructions like deprecated flags.
      XmlNodeList pis = ruleEl.SelectNodes(".//processing-instruction()[local-name() = 'deprecated']");
      foreach (XmlProcessingInstruction pi in pis) {
        // Version of the assembly
        Version assemblyVersion = rule.GetType().Assembly.GetName().Version;
        // Version given in the processing instruction.
        Version deprecatedVersion = new Version(pi.Value);
        // The rule is deprecated when the processing instruction's version is not newer than this
        // assembly's version. A malformed version string throws.
        if (deprecatedVersion.CompareTo(assemblyVersion) <= 0) {
          System.Console.Error.WriteLine("DEPRECATED: " + this.getName());
          this.deprecated = true;
        }
      }
    }

    public bool hasProperty(String propertyName) {
      return properties.ContainsKey(propertyName);
    }

    public XmlNode computeRuleEffect(Hashtable variables) {
      // Only the first entry of the defaults table, in hashtable order, is evaluated. With several
      // defaults the choice is not defined by insertion order.
      var enumerator = defaultValues.GetEnumerator();
      while (enumerator.MoveNext()) {
        Defaults def = (Defaults) enumerator.Value;
        return def.evaluate(variables);
      }
      return null;
    }

    public void setRuleEffect(Hashtable variables, SpaceTime.DataModel.SpaceTimeProperty prop) {
      var enumerator = defaultValues.GetEnumerator();
      while (enumerator.MoveNext()) {
        Defaults def = (Defaults) enumerator.Value;
        def.setRuleEffect(variables, prop);
        break;
      }
    }

    /*
     *  Checks the applicability of one rule to an event.  This version of 
     *  checkApplicability is for the new default rule computations which 
     *  require the shortest path method as well.  This function will also 
     * set up the valid variables structure which will be passed to the 
     * effect computation as well as setting up the list of specified 
     * variables from the rules.
     */
    public bool checkApplicability(SpaceTime.DataModel.SpaceTimeNode node, ref int appPriorityInputRef,
      Hashtable validVariablesInput, ArrayList specifiedVariablesInput) {
      Boolean returnFlag = true;
      // Stops at the first property that fails its check, but the failing property is still
      // recorded in validVariablesInput. Variables stored in the properties table are skipped.
      IDictionaryEnumerator keys = properties.GetEnumerator();
      while (keys.MoveNext() && (returnFlag != false)) {
        if (keys.Value is Variable)
          continue;

        IProperty prop = (IProperty) keys.Value;
        String propInRuleVarName = prop.getName();
        String parentPropName = prop.getName();
        SpaceTime.DataModel.SpaceTimeNode originNode = node;
        // Conference properties are checked against their stored grass node, not the node being
        // examined.
        if (prop.GetType().Equals(typeof (ConferenceProperty))) {
          originNode = ((ConferenceProperty) prop).getGrass();
        }
        returnFlag = prop.check(originNode, this);
        /* Need to build up parent property check mechanics here -
         * valid variables structure built up here
         */
        if (!(prop.isUnknown())) {
          // The lower-cased value of each known property is recorded under its name for the effect
          // computation. Adding a name twice to the same table throws.
          String propertyValue = getPropertyValue(originNode.GetProperty(parentPropName)).ToLower();
          if (propertyValue.Equals("error")) {
            Debug.WriteLine("Error: There was an error getting the value for a property.");
            returnFlag = false;
          } else
            validVariablesInput.Add(parentPropName, propertyValue);
        }
        //Add in check for event property priority for default inheritance - if previous rule was the default rule
        //the proprety will not be overwritten
        int tempPriority = -1;
        if (originNode.GetProperty(parentPropName) != null) {
          tempPriority = originNode.GetProperty(parentPropName).Priority;
          // A priority one above the maximum on a property owned by another node is treated as
          // inherited. It is lowered to the default inherited priority.
          if (tempPriority == defaultRuleApplication.getMaxPriority() + 1) {
            if (!originNode.Name.Equals(originNode.GetProperty(parentPropName).OwnerNode.Name))
              tempPriority = defaultRuleApplication.getDefaultInheritedPriority();
          }
        } else if (this.GetType().Equals(typeof (EventRule)))
          tempPriority = 0;

        // appPriorityInputRef ends up as the minimum priority over all checked properties. A value
        // of -1 means there is no property and is ignored.
        if ((tempPriority != -1) && (tempPriority < appPriorityInputRef))
          appPriorityInputRef = tempPriority;
      }
      return returnFlag;
    }

    /*
     * Get property's value without priority and dimension; or event property's value
     */
    private String getPropertyValue(SpaceTime.DataModel.SpaceTimeProperty property) {
      // An absent property reads "absent" for event rules and "unknown" for all other rules.
      if (property == null && this.GetType().Equals(typeof (EventRule)))
        return "absent";
      else if (property == null)
        return "unknown";
      else
        return ((SpaceTime.DataModel.SpaceTimePropertyImpl) property).ToString();
    }

    /*
     * New compute effect which contains the 2-phase computation approach.
     * The validVariables is passed to computeRuleEffect.  It will contain 
     * the valid property values for the app variables.  An example 
     * key-value pair would be <"p", "help-me">.  This allows the effect 
     * computation to have access to the property values referred to in 
     * variables.  Also changedProperties is the return value for this 
     * method.
     */
    public string computeRuleEffect(int appPriority, int currPriority, Hashtable validVariables,
      ArrayList specifiedVariables, ref string changedProperties) {
      String returnValue = "";

      var enumerator = defaultValues.GetEnumerator();
      while (enumerator.MoveNext()) {
        // Deal with application priority and specified variables.
        Defaults def = (Defaults) enumerator.Value;
        changedProperties = def.getType();
        XmlNode def_node = def.getDefaultNode();
        // Comment nodes kept as defaults are skipped entirely. changedProperties has still already
        // been set to their type.
        if (def_node.NodeType.Equals(XmlNodeType.Comment))
        {
           continue;
        }
        // Skips the whole effect when the property's current priority is at least the application
        // priority. A negative currPriority means no existing priority, and the effect always
        // proceeds.
        if (currPriority >= 0 && currPriority >= appPriority) {
          Debug.WriteLine("Application priority ({0}) is less than or equal to property's existing priority ({1}). Skipping this effect.",
            appPriority, currPriority);
          return null;
        }
        // Extract all computations and construct a list of computed values.  
        XmlNode valueNode = null;
        SortedList computations = new SortedList();
        bool problemComputingOneOfTheEffects = false;
        foreach (XmlNode child in def_node) {
          if (child.Name.ToLower().Equals("computation")) {
            if (child.Attributes["id"] == null)
            {
              Debug.WriteLine("Error: A computation for a property in a rule did not have an id specified. Skipping this effect.");
              problemComputingOneOfTheEffects = true;
              break;
            }
            // Deal with application priority and specified variables
            String subResult = "";
            try
            {
              subResult = evaluateComputation(child, validVariables, specifiedVariables, null, null);
            }
            catch (Exception e)
            {
              Debug.WriteLine("{0}\nStack Trace:\n{1}", e.Message, e.StackTrace);
            }
            // A null, empty or "unknown" sub-result, including "unknown" followed by a message,
            // abandons the remaining computations of this default. Exceptions from evaluation end
            // up here as an empty result.
            if (subResult == null || subResult.ToLower().StartsWith("unknown") || subResult.Equals("")) {
              problemComputingOneOfTheEffects = true;
              break;
            }
            computations.Add(child.Attributes["id"].Value, subResult);
            // Computation ids are added to a non-empty allow-list so later computations may refer
            // to earlier results. An empty list stays empty, meaning no restriction.
            if (specifiedVariables.Count > 0 && !specifiedVariables.Contains(child.Attributes["id"].Value))
            {
              specifiedVariables.Add(child.Attributes["id"].Value);
            }
            // An existing entry with the same id is kept and the new result is not added. Later
            // computations see the earlier value under that name.
            if (validVariables[child.Attributes["id"].Value] != null){
              Debug.WriteLine("Error: A variable or previous computation has the same name as the current computation being evaluated.");
            }
            else {
              validVariables.Add(child.Attributes["id"].Value, subResult);
            }
          } else if (child.Name.ToLower().Equals("value")) {
            valueNode = child;
            returnValue = child.InnerXml;
          }
        }
        // A failed computation makes the result an empty string, not null. Later defaults in the
        // table can still overwrite it.
        if (problemComputingOneOfTheEffects) {
          Debug.WriteLine("Error: Skipping this effect because its results could not be computed.");
          returnValue = "";
        } else {
          if (returnValue.Equals("")) {
            Debug.WriteLine("Error: The value for a property in an effect was missing or empty.");
            return null;
          }
          /*
                 * Build up cartesian product of all PUDs and replace the keyword with the
                 * appropriate value
                 */
          int numberOfKeys = computations.Count;
          int numberOfSimpleValues = 0;
          ArrayList varNames = new ArrayList();
          ArrayList xPuds = new ArrayList();
          // Make some room for working memory.
          // Decide whether to perform some PLF resizings.
          for (int i = 0; i < numberOfKeys; i++) {
            String key = (String) computations.GetKey(i);
            String valueStr = computations.GetByIndex(i).ToString();
            bool gotRidOfIt = false;
            try {
              XmlDocument theValue = new XmlDocument();
              theValue.LoadXml(valueStr);
              XmlNode valueChild=theValue.DocumentElement.FirstChild;
              // A result with a single piece of probability 1 whose low and high bounds are equal
              // is a constant. It is substituted directly into the template and never enters the
              // product. Any other result, a single piece with differing bounds included, goes on
              // to the substitutions below.
              if (valueChild.Attributes["prob"].Value.Equals("1")) {
                if (valueChild.Attributes["low"] != null && valueChild.Attributes["high"] != null &&
                  valueChild.Attributes["low"].Value.Equals(
                    valueChild.Attributes["high"].Value)) {
                  // Replace variable with constant.  Simple substitution.
                  valueStr = valueChild.Attributes["low"].Value;
                  returnValue = returnValue.Replace(key, valueStr);
                  gotRidOfIt = true;
                }
              }
              if (!gotRidOfIt && valueNode.FirstChild.NodeType.Equals(XmlNodeType.Text))
                returnValue = returnValue.Replace(key, valueStr);
              else if (!gotRidOfIt)
              {
                foreach (XmlNode valueChildA in valueNode.FirstChild) {
                  if (valueChildA.Name.ToLower().Equals("v1") && valueChildA.InnerText.Equals(key)) {
                    numberOfSimpleValues++;
                    // Behaviour depends on the PUD-per-PLF limit. 0 rejects a PUD inside v1, 1
                    // collapses it to its mean, and larger values defer it to the cartesian
                    // product.
                    if (defaultRuleApplication.getMaxPUDPerPLF() == 0) {
                      Debug.WriteLine("\nError: <v1> is a simple tag and cannot contain a pud.");
                      return null;
                    } else if (defaultRuleApplication.getMaxPUDPerPLF() == 1) {
                      // Simple substitution. Convert the pud in valueStr to a real 
                      // and replace variable.
                      RealPUDW simpler = new RealPUDW(valueStr);
                      valueStr = simpler.Mean().ToString();
                      returnValue = returnValue.Replace(key, valueStr);
                    } else {
                      RealPUDW theRealPud = new RealPUDW(valueStr);
                      xPuds.Add(theRealPud);
                      varNames.Add(key);
                    }
                  } else if (valueChildA.InnerText.Equals(key)) {
                    returnValue = returnValue.Replace(key, valueStr);
                  }
                }
              }
            } catch (Exception e) {
              Debug.WriteLine("Error: A computation was not properly computed." + e.Message);
              return null;
            }
          }

          // Enumerate tuples.
          if (xPuds.Count != 0) {
            //Calculate K for the K-fold cartesian product
            int k = computeK(defaultRuleApplication.getMaxPUDPerPLF(), numberOfSimpleValues);
            //Build up the appropriate pud based on the k-fold cartesian product over the PUDs in the computation
            String pudXml = "<pud>";
            // Every tuple becomes one piece whose content is the template with each deferred key
            // replaced by a piece lower bound.
            cartesian(xPuds, varNames, 0, 1.0, returnValue, k, ref pudXml);
            returnValue = pudXml + "</pud>";
          }
        }
      }
      return returnValue;
    }


    /*
     * Given a computation node and list of variables with their values, this function 
     * will compute either the simple property, the k-fold cartesian product of a 
     * property wth a uniform distribution, or a function subject to the same 
     * caveat.  This function does not take k as a parameter but instead
     * will compute the appropriate k for the computation.
     */
    private String evaluateComputation(XmlNode computation, Hashtable firstValidVariables,
      ArrayList firstSpecifiedVariables, Hashtable secondValidVariables,
      ArrayList secondSpecifiedVariables) {
      // Declarations.
      String returnValue = "";
      /*
       * The original plan was to only use firstValidVariables, but now both first
       * and second variables are needed for transition rules.  So we need to make
       * sure that firstValidVariables exists, but secondValidVariables is allowed
       * to be null (for default rules).  Also just in case, if the second room
       * variables but the second specified variables is null toss an error.
       */
      if (firstValidVariables == null || firstSpecifiedVariables == null)
      {
         throw new Exception("Error evaluating computation: firstValidVariables of firstSpecifiedVariables was null.");
      }
      // The first child decides the form of the computation. A text first child means the whole
      // inner text is one variable name; otherwise the first non-comment element picks a function
      // or a v1/v2 expression.
      if (computation.FirstChild.NodeType.Equals(XmlNodeType.Text)) {
        /*
         * This branch computes a simple property.  This property will either 
         * be an uncomputed property, a constant or some other type.  For now,
         * assume it's an uncomputed property or a constant.
         */
        String propName = computation.InnerText.Trim();
        Hashtable currentValidVariables = firstValidVariables;
        ArrayList currentSpecifiedVariables = firstSpecifiedVariables;
        // The room attribute is optional and defaults to the first room. Only "firstroom" and
        // "secondroom", compared without case, are accepted.
        if (computation.Attributes["room"] != null)
          if (computation.Attributes["room"].Value.ToLower().Equals("secondroom"))
          {
             if (secondValidVariables == null || secondSpecifiedVariables == null)
             {
                throw new Exception("Error evaluating computation: tried to access data from second room"
                                   + " but valid variables or specified variables was null");
             }
             currentValidVariables = secondValidVariables;
             currentSpecifiedVariables = secondSpecifiedVariables;
          }
          else if (!computation.Attributes["room"].Value.ToLower().Equals("firstroom"))
          {
             throw new Exception("Error evaluating computation: the room attribute in a computation tag was not a valid value.");
          }

        // Make sure the specified variable name was in the list of specified variables.  If
        // this list was not empty, that is.
        if (currentSpecifiedVariables.Count > 0 && !currentSpecifiedVariables.Contains(propName))
        {
          throw new Exception("Badly formed computation: variable specified in a computation tag was not in the list of allowed variables.  Variable name: " + propName);
        }

        // Perform computation.  Check for unknown value here.
        if (currentValidVariables[propName] == null)
          return "unknown";
        else if (((String)currentValidVariables[propName]).ToLower().Equals("unknown"))
           return "unknown";

        // Massage the string value into the correct type to instantiate a RealPUDW object
        double theDouble = -1;
        RealPUDW theRealPudW;
        // A value that parses as a number becomes a single-valued RealPUDW. Any other value is
        // parsed as PUD XML.
        if (Double.TryParse((String)currentValidVariables[propName], System.Globalization.NumberStyles.Number,
                            null, out theDouble))
           theRealPudW = new RealPUDW(theDouble);
        else
           theRealPudW = new RealPUDW((String)currentValidVariables[propName]);
        returnValue = theRealPudW.toXml().InnerXml;
      } else {
        XmlNode theChild = null;
        foreach (XmlNode child in computation) {
          if (!(child.NodeType.Equals(XmlNodeType.Comment))) {
            theChild = child;
            break;
          }
        }
        //Make sure it is a computation.  Note, we should not have to iterate over all the children of this
        //node because the computation should be well formed.  It should really be either all constants
        //and variables or it should have a function.
        if (theChild.Name.Equals("function")) {
          /******** COMPUTE THE FUNCTION HERE ********/
          XmlNode function = theChild;
          //Check that the function has a name
          if (function.Attributes["name"] == null || function.Attributes["name"].Value.Equals("")) {
            throw new Exception("Badly formed computation: A function tag did not have the name of the function specified or the name was blank.");
          }
          //The name of the function to be computed
          String functionName = function.Attributes["name"].Value;
          //The number of arguments we care about which are pud arguments
          int numPudArguments = 0; //count of number of puds in function
          ArrayList argsBuilt = new ArrayList();
          //Check that the function has the correct formatting for an argument
          foreach (XmlNode arg in function) {
              if (arg.NodeType.Equals(XmlNodeType.Comment))
              {
                 continue;
              }
              if (!(arg.Name.Equals("arg"))) {
                throw new Exception("Badly formed computation: Expected arg tag in a function but got another tag instead.");
              }
              if (arg.Attributes["name"] != null && !arg.Attributes["name"].Value.Equals("")) {
                //This branch ensures that there is a name.  In this case the name is a variable so
                //we need to lookup the value of the variable

                //Check to make sure the variable was allowed.
                String argName = arg.Attributes["name"].Value;
                Hashtable currentValidVariables = firstValidVariables;
                ArrayList currentSpecifiedVariables = firstSpecifiedVariables;
                if (currentSpecifiedVariables.Count > 0 && !currentSpecifiedVariables.Contains(argName))
                {
                  throw new Exception("Badly formed computation: variable specified in an arg tag was not in the list of allowed variables.  Variable name: " + argName);
                }

                // Perform computation.  Check for unknown value here.
                if (currentValidVariables[argName] == null)
                  return "unknown";
                else if (((String)currentValidVariables[argName]).ToLower().Equals("unknown"))
                  return "unknown";
                // Only values whose text contains "pud" count toward the number of PUD arguments.
                // That count feeds computeK and bounds the size of the product.
                if (((String)currentValidVariables[argName]).ToLower().IndexOf("pud") != -1 )
                   numPudArguments++;
                argsBuilt.Add(currentValidVariables[argName]);  
              } else if (arg.Attributes["value"] != null && !arg.Attributes["value"].Value.Equals("")) {
                //This check is to make sure there is a value specified for the argument
                argsBuilt.Add(arg.Attributes["value"].Value);
              } else {
                throw new Exception("Badly formed computation: An argument for a function did not have a name specified or the name was blank.");
              }
           }
          //Have to make some copies as the computation overwrites the args.
          ArrayList args = (ArrayList) argsBuilt.Clone();
          ArrayList constants = new ArrayList();
          ArrayList probs = new ArrayList();
          // k is recomputed for every function from the PLF limit and the count of PUD arguments.
          // More PUD arguments therefore give a coarser discretization per argument.
          int k = computeK(defaultRuleApplication.getMaxPUDPerPLF(), numPudArguments);

          String functionResult = null;

          try {
            functionCartesian(args, argsBuilt, constants, probs, 0, 1.0, k, functionName);
            int numValues = constants.Count;
            // A single outcome is returned as a bare constant. Several outcomes are packed into a
            // discrete PUD, one point piece per outcome, and then normalized.
            if (numValues == 1)
              functionResult = constants[0].ToString();
            else {
                functionResult = "<pud>";
                for (int i=0; i < numValues; i++)
                   functionResult = functionResult + @"<piece prob=""" + probs[i] + @""" low=""" + constants[i] + @""" high=""" + constants[i] + @""" />";
                functionResult = functionResult + @"</pud>";
                // Pieces are built with low equal to high, so each outcome is a point value.
                // Normalize rescales the probabilities after the per-tuple products.
                IntegerPUDW resultPud = new IntegerPUDW(functionResult);
                resultPud.Normalize();
                functionResult = resultPud.toXml().InnerXml;
            }
          } catch (Exception e) {
             Debug.WriteLine("An exception has occurred: " + e.Message + "\n" + e.StackTrace);
             return "unknown";
          }
          if (functionResult == null)
            return "unknown";
          // Convert the result of the function into a pud.

          double theDouble = -1;
          RealPUDW theRealPudW;
          // The function result is converted back to a PUD so every computation returns the same
          // XML form to computeRuleEffect.
          if(double.TryParse(functionResult.Trim(), System.Globalization.NumberStyles.Number, null, out theDouble))
             theRealPudW = new RealPUDW(theDouble);
          else
          {
             try
            {
               theRealPudW = new RealPUDW(functionResult);
            }
            catch (Exception e)
            {
               // The returned text starts with "unknown" and is followed by the message; the caller
               // takes any text starting with "unknown" as unknown.
               return "unknown" + e.Message;
            }
          }
          returnValue = theRealPudW.toXml().InnerXml;
        } else {
          /********** COMPUTE CONSTANT HERE **********/
          bool expectingV1Next = true;
          RealPUDW v1 = new RealPUDW();
          RealPUDW total = new RealPUDW();

          foreach (XmlNode child in computation) {
              if (child.NodeType.Equals(XmlNodeType.Comment))
              {
                 continue;
              }
            //This loop should iterate over twice and then be able to break it will be used for
            //expressions of the form (a op b).
            String tag = child.Name.ToLower();
            if (expectingV1Next && !tag.Equals("v1"))
            {
              throw new Exception("Badly formed computation: expected v1 tag but got another tag instead");
            }
            if (tag.Equals("v1")) {
              //NOTE: Adding in code to check for double here - since v1 can be a double.  Don't want to strip off any category information.
              double v1Double= -1;
              // A numeric v1 is used as a literal. Any other v1 text is looked up as a variable in
              // the chosen room.
              if (!Double.TryParse(child.InnerText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out v1Double))
              {
                 String v1Variable = child.InnerText;

                 Hashtable currentValidVariables = firstValidVariables;
                 ArrayList currentSpecifiedVariables = firstSpecifiedVariables;
                 if (child.Attributes["room"] != null)
                    if (child.Attributes["room"].Value.ToLower().Equals("secondroom"))
                    {
                       if (secondValidVariables == null || secondSpecifiedVariables == null)
                       {
                          throw new Exception("Error evaluating computation: tried to access data from second room"
                                             + " but valid variables or specified variables was null");
                       }
                       currentValidVariables = secondValidVariables;
                       currentSpecifiedVariables = secondSpecifiedVariables;
                    }
                    else if (!child.Attributes["room"].Value.ToLower().Equals("firstroom"))
                    {
                       throw new Exception("Error evaluating computation: the room attribute in a v2 tag was not a valid value.");
                    }

               // Make sure the specified variable name was in the list of specified variables.  If
               // this list was not empty, that is.
               if (currentSpecifiedVariables.Count > 0 && !currentSpecifiedVariables.Contains(v1Variable))
               {
                  throw new Exception("Badly formed computation: variable specified in a v2 tag was not in the list of allowed variables.  Variable name: " + v1Variable);
               }

                 // Perform computation.  Check for unknown value here.
                 if (currentValidVariables[v1Variable] == null)
                    return "unknown";
                 else if (((String)currentValidVariables[v1Variable]).ToLower().Equals("unknown"))
                    return "unknown";
                 v1 = new RealPUDW((String)currentValidVariables[v1Variable]);
              }
              else
              {
                 v1 = new RealPUDW(v1Double);
              }
              expectingV1Next = false;
            }
            else if (tag.Equals("v2")) {
              String v2Variable = child.InnerText;

              Hashtable currentValidVariables = firstValidVariables;
              ArrayList currentSpecifiedVariables = firstSpecifiedVariables;
              if (child.Attributes["room"] != null)
                 if (child.Attributes["room"].Value.ToLower().Equals("secondroom"))
                 {
                    if (secondValidVariables == null || secondSpecifiedVariables == null)
                    {
                       throw new Exception("Error evaluating computation: tried to access data from second room"
                                          + " but valid variables or specified variables was null");
                    }
                    currentValidVariables = secondValidVariables;
                    currentSpecifiedVariables = secondSpecifiedVariables;
                 }
                 else if (!child.Attributes["room"].Value.ToLower().Equals("firstroom"))
                 {
                    throw new Exception("Error evaluating computation: the room attribute in a v2 tag was not a valid value.");
                 }

              // Make sure the specified variable name was in the list of specified variables.  If
              // this list was not empty, that is.
              if (currentSpecifiedVariables.Count > 0 && !currentSpecifiedVariables.Contains(v2Variable))
              {
                 throw new Exception("Badly formed computation: variable specified in a v2 tag was not in the list of allowed variables.  Variable name: " + v2Variable);
              }

              // Perform computation.  Check for unknown value here.
              if (currentValidVariables[v2Variable] == null)
                 return "unknown";
              else if (((String)currentValidVariables[v2Variable]).ToLower().Equals("unknown"))
                 return "unknown";

              // Massage the string value into the correct type to instantiate a RealPUDW object
              double theDouble = -1;
              RealPUDW v2;
              if (Double.TryParse((String)currentValidVariables[v2Variable], System.Globalization.NumberStyles.Number,
                                  null, out theDouble))
                 v2 = new RealPUDW(theDouble);
              else
                 v2 = new RealPUDW((String)currentValidVariables[v2Variable]);

              // NOTE: We may need later to look at the string and handle the puds differently

              total = total + v1 * v2;
              // v1 is cleared after each pair, so a v2 can never reuse the previous coefficient.
              // The expectingV1Next flag also forbids two v2 tags in a row.
              v1 = null;
              expectingV1Next = true;
            }
            else throw new Exception("Badly formed computation: there was an invalid tag as part of the computation");
          }

          if (expectingV1Next)
          {
            throw new Exception("Badly formed computation: There was not a matching v2 tag for every v1 tag in a computation");
          }

          returnValue = total.toXml().InnerXml;
        }
      }

      return returnValue;
    }

    /// <summary>
    /// Finds the largest base k with k^b &lt;= n, so a product over b PUD arguments discretized
    /// into k pieces each has at most n tuples. When b is 0 there is nothing to expand and 1 is
    /// returned. Example: n = 10 and b = 2 stops once 4^2 = 16 exceeds 10, so k = 3 and 3^2 = 9
    /// tuples. If n is below 2^b the loop never runs, and the result is 1.
    /// </summary>
    private int computeK(int n, int b) {
      // Compute the K for the k-fold cartesian product.
      // First we have to initialize our exponent to find the max value that we'll go up to, this initialization is done 
      // by basically incrementing an accumulator value which takes into account the starting position.
      int accum = 2;
      // condition put in, accounting for 0 size Dimensions
      if (b == 0)
        return 1;

      // Then while our max is larger than our accumulator this determines our max value
      while (Math.Pow(accum, b) <= n) {
        // Then the value is continuously incremented reaching capacity up to the size of 'n'
        accum++;
      } 
      // then return the largest value that is less than n which also correlates properly to 
      // our precision value.
      return accum - 1;
    }

    //The args should hold the arguments for the function properly setup for in this order one value for each
    //position list in the pud.  The uniformPuds hold the puds that will be used to compute the cartesian
    //product with the puds.  In this case complete values are used.

    //pass in the args and args built because pud arguments where k is defined needs to be changed in two places
    //into a specific simple value and functions like round require a value to compute the arguments will
    //actually do both
    private void functionCartesian(ArrayList args, ArrayList argsBuilt, ArrayList vals, ArrayList probs, int pos, double prob,
      int k, String functionName) {
      // The variable args must be constructed in the same way argsBuilt was - 
      // comes in as an array list of pipe deliminated strings.

      if (pos == args.Count) {

        // Reached once per tuple. argsBuilt holds one concrete value per position at this point,
        // because every PUD argument was overwritten by a piece lower bound on the way down.
        object evaluation = defaultRuleApplication.ExecuteFunction(functionName, true, argsBuilt.ToArray());
        vals.Add(evaluation);
        probs.Add(prob);
      } else {
        String arg = (String)args[pos];
        //NOTE: I don't like using indexOf, but the startsWith didn't seem to work correctly.
        if ((arg).IndexOf("pud") != -1) {
          RealPUDW aPud = new RealPUDW(arg);
          RealPUDW discretePudW = aPud.Discretize(k);
          int numPieces = discretePudW.Size();
          for (int i = 0; i < numPieces; i ++) {
            //We are doing a simplification here by taking the lowBound and computing
            //similar to what we do for PLFs.  We are assuming that any PUD will
            //inherently be EITHER a discrete PUD or based off a discrete range.
            //Either way the point and lowDerivable properties for discrete variables
            //should be proper.
            argsBuilt[pos] = discretePudW.GetLowerBound(i).ToString();
            // Probabilities multiply down the recursion, so at each leaf the probabilities in
            // probs sum to the product of the totals of the discretized PUDs.
            functionCartesian(args, argsBuilt, vals, probs, pos + 1, prob * discretePudW.GetProb(i), k, functionName);
          }
        } else {
          argsBuilt[pos] = arg;
          functionCartesian(args, argsBuilt, vals, probs, pos + 1, prob, k, functionName);
        }
      }
    }

    //The xPuds are pud values in the computation that need to be discretized and put 
    //into the cartesian product, the valueXml is some value with pud variables in it
    //a k-fold cartesian product is then generated that will resolve the puds in the
    //computation into the appropriate pud that is returned by the computation.

    //Note: since we are storing the key in a placeholder, i didn't bother to pass it along with
    //different versions of puds, but we may want to do that later as it won't create any problems.
    private void cartesian(ArrayList xPuds, ArrayList varNames, int pos, double prob, String valueXml,
      int k, ref String result) {
      // Once every PUD variable has been given a value, one piece is emitted. Its probability is
      // the product of the chosen piece probabilities along the path. Example: two PUDs, each
      // discretized into pieces of 0.5, give four pieces of 0.25 each.
      if (pos == xPuds.Count) {
        result += @"<piece prob=""" + prob + @""">" + valueXml + "</piece>";
      } else {
        String varName = (String) varNames[pos];
        RealPUDW thePud = (RealPUDW) xPuds[pos];
        RealPUDW discretePud = thePud.Discretize(k);
        int numPieces = discretePud.Size();
        for (int i = 0; i < numPieces; i++) {
          //The only values replaced here are the current puds; all other values pass
          //through with the same string representations as they come in with.
          String thisSetOfValues = valueXml.Replace(varName, discretePud.GetLowerBound(i).ToString());
          double thisProb = prob * discretePud.GetProb(i);
          cartesian(xPuds, varNames, pos + 1, thisProb, thisSetOfValues, k, ref result);
        }
      }
    }

    public void setOwner(DefaultRuleApplication defaultRuleApplication) {
      this.defaultRuleApplication = defaultRuleApplication;
    }

    public DefaultRuleApplication getOwner() {
      return defaultRuleApplication;
    }
  }
}
