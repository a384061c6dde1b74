/*
 * Sends diagnostic messages to one shared StreamWriter, gated by a static flag: every WriteLine
 * overload writes only while debug mode is on and otherwise drops the message. Callers set the
 * writer and the mode first, then call Close when done.
 */
using System.IO;  

namespace SpaceTimeMain.DefaultRuleApp 
{
	public class Debug 
	{
		private static bool debugMode=false;
		private static StreamWriter debuggingLog;

		public static void setDebugMode(bool on) { debugMode = on; }
		public static bool getDebugMode() { return (debugMode); }

		public static void setDebuggingLog(StreamWriter log) { debuggingLog=log; }

		public static StreamWriter getDebuggingLog() { return debuggingLog; }

		public static void ConsoleWriteLine(object msg) {
		}

		public static void WriteLine(object msg) {
			// With debug mode on, a writer must already be set by setDebuggingLog, because the
			// call goes straight to it.
			if (debugMode) 
				debuggingLog.WriteLine(msg);
		}
		
		public static void WriteLine(string format, object arg0) {
			if (debugMode) 
				debuggingLog.WriteLine(format, arg0);
		}

		public static void WriteLine(string format, object arg0, object arg1) {
			if (debugMode) 
				debuggingLog.WriteLine(format, arg0, arg1);
		}

		public static void WriteLine(string format, object arg0, object arg1, object arg2) {
			if (debugMode) 
				debuggingLog.WriteLine(format, arg0, arg1, arg2);
		}

		public static void WriteLine(string format, object arg0, object arg1, object arg2, object arg3) {
			if (debugMode) 
				debuggingLog.WriteLine(format, arg0, arg1, arg2, arg3);
		}


		public static void Close() 
		{
			// The writer is closed whenever one is set, whether or not debug mode is on.
			if (debuggingLog != null)
				debuggingLog.Close();
		}
	}

}
