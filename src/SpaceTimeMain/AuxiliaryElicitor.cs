/*
 * Keeps a learned weight for each askable property of each room, saved as comma-separated lines in
 * a model file. The constructor loads the scenario XML and the data adapter. If the model file is
 * missing, it builds a blank model from rooms whose properties are still unknown; otherwise it
 * reads the file and reloads the rooms. Bracketed elicitation output is parsed into entries,
 * averaged into the matching model entries by merge, and written back by writeModel. model and
 * modelHash are filled together, with the hash mapping "room_property" to the entry's index in
 * model.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using SpaceTime.DataModel;


namespace SpaceTimeMain
{
	/// <summary>
	/// Summary description for AuxiliaryElicitor.
	/// </summary>
	public partial class AuxElicitor
	{
		/// <summary>
		/// Relative path, so it resolves against the process working directory.
		/// </summary>
		private static string defaultModelFile = "../db/defaultAuxElicitLearning.model";

		/// <summary>
		/// Set of pdef ids, each stored with value 1, whose properties are kept out of room
		/// property lists; only identifyNonAskables fills it.
		/// </summary>
		private Hashtable dontAskTheseProps = new Hashtable();
		private XmlNode worldState;
		private string stpFile;



		private ArrayList rooms = new ArrayList(); //type Room
		private string modelFile = "";
		private ArrayList model = new ArrayList();
		/// <summary>
		/// Key is roomName + "_" + propertyName and the value is an index into model; a repeated
		/// key makes Hashtable.Add throw.
		/// </summary>
		private Hashtable modelHash = new Hashtable();
		private SpaceTime.DataModel.SpaceTimeDataAdapter da;

		public AuxElicitor(string modelFile, string stpFile)
		{
			this.modelFile = modelFile;
			this.stpFile = stpFile;

			// The adapter is only used to look up a node's parent, in findParent and
			// getSimilarRooms.
			da = SpaceTimeDataAdapterImpl.LoadStatic(stpFile,Environment.CurrentDirectory+"/..");
			if(!File.Exists(modelFile))
				generateBlankModel();
			else
			{
				readModel();
				loadSTP(stpFile);
				loadRooms();
			}
		}


		#region test....
		public static string hello()
		{
			return "Hello, World!";
		}
		#endregion


		public static string learnElicitation(string worldStateFilename, Parameters param)
		{

			// The inner call's return value is discarded; this overload always returns an empty
			// string.
			learnElicitation(worldStateFilename, param, defaultModelFile);


			return "";
		}

		public static string learnElicitation(string worldStateFilename, Parameters param, string learningModelFile)
		{

			Console.WriteLine("Start");
			AuxElicitor ae = new AuxElicitor(learningModelFile, worldStateFilename);
			// The elicitation output path is fixed relative to the working directory; entries are
			// merged first, then the whole model is rewritten.
			ae.merge(ae.processHEOutput("../temp/elicit.txt"));
			ae.writeModel();
			Console.WriteLine("Complete");


			return "";
		}

		/// <summary>
		/// Only lines containing "[" are parsed. For
		/// "[Administrator][size][R1][big][0.5][property]", removing "[" and splitting on "]" gives
		/// s[1]=size, s[2]=R1, s[3]=big and s[4]=0.5. A line with fewer fields throws
		/// IndexOutOfRangeException, and a non-numeric weight throws FormatException.
		/// </summary>
		public ArrayList processHEOutput(string filename)
		{
			StreamReader srm = new StreamReader(filename);
			string line;
			ArrayList ret = new ArrayList();
			ModelEntry me = new ModelEntry();

			try
			{
				while((line=srm.ReadLine()) != null)
				{
					if(line.IndexOf("[") != - 1)
					{
						string[] s = line.Trim().Replace("[","").Split(']');
						me = new ModelEntry();
						me.propertyName = s[1];
						me.roomName = s[2];
						me.assignment = s[3];
						me.weight = double.Parse(s[4]);

						ret.Add(me);
					}
				}
			}
			finally
			{
				srm.Close();
			}
			return ret;
		}

		public void merge(ArrayList otherModel)
		{
			if(model.Count==0)
			{
				Console.WriteLine("Merge: Model cannot be empty");
				return;
			}

			foreach(ModelEntry me in otherModel)
			{
				// A room/property pair missing from modelHash yields null, and unboxing it to int
				// throws.
				ModelEntry correspondingMe	= (ModelEntry) model[(int) modelHash[me.roomName+"_"+me.propertyName]];
				if(correspondingMe.numberObserved == 0)
				{
					correspondingMe.weight = me.weight;
					correspondingMe.numberObserved = 1;
				}
				else
				{
					// Running mean: a weight of 0.4 over 2 observations plus a new 0.7 gives
					// (0.8+0.7)/3 = 0.5, with the count becoming 3.
					correspondingMe.weight = (correspondingMe.weight*correspondingMe.numberObserved + me.weight)/(correspondingMe.numberObserved+1);
					correspondingMe.numberObserved ++;
				}
			}
		}

		private string findParent(string roomName)
		{
			// Returns the name of the node's parent in the adapter's tree.
			SpaceTimeNode stn = da.GetNodeById(roomName);
			return stn.Parent.Name;
		}

		private void writeModelToFileInHEFormat(ArrayList m, StreamWriter sw)
		{
			// Sorts the caller's list in place, highest weight first.
			m.Sort(new ModelEntryComparer());
			foreach(ModelEntry me in m)
			{
				sw.WriteLine(me.toHEFormatString());
			}
			sw.Flush();
		}

		/// <summary>
		/// Expects exactly the column order ModelEntry.toString writes, with no header line; a
		/// header would fail double.Parse.
		/// </summary>
		public void readModel()
		{
			StreamReader sr = new StreamReader(modelFile);
			ModelEntry me = new ModelEntry();
			String input;

			try
			{
				while((input=sr.ReadLine()) != null)
				{
					String[] s= input.Split(',');
					me = new ModelEntry();
					me.roomName = s[0];
					me.roomType = s[1];
					me.propertyName = s[2];
					me.weight = double.Parse(s[3]);
					me.numberObserved = int.Parse(s[4]);

					modelHash.Add(me.roomName+"_"+me.propertyName,model.Count);
					model.Add(me);
				}
			}
			finally
			{
				sr.Close();
			}
		}

		public void writeModel()
		{
			// Deleting first makes AppendText create a new file, so the model file is overwritten
			// rather than extended.
			File.Delete(modelFile);
			StreamWriter sw = File.AppendText(modelFile);
			foreach(ModelEntry me in model)
			{
				sw.WriteLine(me.toString());
			}
			sw.Flush();
			sw.Close();
		}

		/// <summary>
		/// Every entry starts with count 0, so the first merged observation replaces the weight
		/// instead of averaging with 0.
		/// </summary>
		public void generateBlankModel()
		{
			modelHash.Clear();
			model.Clear();

			loadSTP(stpFile);
			identifyNonAskables();

			loadRooms();

			ModelEntry me;
			foreach(Room r in rooms)
			{
				foreach(string s in r.property)
				{
					me = new ModelEntry();
					me.numberObserved = 0;
					me.propertyName = s;
					me.roomName = r.id;
					me.roomType = r.type;
					me.weight = 0;

					modelHash.Add(r.id+"_"+s,model.Count);
					model.Add(me);
				}
			}
		}


		public void loadSTP(string filename)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			// With XmlResolver set to null, external resources referenced by the document are not
			// fetched.
			xmlDoc.Load(filename);
			foreach(XmlNode xn in xmlDoc.ChildNodes)
			{
				// Only top-level "scenario" elements are checked, and the last one found wins.
				if(xn.Name=="scenario")
					this.worldState = xn;
			}

			if(worldState==null)
				Console.WriteLine("Scenario node could not be found!");

		}


		private void loadRooms()
		{
			if(worldState==null)
			{
				Console.WriteLine("Must load and STP file first!");
				return;
			}

			XmlNodeList nodes	= worldState.ChildNodes;
			ArrayList nodesNames	= new ArrayList();
			ArrayList parentNames	= new ArrayList();
			nodesNames.Add("room");


			#region identify rooms
			// nodesNames grows during this single pass, so a node is recognised only if the type
			// it points to appeared earlier in document order. A node with two matching edges is
			// added twice.
			foreach(XmlNode xn in nodes)
			{
				if(xn.Name=="node")
				{
					string name		= xn.Attributes["id"].Value;
					XmlNodeList edges = xn.ChildNodes;
					foreach(XmlNode xne in edges)
					{
						if(xne.Name=="edge" && xne.Attributes["to"]!=null)
						{
							string goesTo	= xne.Attributes["to"].Value;
							// An edge counts when it has no type or its type is "isa", in any
							// letter case.
							if(nodesNames.Contains(goesTo) && (xne.Attributes["type"]==null || xne.Attributes["type"].Value.ToLower()=="isa"))
							{
								nodesNames.Add(name);
								parentNames.Add(goesTo);
							}
						}
					}
				}
			}

			Hashtable roomIndex = new Hashtable();
			Room r;
			// Index 0 is the "room" seed itself. Leaf types (never the target of an isa edge)
			// become rooms; parentNames is offset by one from nodesNames, so parentNames[i-1] is the
			// type node i points to.
			for(int i=1;i<nodesNames.Count;i++)
				if(!parentNames.Contains(nodesNames[i]))
				{
					r = new Room();
					r.id = (string) nodesNames[i];
					roomIndex.Add(r.id,rooms.Count);
					r.type = (string) parentNames[i-1];
					r.property = new ArrayList();
					rooms.Add(r);
				}
			#endregion

			#region identify rooms properties
			// A p element's type is kept when it is askable and its inner XML contains "pud" or
			// its text contains "unknown". Repeated p types on one room are added again, which
			// makes generateBlankModel throw on the duplicate key.
			foreach(XmlNode xn in nodes)
			{
				if(xn.Name=="node")
				{
					string id = xn.Attributes["id"].Value;
					if(roomIndex.Contains(id))
					{
						r = (Room) rooms[(int)roomIndex[id]];
						XmlNodeList props = xn.ChildNodes;

						foreach(XmlNode xnp in props)
						{
							if(xnp.Name=="p")
							{
								string type = xnp.Attributes["type"].Value;
								if(!dontAskTheseProps.Contains(type)) //skip not-askable props
								{
									if(xnp.InnerXml.IndexOf("pud")!=-1 || xnp.InnerText.IndexOf("unknown")!=-1)
										r.property.Add(type);
								}

							}
						}
					}
				}
			}
			#endregion
		}

		private void identifyNonAskables()
		{
			if(worldState==null)
			{
				Console.WriteLine("Must load and STP file first!");
				return;
			}

			XmlNodeList nodes	= worldState.ChildNodes;

			foreach(XmlNode xn in nodes)
			{
				if(xn.Name=="pdef")
				{
					// A pdef with no editable attribute stays askable; any other editable value
					// than "independent" excludes it.
					if(xn.Attributes["editable"]!=null && xn.Attributes["editable"].Value.ToLower()!="independent")
						dontAskTheseProps[xn.Attributes["id"].Value] = 1;

					if(xn.Attributes["serviceCategory"]!=null && xn.Attributes["serviceCategory"].Value.ToLower()=="service")
						dontAskTheseProps[xn.Attributes["id"].Value] = 1;
				}
			}
		}
		

		public static void generateQuestions(string worldStateFilename, Parameters param, string questionListFilename, string learningModelFile)
		{
			// The question list file is parsed as elicitation-format entries and handed, with its
			// name, to appendQuestions.
			AuxElicitor ae = new AuxElicitor(learningModelFile, worldStateFilename);
			ae.appendQuestions(questionListFilename, ae.processHEOutput(questionListFilename));
		}

		/// <summary>
		/// Returns ModelEntry objects with only roomName set, one per loaded room that shares
		/// room1's parent, room1 included. The list is empty when the parent name starts with
		/// "Cluster".
		/// </summary>
		public ArrayList getSimilarRooms(string room1)
		{
			ArrayList similarRoomNames	= new ArrayList();

			SpaceTimeNode stn		= da.GetNodeById(room1);
			SpaceTimeNode parent	= stn.Parent;
			string parentName		= parent.Name;

			ModelEntry me;
			foreach(Room r in rooms)
			{
				me				= new ModelEntry();
				me.roomName		= r.id;
				SpaceTimeNode stn2	= da.GetNodeById(me.roomName);
				SpaceTimeNode parent2 = stn2.Parent;
				string parentName2	= parent2.Name;


				if(parentName==parentName2 && parentName.IndexOf("Cluster")!=0)
					similarRoomNames.Add(me);
			}

			return similarRoomNames;

		}
	}


	internal class Room
	{
		public string id, type;
		public ArrayList property;
	}

	internal class ModelEntry
	{
		public string		roomName, roomType, propertyName, assignment;
		public double		weight;
		public int			numberObserved;

		public string getHeading()
		{
			// Column order matches toString.
			return "RoomNames,RoomType,PropertyName,Weight,numberObserved";
		}

		public string toString()
		{
			return roomName+","+roomType+","+propertyName+","+weight+","+numberObserved;
		}

		/// <summary>
		/// Produces the bracketed layout processHEOutput parses. assignment is empty for entries
		/// made by readModel or generateBlankModel.
		/// </summary>
		public string toHEFormatString()			//sorts in this order...must be specific "property"
		{
			return "[Administrator]["+propertyName+"]["+roomName+"]["+assignment+"]["+weight+"]["+"property]";
		}
	}

	public class ModelEntryComparer : IComparer
	{
		/// <summary>
		/// Orders by descending weight; equal weights return 1, never 0.
		/// </summary>
		int IComparer.Compare(Object x, Object y) 
		{
			if(((ModelEntry) x).weight > ((ModelEntry) y).weight)
				return -1;

			return 1;
		}
	}

}
