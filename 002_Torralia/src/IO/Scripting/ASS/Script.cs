using System;
using System.IO;
using Torralia.Plugins;

namespace Torralia.IO.Scripting.ASS
{
	/// <summary>
	/// A concrete class representing an Advanced Substation Alpha file. Allows reading and writing to ASS files.
	/// </summary>
	public class Script : BaseScript, ICloneable
	{
		#region Command constants
		public const string S_SCRIPT_INFO = "Script Info";
		public const string S_V4_STYLES = "V4+ Styles";
		public const string S_EVENTS = "Events";
		public const string S_TORRALIA = "Torralia";
		#endregion

        private ScriptInfoSection vScriptInfo;
        private StyleSection vStyles;
		private EventSection vEvents;
        private Section[] vKnownSections;
        private UnknownSection[] vUnknownSections;

		#region Constructors
		///<summary>Creates a script from the specified path.</summary>
        ///<param name="path">String. The location from which the file will be loaded.</param>
		public Script(string path) : base(path)
        {
            Clear();
            Load(path);
        }

		///<summary>Creates an empty script object.</summary>
		public Script() : base(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/New ASS Script.ass")
		{
			Clear();
		}

		///<summary>Creates an empty script object.</summary>
		///<param name="Empty">Boolean. If true the script's styles section will be empty, if false there will be a default style present.</param>
		public Script(bool Empty) : base(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/New ASS Script.ass")
		{
            Clear(Empty);
		}
		#endregion
		
		#region Load/Save functions
		/// <summary>
		/// Loads an ASS file into the current Script object, clearing any previous sections.
		/// </summary>
		/// <param name="path">The path to load from.</param>
		public void Load(string path)
		{
            // When the file is missing, the throw leaves the previous contents as they were.
            if (File.Exists(path) == false)
            {
                throw new Exception("File not found!");
            }

            // Clearing happens only after the existence check, so a failed load leaves the earlier
            // sections in place.
            Clear();

            // The reader detects the encoding from a byte order mark on its first read, and Save
            // later writes back with that same encoding.
            StreamReader fIn = new StreamReader(path, true);
            string Read;
            string CurSec = string.Empty;
            // Counts blank lines seen since the last non-blank line, so a section can replay them
            // as empty reads and keep the file's spacing.
            int Spaced = 0;

            while (fIn.Peek() > -1)
            {
                // Lines are trimmed, so a line holding only whitespace counts as blank and
                // indentation is not kept.
                Read = fIn.ReadLine().Trim();
                if (Read == string.Empty)
                {
                    ++Spaced;
                }
                else
                {
                    // A header needs both brackets; "[Events]" gives CurSec "Events". Lines before
                    // the first header are dropped because CurSec is still empty.
                    if (PString.SafeSubstring(Read, 0, 1) == "[" && PString.SafeSubstring(Read, Read.Length - 1, 1) == "]")
                    {
                        CurSec = PString.SafeSubstring(Read, 1, Read.Length - 2);
                    }
                    else if (CurSec != string.Empty)
                    {
                        if (CurSec == S_SCRIPT_INFO)
                        {
                            // Blank lines are replayed only once a non-blank line follows, so
                            // blank lines at the end of a section or file are lost.
                            for (int i = 1; i <= Spaced; ++i)
                                vScriptInfo.ReadSection("");
                            vScriptInfo.ReadSection(Read);
                        }
                        else if (CurSec == S_V4_STYLES)
                        {
                            for (int i = 1; i <= Spaced; ++i)
                                vStyles.ReadSection("");
                            vStyles.ReadSection(Read);
                        }
                        else if (CurSec == S_EVENTS)
                        {
                            for (int i = 1; i <= Spaced; ++i)
                                vEvents.ReadSection("");
                            vEvents.ReadSection(Read);
                        }
                        else if (CurSec != S_TORRALIA)
                        {
                            // A name not already held may be matched to a plugin here, which adds
                            // a new known section as a side effect of reading.
                            int Section = GetKnownSection(CurSec);
                            if (Section != -1)
                            {
                                for (int i = 1; i <= Spaced; ++i)
                                    vKnownSections[Section].ReadSection("");
                                vKnownSections[Section].ReadSection(Read);
                            }
                            else
                            {
                                // Any section name with no plugin match gets an unknown section,
                                // created on first use, so its lines are kept and written back.
                                Section = GetUnknownSection(CurSec);
                                for (int i = 1; i <= Spaced; ++i)
                                    vUnknownSections[Section].ReadSection("");
                                vUnknownSections[Section].ReadSection(Read);
                            }
                        }
                    }
                    // Reset after every non-blank line, including headers, so blank lines just
                    // before a header are never replayed.
                    Spaced = 0;
                }
            }
            ScriptEncoding = fIn.CurrentEncoding;
            fIn.Close();
            // Styles and events are never left empty after a load; a placeholder entry is added
            // when the file gave none.
            if (vStyles.Empty())
                vStyles.Add();
            if (vEvents.Empty())
                vEvents.Add();
        }

		/// <summary>
		/// Saves the script in Advanced Substation Alpha format.
		/// </summary>
		/// <param name="Path">String. The location to save the script to.</param>
        public override void Save(string Path)
        {
            string Dir = System.IO.Path.GetDirectoryName(Path);

            // GetDirectoryName returns an empty string for a bare file name, which means the
            // current directory and needs no creation.
            if (string.IsNullOrEmpty(Dir) == false && Directory.Exists(Dir) == false)
                Directory.CreateDirectory(Dir);

            StreamWriter fOut = new StreamWriter(Path, false, ScriptEncoding);
            // Sections are always written in a fixed order: script info, styles, events, then
            // plugin sections, then unknown sections, whatever order the file had.
            vScriptInfo.WriteSection(fOut);
            fOut.WriteLine();
            vStyles.WriteSection(fOut);
            fOut.WriteLine();
            vEvents.WriteSection(fOut);
            for (int i = 0; i <= vKnownSections.GetUpperBound(0); ++i)
            {
                // Empty extra sections are skipped entirely, including their blank separator line.
                if (vKnownSections[i].Empty() == false)
                {
                    fOut.WriteLine();
                    vKnownSections[i].WriteSection(fOut);
                }
            }
            for (int i = 0; i <= vUnknownSections.GetUpperBound(0); ++i)
            {
                if (vUnknownSections[i].Empty() == false)
                {
                    fOut.WriteLine();
                    vUnknownSections[i].WriteSection(fOut);
                }
            }
            fOut.Close();
        }
		#endregion

		#region Array handling Functions
        private int GetKnownSection(string Name)
        {
            // Sections are matched by exact, case-sensitive name.
            if (vKnownSections.Length != 0)
                for (int i = 0; i <= vKnownSections.GetUpperBound(0); ++i)
                    if (vKnownSections[i].Name == Name)
                        return i;
            if (TrySectionPlugin(Name))
                return vKnownSections.GetUpperBound(0);
            return -1;
        }

        private bool TrySectionPlugin(string Name)
        {
            if (PluginServices.SectionPlugins.Length != 0)
                for (int i = 0; i <= PluginServices.SectionPlugins.GetUpperBound(0); ++i)
                    if (Name == PluginServices.SectionPlugins[i].Instance.SectionName)
                    {
                        // The plugin's Section instance itself is stored, not a copy, so two
                        // scripts that load the same plugin section share one object.
                        AddKnownSection(PluginServices.SectionPlugins[i].Instance.Section);
                        return true;
                    }
            return false;
        }

        private int GetUnknownSection(string Name)
        {
            for (int i = 0; i <= vUnknownSections.GetUpperBound(0); ++i)
                if (vUnknownSections[i].Name == Name)
                    return i;
            // Appends one slot; a name not found always grows the array, so this method never
            // returns -1.
            PArray.IncrementArray<UnknownSection>(ref vUnknownSections);
            vUnknownSections[vUnknownSections.GetUpperBound(0)] = new UnknownSection(Name);
            return vUnknownSections.GetUpperBound(0);
        }

        /// <summary>
        /// Gets the index that stores the KnownSection corrisponding to Name.
        /// </summary>
        /// <param name="Name">String. The name of the KnownSection to find.</param>
        /// <returns>Integer. The index in the KnownSections array of the corrisponding KnownSection.</returns>
        public int GetKnownSectionIndex(string Name)
        {
            for (int i = 0; i <= vKnownSections.GetUpperBound(0); ++i)
                if (vKnownSections[i].Name == Name)
                    return i;
            return -1;
        }

        /// <summary>
        /// Gets the index that stores the UnknownSection corrisponding to Name.
        /// </summary>
        /// <param name="Name">String. The name of the UnknownSection to find.</param>
        /// <returns>Integer. The index in the UnknownSections array of the corrisponding UnknownSection.</returns>
        public int GetUnknownSectionIndex(string Name)
        {
            if (vUnknownSections.Length != 0)
                for (int i = 0; i <= vUnknownSections.GetUpperBound(0); ++i)
                    if (vUnknownSections[i].Name == Name)
                        return i;
            return -1;
        }

        /// <summary>
        /// Adds a KnownSection from the loaded Known Section Plugins.
        /// </summary>
        /// <param name="Name">String. The name of the KnownSection to find.</param>
        public void AddKnownSectionFromPlugin(string Name)
        {
            // Unlike the Try version, this adds a section for every plugin whose name matches, so
            // duplicate names add duplicate sections.
            for (int i = 0; i <= PluginServices.SectionPlugins.GetUpperBound(0); ++i)
            {
                if (Name == PluginServices.SectionPlugins[i].Instance.SectionName)
                    AddKnownSection(PluginServices.SectionPlugins[i].Instance.Section);
            }
        }

        /// <summary>
        /// Adds a KnownSection from the loaded Known Section Plugins.
        /// </summary>
        /// <param name="Name">String. The name of the KnownSection to find.</param>
        /// <returns>Boolean. True if the KnownSection was added, false if it was not.</returns>
        public bool TryAddKnownSectionFromPlugin(string Name)
        {
            if (PluginServices.SectionPlugins.Length != 0)
            {
                for (int i = 0; i <= PluginServices.SectionPlugins.GetUpperBound(0); ++i)
                {
                    if (Name == PluginServices.SectionPlugins[i].Instance.SectionName)
                    {
                        AddKnownSection(PluginServices.SectionPlugins[i].Instance.Section);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a KnownSection to the KnownSections array.
        /// </summary>
        /// <param name="KnownSection">KnownSection. The KnownSection to add.</param>
        public void AddKnownSection(Section KnownSection)
        {
            PArray.IncrementArray<Section>(ref vKnownSections);
            vKnownSections[vKnownSections.GetUpperBound(0)] = KnownSection;
        }

        /// <summary>Removes the given KnownSection from the KnownSections array.</summary>
        /// <param name="index">Integer. The index of the KnownSection to remove.</param>
        public void RemoveKnownSection(int index)
        {
            PArray.RemoveItem<Section>(ref vKnownSections, index);
        }

        /// <summary>Removes the given KnownSection from the KnownSections array.</summary>
        /// <param name="Name">String. The name of the KnownSection to remove.</param>
        public void RemoveKnownSection(string Name)
        {
            // GetKnownSectionIndex returns -1 for an unknown name, and that -1 is passed straight
            // on to RemoveItem.
            PArray.RemoveItem<Section>(ref vKnownSections, GetKnownSectionIndex(Name));
        }
		#endregion

		///<summary>Clears out the Script and creates a new one.</summary>
		public void Clear()
        {
            // All sections are replaced by new objects, so references taken from an earlier script
            // no longer track this one.
            vKnownSections = new Section[0];
            vUnknownSections = new UnknownSection[0];
            vScriptInfo = new ScriptInfoSection();
            vStyles = new StyleSection();
            vEvents = new EventSection();
        }

		///<summary>Clears out the Script and creates a new one.</summary>
		///<param name="Empty">Boolean. If true the script's styles section will be empty, if false there will be a default style present.</param>
        public void Clear(bool Empty)
        {
            vKnownSections = new Section[0];
            vUnknownSections = new UnknownSection[0];
            vScriptInfo = new ScriptInfoSection();
            vStyles = new StyleSection(Empty);
            vEvents = new EventSection(Empty);
        }

		///<summary>Returns a new script with the same values.</summary>
        public override object Clone()
        {
            // base.Clone gives a shallow copy; every section array is then rebuilt with cloned
            // elements so the copy shares no section with the original.
            Script NewScript = (Script)base.Clone();
            NewScript.vEvents = (EventSection)vEvents.Clone();
            NewScript.vStyles = (StyleSection)vStyles.Clone();
            NewScript.vScriptInfo = (ScriptInfoSection)vScriptInfo.Clone();
            NewScript.KnownSections = new Section[vKnownSections.Length];
            NewScript.UnknownSections = new UnknownSection[vUnknownSections.Length];
            for (int i = 0; i <= vKnownSections.GetUpperBound(0); ++i)
                NewScript.KnownSections[i] = (Section)vKnownSections[i].Clone();
            for (int i = 0; i <= vUnknownSections.GetUpperBound(0); ++i)
                NewScript.UnknownSections[i] = (UnknownSection)vUnknownSections[i].Clone();
            return NewScript;
        }

		#region Properties
		///<summary>The [Script Info] section of the file.</summary>
        public ScriptInfoSection ScriptInfo
        {
            get { return vScriptInfo; }
            set
            {
                // A null assignment is replaced by an empty section, so this property never
                // returns null.
                if (value == null)
                    vScriptInfo = new ScriptInfoSection();
                else
                    vScriptInfo = value;
            }
        }

		///<summary>The [Events] section of the file.</summary>
        public EventSection Events
        {
            get { return vEvents; }
            set
            {
                // Null is replaced by a section built with false, which the Clear(bool) docs
                // describe as holding a default entry.
                if (value == null)
                    vEvents = new EventSection(false);
                else
                    vEvents = value;
            }
        }

		///<summary>The [V4+ Styles] section of the file.</summary>
        public StyleSection Styles
        {
            get { return vStyles; }
            set
            {
                if (value == null)
                    vStyles = new StyleSection(false);
                else
                    vStyles = value;
            }
        }

		///<summary>The section(s) after the [V4+ Styles] section of the file.</summary>
        public Section[] KnownSections
        {
            get { return vKnownSections; }
            // Unlike the section properties, null is accepted here and stored as given.
            set { vKnownSections = value; }
        }

		///<summary>The section(s) after the [Events] section of the file.</summary>
        public UnknownSection[] UnknownSections
        {
            get { return vUnknownSections; }
            set { vUnknownSections = value; }
        }
		#endregion
	}
}
