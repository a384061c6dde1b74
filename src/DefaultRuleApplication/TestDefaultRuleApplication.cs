/*
 * Console entry point that loads the world-state file db/worldstate.stp into a data adapter. The
 * base directory comes from the first argument, or a built-in default when there are no arguments.
 */
using System;
using System.Xml.XPath;
using System.CodeDom;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace DefaultRuleApplication
{
	public class TestDefaultRuleApplication
	{
		public TestDefaultRuleApplication()
		{
			
		}
		

		public static void Main(string[] args) 
		{
			string path = "D:/Radar/";
			if (args.Length > 0)
				path = args[0];

			Console.Error.WriteLine("PATH: " + path);
			SpaceTime.DataModel.SpaceTimeDataAdapter stdm = SpaceTime.DataModel.SpaceTimeDataAdapterImpl.Load(path + "/db/worldstate.stp", path);
      
		}
	}
}
