using System;
using Torralia.Automation;
using Torralia.IO.Scripting.ASS;
using Torralia.Plugins;

namespace Example
{
	/// <summary>
	/// Plays the host's part: loads the section plug-ins, reads the KM3 script from the
	/// [KM3 Script] section of an ASS file, runs it over that file's karaoke timings and saves
	/// the effect lines it makes.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("Usage: Example.exe input.ass output.ass");
				return 2;
			}
			PluginServices.Initialize();
			Script timings = new Script(args[0]);
			int index = timings.GetKnownSectionIndex("KM3 Script");
			if (index == -1)
			{
				Console.WriteLine(args[0] + " has no [KM3 Script] section.");
				return 1;
			}
			KaraokeMaker.Timings = timings;
			KaraokeMaker.SetProgressMax = delegate(int Value) { Console.WriteLine("Lines to process: " + (Value + 1)); };
			KaraokeMaker.SetProgressValue = delegate(int Value) { Console.WriteLine("Processing line " + (Value + 1)); };
			if (!KaraokeMaker.RunScript(timings.KnownSections[index].ToString()))
				return 1;
			KaraokeMaker.KM3Karaoke.Save(args[1]);
			Console.WriteLine("Wrote " + KaraokeMaker.KM3Karaoke.Events.Count + " lines to " + args[1]);
			return 0;
		}
	}
}
