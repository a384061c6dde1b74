using System;
using System.Collections;
using System.Xml;

namespace DynamicLearning {
  /// <summary>
  /// The rules of one rule file (its rule effects) and the document they were read from.
  /// </summary>
  public class RuleList {
    public ArrayList rules = new ArrayList();
    public XmlDocument doc;
  }

  /// <summary>
  /// A node of the learning tree standing for the effect of a default rule; the nodes the rule
  /// applies to hang under it.
  /// </summary>
  public abstract class RuleEffect : Node {
    public override ArrayPUD parseArrayPUDFromObject(String propName, Object obj) {
      return null;
    }
  }

  public class RuleEffectNode : RuleEffect {
    private String name;

    public RuleEffectNode(SpaceTimeMain.DefaultRuleApp.DynamicLearningAdapter.Rule rule) : this(rule.getName()) {}

    protected RuleEffectNode(String name) {
      this.name = name;
    }

    public override String NodeName {get{return name;}}
  }

  /// <summary>
  /// The effect of a rule of a rule file on one property; defElem is the element whose value a
  /// learned distribution replaces.
  /// </summary>
  public class XmlRuleEffect : RuleEffectNode {
    private String propName;
    public XmlElement defElem;

    public XmlRuleEffect(String name, String propName, XmlElement defElem) : base(name) {
      this.propName = propName; this.defElem = defElem;
    }

    public String PropName {get{return propName;}}
  }
}
