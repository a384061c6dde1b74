using System;
using System.Collections;
using System.IO;


namespace SpaceTimeMain
{
	public partial class AuxElicitor
	{
		/// <summary>
		/// Appends to the question list, in HE format and highest weight first, the model's
		/// questions about the rooms similar to those the listed questions ask about. Questions
		/// already in the list are not repeated.
		/// </summary>
		public void appendQuestions(string questionListFilename, ArrayList questions)
		{
			Hashtable listed = new Hashtable();
			foreach(ModelEntry me in questions)
				listed[me.roomName+"_"+me.propertyName] = 1;

			ArrayList newQuestions = new ArrayList();
			foreach(ModelEntry question in questions)
				foreach(ModelEntry similar in getSimilarRooms(question.roomName))
					foreach(ModelEntry me in model)
						if(me.roomName==similar.roomName && !listed.Contains(me.roomName+"_"+me.propertyName))
						{
							listed[me.roomName+"_"+me.propertyName] = 1;
							newQuestions.Add(me);
						}

			StreamWriter sw = File.AppendText(questionListFilename);
			writeModelToFileInHEFormat(newQuestions, sw);
			sw.Close();
		}
	}
}
