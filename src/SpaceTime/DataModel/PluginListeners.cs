/*
 * Loads change-listener plugins listed in an XML file under the adapter's working path and
 * registers them with the adapter. RegisterPlugins gets source and className pairs from
 * ReadConfig. LoadPlugin then loads each assembly from the lib folder and builds the type by
 * reflection. It returns the object only when it is a ChangeListener; on error it prints a message
 * and returns null, and the loop goes on to the next plugin.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;

namespace SpaceTime.DataModel
{
  public class PluginListeners
  {
    private const String XMLELEM_PLUGINS = "plugins";
    private const String XMLELEM_PLUGIN = "plugin";    
    private const String XMLATTR_SOURCE = "source";
    private const String XMLATTR_CLASSNAME = "className";
    private const String CONFIG_FILE = "/db/plugins.sys";

    public static void RegisterPlugins(SpaceTimeDataAdapter da) {
      String configFile = da.WorkingPath + CONFIG_FILE;
  
      // A missing config file means no plugins and no error.
      if (!System.IO.File.Exists(configFile)) return;      

      ArrayList allPlugins = ReadConfig(configFile);

      for (int i=0; i<allPlugins.Count; i++) {
	Tuple t = (Tuple) allPlugins[i];
	String sourceName = da.WorkingPath + "/lib/" + t._source;
	ChangeListener l = LoadPlugin(sourceName, t._className, da);
	// Null covers both a failed load and a type that is not a ChangeListener.
	if (l != null) da.AddGlobalChangeListener(l);
      }

    }

    class Tuple {
      public String _source;
      public String _className;
      
      public Tuple(String source, String className) {
	_source = source;
	_className = className;
      }
    }

    /** Returns all listeners in the sys file
     */
    private static ArrayList ReadConfig(String configFile) {
      ArrayList allPlugins = new ArrayList();
      XmlDocument doc = new XmlDocument();
      XmlTextReader xmlReader = new XmlTextReader(configFile);
      // A null resolver stops the reader from fetching external resources such as a DTD.
      xmlReader.XmlResolver = null;
      try { doc.Load(xmlReader); } finally { xmlReader.Close(); }
      
      // Only plugin children of the root plugins element are kept; other child nodes are skipped.
      XmlNode n = doc.SelectSingleNode(XMLELEM_PLUGINS);
      XmlNodeList nl = n.ChildNodes;

      for (int i=0; i<nl.Count; i++) {
	XmlNode rn = nl.Item(i);
	if (rn.Name == XMLELEM_PLUGIN) {
	  String source = rn.Attributes[XMLATTR_SOURCE].Value;
	  String className = rn.Attributes[XMLATTR_CLASSNAME].Value;
	  Tuple t = new Tuple(source, className);
	  allPlugins.Add(t);
	}
      }
      return allPlugins;
    }



    /** Load a plugin with a given url (source), belonging to className
     * The constructor should either have :
     * - no parameters
     * or 
     * - the SpaceTimeDataAdapter parameter
     */
    private static ChangeListener LoadPlugin(String source, String className, SpaceTimeDataAdapter da) {
      try {
	Assembly a = Assembly.LoadFile(source);
	Type type = a.GetType(className);
	
	bool useDA = false;
	// If any public constructor has a SpaceTimeDataAdapter parameter, the adapter is passed as the
	// sole argument; otherwise the parameterless constructor is used.
	foreach (ConstructorInfo ci in type.GetConstructors()) {
	  foreach (ParameterInfo pi in ci.GetParameters()) {
	    if (pi.ParameterType == typeof(SpaceTimeDataAdapter)) useDA = true;
	  }
	}
	
	
	object l = null;
	if (useDA) l = Activator.CreateInstance(type, new object[] {da});
	else l = Activator.CreateInstance(type);

	ChangeListener result = l as ChangeListener;
	System.Console.WriteLine("Plugin "+className+ " loaded");
	return result;
      }
      catch (Exception ex) {
	System.Console.Error.WriteLine("Error loading plugin "+className+ " from "+source);
	// The exception detail is printed only when debug mode is on.
	if (da.GetParameters().debugModeOn) System.Console.Error.WriteLine(ex);
	return null;
      }
    }
    
  }
}
