/*
 * Holds five descriptive strings for a plugin, set once by the constructor and exposed through
 * read-only properties, so they cannot change afterwards.
 */
namespace Torralia.Plugins
{
	public class PluginInfo
	{
		public PluginInfo(string Name, string Description, string Company, string Authour, string Version)
		{
			vName = Name;
			vDescription = Description;
			vCompany = Company;
			vAuthour = Authour;
			vVersion = Version;
		}

		public string Name{
			get { return vName; }
		}

		public string Description{
			get { return vDescription; }
		}

		public string Company{
			get { return vCompany; }
		}

		public string Authour{
			get { return vAuthour; }
		}

		public string Version{
			get { return vVersion; }
		}

		private string vName;
		private string vDescription;
		private string vCompany;
		private string vAuthour;
		private string vVersion;
	}
}
