using System;
using System.IO;
using System.Reflection;

namespace Torralia.Plugins
{
	/// <summary>
	/// Keeps the list of loaded section plugins; the static constructor leaves the list empty and
	/// points the search folder at the application base directory.
	/// </summary>
	public static class PluginServices
	{
		static PluginServices()
		{
			Clear();
			vPluginDirectory = AppDomain.CurrentDomain.BaseDirectory;
		}

		public class SectionPlugin
		{
			private ISectionPlugin vInstance;
			private string vAssemblyPath;

			public SectionPlugin(){
				vInstance = null;
				vAssemblyPath = "";
			}

			public ISectionPlugin Instance{
				get { return vInstance; }
				set { vInstance = value; }
			}

			public string AssemblyPath{
				get { return vAssemblyPath; }
				set { vAssemblyPath = value; }
			}
		}

		public static PluginServices.SectionPlugin[] SectionPlugins{
			get { return vSectionPlugins; }
		}

		public static string PluginDirectory{
			get { return vPluginDirectory; }
			set { vPluginDirectory = value; }
		}

		/// <summary>
		/// Resets the list before loading, so calling this twice does not duplicate plugins.
		/// </summary>
		public static void Initialize()
		{
			Clear();
			LoadPlugins();
		}

		private static void LoadPlugins()
		{
			// Only the top level of the folder is scanned; the extension match is case-sensitive,
			// so ".DLL" files are skipped. A native DLL, or an assembly whose types cannot be
			// loaded, is skipped too.
			foreach(string file in Directory.GetFiles(PluginDirectory))
			{
				if(Path.GetExtension(file) == ".dll")
				{
					try
					{
						AddPlugin(file);
					}
					catch(BadImageFormatException) {}
					catch(ReflectionTypeLoadException) {}
				}
			}
		}

		/// <summary>
		/// One instance is created per public, non-abstract type implementing ISectionPlugin; a
		/// type without a public parameterless constructor makes Activator throw and stops the
		/// load.
		/// </summary>
		private static void AddPlugin(string path)
		{
			Assembly assembly;

			assembly = Assembly.LoadFrom(path);

			//Loop through all types and find those that are plugin classes
			foreach(Type type in assembly.GetTypes())
			{
				Type pluginInterface;

				if(type.IsPublic && !type.IsAbstract)
				{
					pluginInterface = type.GetInterface("Torralia.Plugins.ISectionPlugin", false);
					if(!(pluginInterface == null))
					{
						SectionPlugin instance;

						instance = new SectionPlugin();
						instance.Instance = (ISectionPlugin)Activator.CreateInstance(assembly.GetType(type.ToString()));
						instance.AssemblyPath = path;
						// The array grows by one per plugin, so each add copies the whole list.
						PArray.IncrementArray<SectionPlugin>(ref vSectionPlugins);
						vSectionPlugins[vSectionPlugins.GetUpperBound(0)] = instance;
					}
					pluginInterface = null;
				}
			}
		}

		private static void Clear()
		{
			vSectionPlugins = new SectionPlugin[0];
		}

		private static SectionPlugin[] vSectionPlugins;
		private static string vPluginDirectory;
	}
}
