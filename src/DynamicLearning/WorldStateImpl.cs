using System;
using System.Collections;
using System.Xml;

namespace DynamicLearning {
  /// <summary>
  /// The learning tree of a world-state document (the .stp form the data model reads): its
  /// nodes by their isa edges, with the int and money properties that the pdefs type. Learned
  /// values are written back into the document as the nodes' property values.
  /// </summary>
  public class WorldStateImpl : WorldState, LearnedValueListener {
    public XmlDocument doc;
    private Hashtable elements = new Hashtable();

    private class XmlWorldNode : Node {
      private String name;
      public XmlWorldNode(String name) { this.name = name; }
      public override String NodeName {get{return name;}}

      /// <summary>
      /// obj is the node's element; its &lt;p type=propName&gt; holds an int, unknown, absent or a
      /// &lt;pud&gt; with integer bounds (a nominal="absent" piece adds to the absent probability).
      /// </summary>
      public override ArrayPUD parseArrayPUDFromObject(String propName, Object obj) {
        XmlNode p = ((XmlElement)obj).SelectSingleNode("p[@type='"+propName+"']");
        if(p == null) return null;
        XmlNode pud = p.SelectSingleNode("pud");
        if(pud != null) {
          XmlNodeList pieces = pud.SelectNodes("piece");
          ArrayPUD d = new ArrayPUD(pieces.Count);
          foreach(XmlElement piece in pieces)
            if(piece.GetAttribute("nominal") == "absent") d.absentProb += float.Parse(piece.GetAttribute("prob"));
            else d.addPiece(int.Parse(piece.GetAttribute("low")), int.Parse(piece.GetAttribute("high")),
                float.Parse(piece.GetAttribute("prob")));
          return d;
        }
        String text = p.InnerText.Trim();
        if(text == "unknown") return UnknownPUD.Instance;
        if(text == "absent") return AbsentPUD.Instance;
        int value;
        if(int.TryParse(text, out value)) return ArrayPUD.createDeltaFunction(value);
        return null;
      }

      internal void init(XmlElement e, WorldState ws) {
        foreach(XmlElement p in e.SelectNodes("p")) {
          String propName = p.GetAttribute("type");
          if(ws.types[propName] != null) initProp(propName, e, ws);
        }
      }
    }

    public static WorldState readWorldstate(XmlElement scenario) {
      WorldStateImpl ws = new WorldStateImpl();
      ws.doc = scenario.OwnerDocument;
      foreach(XmlElement pdef in scenario.SelectNodes("pdef")) {
        ws.types[pdef.GetAttribute("id")] = pdef.GetAttribute("type");
      }
      foreach(XmlElement e in scenario.SelectNodes("node")) {
        String name = e.GetAttribute("id");
        if(specialNodeNames.Contains(name)) continue;
        XmlWorldNode n = new XmlWorldNode(name);
        XmlElement isa = (XmlElement)e.SelectSingleNode("edge[not(@type) or translate(@type,'ISA','isa')='isa']");
        Node parent = isa == null ? null : (Node)ws.nodes[isa.GetAttribute("to")];
        if(parent != null) n.initParent(parent); else ws.roots.Add(n);
        n.init(e, ws);
        ws.nodes[name] = n;
        ws.elements[n] = e;
      }
      return ws;
    }

    public override ArrayList Leafs {
      get {
        ArrayList leaves = new ArrayList();
        foreach(Node root in roots) leaves.AddRange(root.LeafDesc);
        return leaves;
      }
    }

    /// <summary>
    /// Writes each learned distribution as the value of the node's &lt;p&gt; of that property.
    /// </summary>
    public void flushUpdates(DynamicLearning dl) {
      foreach(Node n in updatedNodes.Keys) {
        XmlElement e = (XmlElement)elements[n];
        if(e == null) continue;
        foreach(String propName in (ArrayList)updatedNodes[n]) {
          XmlElement p = (XmlElement)e.SelectSingleNode("p[@type='"+propName+"']");
          if(p == null) p = (XmlElement)e.AppendChild(doc.CreateElement("p"));
          PUD learned = dl.getLearnedPUD(n.NodeName, propName);
          p.RemoveAll();
          p.SetAttribute("type", propName);
          if(ReferenceEquals(learned, UnknownPUD.Instance)) p.InnerText = "unknown";
          else if(ReferenceEquals(learned, AbsentPUD.Instance)) p.InnerText = "absent";
          else p.AppendChild(doc.ImportNode(learned.toXml(), true));
        }
      }
      updatedNodes = new Hashtable();
    }
  }
}
