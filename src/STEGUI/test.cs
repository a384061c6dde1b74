/*
 * Entry point: builds the question form, loads its questions from an XML file, then runs it.
 */
#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace STEGUI
{
	public class Test
	{
		[STAThread]
		private static void Main()
        {
			ServiceTypeElicitorGUI mm = new ServiceTypeElicitorGUI();
			// The relative path is resolved against the current working directory.
			mm.load ("./vendorQuestions.xml");
            Application.Run (mm);
		}
	}
}
