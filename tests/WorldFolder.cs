using System;
using System.Diagnostics;
using System.IO;
using SpaceTime.DataModel;

// The tests share the process's current folder, environment, remoting channels and display.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceTime.Tests
{
	/// <summary>A fresh copy of the repository's world/ folder for one test.</summary>
	public static class WorldFolder
	{
		// Windows Forms opens its display once per process: done here, before any world loaded by a
		// test starts its background threads (whose garbage collections can break the connect).
		static WorldFolder()
		{
			System.Windows.Forms.SystemInformation.DoubleClickTime.ToString();
		}

		public static string Repository
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(dir, "world")))
					dir = Path.GetDirectoryName(dir.TrimEnd('/'));
				return dir;
			}
		}

		public static string Copy()
		{
			string target = Path.Combine(Path.GetTempPath(), "world-" + Guid.NewGuid().ToString("N"));
			CopyDir(Path.Combine(Repository, "world"), target);
			return target;
		}

		private static void CopyDir(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
				CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
		}

		/// <summary>Replaces text in a file of a world copy, e.g. a parameter in db/params.txt.</summary>
		public static void Edit(string file, string oldText, string newText)
		{
			File.WriteAllText(file, File.ReadAllText(file).Replace(oldText, newText));
		}

		/// <summary>Starts a program built under programs/ with Mono, its output redirected.</summary>
		public static Process StartProgram(string program, string args)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", Repository + "/programs/" + program + "/bin/Debug/net48/" + program + ".exe " + args);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			return Process.Start(start);
		}

		public static SpaceTimeDataAdapterImpl Load(string world)
		{
			return SpaceTimeDataAdapterImpl.Load(world + "/db/worldstate.stp", world);
		}

		/// <summary>Waits up to thirty seconds for a condition that a background thread makes true.</summary>
		public static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 300 && !condition(); i++)
				System.Threading.Thread.Sleep(100);
			return condition();
		}
	}
}
