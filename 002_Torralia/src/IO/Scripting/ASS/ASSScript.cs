/*
 * Reads an ASS subtitle file into section objects and writes them back out. Open sorts each line
 * by the bracketed header above it. The script info, style and event headers go to their own
 * fields. A header that a section plugin claims goes to a known section, created the first time
 * one of its lines is read. Any other header gets an unknown section that keeps its lines so Save
 * can write them out again. Save and ToString emit the three fixed sections first, then known and
 * unknown sections in the order they were added, skipping empty ones.
 */
namespace Torralia.IO.Scripting.ASS
{
    using Torralia.Plugins;
    using System;
    using System.IO;

    public class ASSScript : BaseScript, ICloneable
    {
        private EventSection vEvents;
        /// <summary>
        /// Sections supplied by plugins, found by their Name. The array grows one slot at a time
        /// through PArray and is kept non-null by Clear and the KnownSections setter.
        /// </summary>
        private Section[] vKnownSections;
        /// <summary>
        /// Header names as they appear between the brackets, compared case-sensitively by Open; the
        /// line "[V4+ Styles]" selects S_V4_STYLES.
        /// </summary>
        public const string S_EVENTS = "Events";
        public const string S_SCRIPT_INFO = "Script Info";
        public const string S_V4_STYLES = "V4+ Styles";
        private StyleSection vStyles;
        private ScriptInfoSection vScriptInfo;
        /// <summary>
        /// Sections whose header matched neither a fixed name nor any plugin; they are kept so
        /// their lines survive a save.
        /// </summary>
        private UnknownSection[] vUnknownSections;

        /// <summary>
        /// Reads the file at once, so a missing file makes the constructor throw.
        /// </summary>
        public ASSScript(string fileName) : base(fileName)
        {
            this.Clear();
            this.Open(fileName);
        }

        /// <summary>
        /// Starts an empty script whose FileName points to a default file on the user's desktop;
        /// nothing is read or written until Open or Save is called.
        /// </summary>
        public ASSScript() : base(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/New ASS Script.ass")
        {
            this.Clear();
        }

        /// <summary>
        /// Uses the same default name, but Clear(bool) passes the flag on to the style and event
        /// section constructors.
        /// </summary>
        public ASSScript(bool Empty) : base(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/New ASS Script.ass")
        {
            this.Clear(Empty);
        }

        /// <summary>
        /// Appends at the end, so the new section's index is the array's upper bound, which
        /// GetKnownSection relies on after adding a plugin section.
        /// </summary>
        public void AddKnownSection(Section knownSection)
        {
            PArray.IncrementArray<Section>(ref this.vKnownSections);
            this.vKnownSections[this.vKnownSections.GetUpperBound(0)] = knownSection;
        }

        /// <summary>
        /// Adds one section for every plugin whose SectionName equals name, so two matching plugins
        /// add two sections, whereas TryAddKnownSectionFromPlugin stops at the first. The plugin's
        /// Section value is stored as returned.
        /// </summary>
        public void AddKnownSectionFromPlugin(string name)
        {
            for (int i = 0; i <= PluginServices.SectionPlugins.GetUpperBound(0); i++)
            {
                if (name == PluginServices.SectionPlugins[i].Instance.SectionName)
                {
                    this.AddKnownSection(PluginServices.SectionPlugins[i].Instance.Section);
                }
            }
        }

        /// <summary>
        /// base.Clone copies fields member by member, so the clone would share this script's
        /// section objects and arrays. Each is replaced here with a clone, so edits to the copy's
        /// sections leave the original alone.
        /// </summary>
        public override object Clone()
        {
            ASSScript me = (ASSScript) base.Clone();
            me.vEvents = (EventSection) this.vEvents.Clone();
            me.vStyles = (StyleSection) this.vStyles.Clone();
            me.vScriptInfo = (ScriptInfoSection) this.vScriptInfo.Clone();
            // The fresh arrays go through the property setters, which store non-null values as
            // given; the loops below then fill them slot by slot.
            me.KnownSections = new Section[this.vKnownSections.Length];
            me.UnknownSections = new UnknownSection[this.vUnknownSections.Length];
            for (int i = 0; i <= this.vKnownSections.GetUpperBound(0); i++)
            {
                me.KnownSections[i] = (Section) this.vKnownSections[i].Clone();
            }
            for (int i = 0; i <= this.vUnknownSections.GetUpperBound(0); i++)
            {
                me.UnknownSections[i] = (UnknownSection) this.vUnknownSections[i].Clone();
            }
            return me;
        }

        public void Clear()
        {
            this.vKnownSections = new Section[0];
            this.vUnknownSections = new UnknownSection[0];
            this.vScriptInfo = new ScriptInfoSection();
            this.vStyles = new StyleSection();
            this.vEvents = new EventSection();
        }

        public void Clear(bool empty)
        {
            // Same as Clear() except that the flag reaches the style and event constructors;
            // script info is built the same way either way.
            this.vKnownSections = new Section[0];
            this.vUnknownSections = new UnknownSection[0];
            this.vScriptInfo = new ScriptInfoSection();
            this.vStyles = new StyleSection(empty);
            this.vEvents = new EventSection(empty);
        }

        /// <summary>
        /// Linear search that returns the first section with that Name, or -1; unlike
        /// GetKnownSection it never adds a section from a plugin.
        /// </summary>
        public int GetKnownSectionIndex(string name)
        {
            for (int i = 0; i <= this.vKnownSections.GetUpperBound(0); i++)
            {
                if (this.vKnownSections[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first unknown section with that Name, or -1; unlike GetUnknownSection it
        /// never creates one.
        /// </summary>
        public int GetUnknownSectionIndex(string name)
        {
            if (this.vUnknownSections.Length != 0)
            {
                for (int i = 0; i <= this.vUnknownSections.GetUpperBound(0); i++)
                {
                    if (this.vUnknownSections[i].Name == name)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public void Open(string fileName)
        {
            // A missing file throws before any section is changed.
            if (!File.Exists(fileName))
            {
                throw new Exception("File not found!");
            }
            // Plugin and unknown sections are dropped as well, so they come back only if the file
            // carries their headers.
            this.Clear();
            // True lets the reader detect a byte order mark on its first read; CurrentEncoding is
            // read after the reads so Save writes the file back in the same encoding.
            StreamReader reader = new StreamReader(fileName, true);
            string line = string.Empty;
            string currentSection = string.Empty;
            // Blank lines are counted rather than passed on at once. They are replayed as empty
            // ReadSection calls only when a content line follows in the same section, and the
            // count resets on every non-blank line, headers included. So blank lines just before a
            // header, and those at the end of the file, are lost.
            int emptyLines = 0;
            while (reader.Peek() > -1)
            {
                // Trimming lets an indented header still be recognised and makes a whitespace-only
                // line count as blank.
                line = reader.ReadLine().Trim();
                if (line == string.Empty)
                {
                    emptyLines++;
                }
                else
                {
                    // A header is any trimmed line that starts with [ and ends with ]; its inner
                    // text becomes the current section, so "[Events]" gives "Events".
                    if ((PString.SafeSubstring(line, 0, 1) == "[") && (PString.SafeSubstring(line, line.Length - 1, 1) == "]"))
                    {
                        currentSection = PString.SafeSubstring(line, 1, line.Length - 2);
                    }
                    else if (currentSection != string.Empty)
                    {
                        if (currentSection == S_SCRIPT_INFO)
                        {
                            for (int i = 1; i <= emptyLines; i++)
                            {
                                this.vScriptInfo.ReadSection("");
                            }
                            this.vScriptInfo.ReadSection(line);
                        }
                        else if (currentSection == S_V4_STYLES)
                        {
                            for (int i = 1; i <= emptyLines; i++)
                            {
                                this.vStyles.ReadSection("");
                            }
                            this.vStyles.ReadSection(line);
                        }
                        else if (currentSection == S_EVENTS)
                        {
                            for (int i = 1; i <= emptyLines; i++)
                            {
                                this.vEvents.ReadSection("");
                            }
                            this.vEvents.ReadSection(line);
                        }
                        else
                        {
                            // GetKnownSection may create the plugin section on the first content
                            // line under its header, so later lines find it by name.
                            int sectionIndex = this.GetKnownSection(currentSection);
                            if (sectionIndex != -1)
                            {
                                for (int i = 1; i <= emptyLines; i++)
                                {
                                    this.vKnownSections[sectionIndex].ReadSection("");
                                }
                                this.vKnownSections[sectionIndex].ReadSection(line);
                            }
                            else
                            {
                                // GetUnknownSection creates the section when the name is new, so
                                // the index always points at a section.
                                sectionIndex = this.GetUnknownSection(currentSection);
                                for (int i = 1; i <= emptyLines; i++)
                                {
                                    this.vUnknownSections[sectionIndex].ReadSection("");
                                }
                                this.vUnknownSections[sectionIndex].ReadSection(line);
                            }
                        }
                    }
                    emptyLines = 0;
                }
            }
            this.ScriptEncoding = reader.CurrentEncoding;
            reader.Close();
            // A style or event section that is still Empty after reading gets one Add call.
            if (this.vStyles.Empty())
            {
                this.vStyles.Add();
            }
            if (this.vEvents.Empty())
            {
                this.vEvents.Add();
            }
        }

        public void RemoveKnownSection(int index)
        {
            PArray.RemoveItem<Section>(ref this.vKnownSections, index);
        }

        /// <summary>
        /// GetKnownSectionIndex gives -1 when no known section has the name, and that value is
        /// passed on to PArray.RemoveItem as is.
        /// </summary>
        public void RemoveKnownSection(string name)
        {
            PArray.RemoveItem<Section>(ref this.vKnownSections, this.GetKnownSectionIndex(name));
        }

        public override void Save(string fileName)
        {
            // Missing directories are created first because StreamWriter does not create them; a
            // bare file name gives an empty directory, the current one.
            string dir = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Append is false, so an existing file is overwritten, in the encoding Open detected
            // or the one set on ScriptEncoding.
            StreamWriter writer = new StreamWriter(fileName, false, this.ScriptEncoding);
            // The fixed sections are always written, in the order script info, styles, events,
            // with a blank line between them. Extra sections follow only when not Empty, each
            // after a blank line, with known ones before unknown ones.
            this.vScriptInfo.WriteSection(writer);
            writer.WriteLine();
            this.vStyles.WriteSection(writer);
            writer.WriteLine();
            this.vEvents.WriteSection(writer);
            for (int i = 0; i <= this.vKnownSections.GetUpperBound(0); i++)
            {
                if (!this.vKnownSections[i].Empty())
                {
                    writer.WriteLine();
                    this.vKnownSections[i].WriteSection(writer);
                }
            }
            for (int i = 0; i <= this.vUnknownSections.GetUpperBound(0); i++)
            {
                if (!this.vUnknownSections[i].Empty())
                {
                    writer.WriteLine();
                    this.vUnknownSections[i].WriteSection(writer);
                }
            }
            writer.Close();
        }

        /// <summary>
        /// Uses the same order and the same Empty filter as Save, but joins sections with single
        /// Environment.NewLine strings and writes nothing to disk.
        /// </summary>
        public override string ToString()
        {
            string output = this.vScriptInfo.ToString() + Environment.NewLine + this.vStyles.ToString() + Environment.NewLine + this.vEvents.ToString();
            for (int i = 0; i <= this.vKnownSections.GetUpperBound(0); i++)
            {
                if (!this.vKnownSections[i].Empty())
                {
                    output = output + Environment.NewLine + this.vKnownSections[i].ToString();
                }
            }
            for (int i = 0; i <= this.vUnknownSections.GetUpperBound(0); i++)
            {
                if (!this.vUnknownSections[i].Empty())
                {
                    output = output + Environment.NewLine + this.vUnknownSections[i].ToString();
                }
            }
            return output;
        }

        /// <summary>
        /// Adds the section of the first plugin whose SectionName equals name and reports true.
        /// False means no plugin matched, including when no plugins are loaded.
        /// </summary>
        public bool TryAddKnownSectionFromPlugin(string name)
        {
            if (PluginServices.SectionPlugins.Length != 0)
            {
                for (int i = 0; i <= PluginServices.SectionPlugins.GetUpperBound(0); i++)
                {
                    if (name == PluginServices.SectionPlugins[i].Instance.SectionName)
                    {
                        this.AddKnownSection(PluginServices.SectionPlugins[i].Instance.Section);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Find-or-load lookup used by Open. It looks for an existing known section by Name first,
        /// then for a plugin. A newly added plugin section sits at the upper bound because
        /// AddKnownSection appends. It returns -1 only when neither exists, which sends Open on to
        /// the unknown sections.
        /// </summary>
        private int GetKnownSection(string name)
        {
            if (this.vKnownSections.Length != 0)
            {
                for (int i = 0; i <= this.vKnownSections.GetUpperBound(0); i++)
                {
                    if (this.vKnownSections[i].Name == name)
                    {
                        return i;
                    }
                }
            }
            if (this.TryAddKnownSectionFromPlugin(name))
            {
                return this.vKnownSections.GetUpperBound(0);
            }
            return -1;
        }

        /// <summary>
        /// Find-or-create: returns the index of the unknown section with this name and appends a
        /// new UnknownSection when none matches, so the result is never -1.
        /// </summary>
        private int GetUnknownSection(string name)
        {
            for (int i = 0; i <= this.vUnknownSections.GetUpperBound(0); i++)
            {
                if (this.vUnknownSections[i].Name == name)
                {
                    return i;
                }
            }
            PArray.IncrementArray<UnknownSection>(ref this.vUnknownSections);
            this.vUnknownSections[this.vUnknownSections.GetUpperBound(0)] = new UnknownSection(name);
            return this.vUnknownSections.GetUpperBound(0);
        }

        /// <summary>
        /// The setters below turn null into fresh objects, so the section fields and arrays are
        /// never null. The getters hand out the live objects and arrays, so changes made through
        /// them change this script.
        /// </summary>
        public EventSection Events
        {
            get
            {
                return this.vEvents;
            }
            set
            {
                if (value == null)
                {
                    this.vEvents = new EventSection(true);
                }
                else
                {
                    this.vEvents = value;
                }
            }
        }

        public Section[] KnownSections
        {
            get
            {
                return this.vKnownSections;
            }
            set
            {
                if (value == null)
                {
                    this.vKnownSections = new Section[0];
                }
                else
                {
                    this.vKnownSections = value;
                }
            }
        }

        public StyleSection Styles
        {
            get
            {
                return this.vStyles;
            }
            set
            {
                if (value == null)
                {
                    this.vStyles = new StyleSection(true);
                }
                else
                {
                    this.vStyles = value;
                }
            }
        }

        public ScriptInfoSection ScriptInfo
        {
            get
            {
                return this.vScriptInfo;
            }
            set
            {
                if (value == null)
                {
                    this.vScriptInfo = new ScriptInfoSection();
                }
                else
                {
                    this.vScriptInfo = value;
                }
            }
        }

        public UnknownSection[] UnknownSections
        {
            get
            {
                return this.vUnknownSections;
            }
            set
            {
                if (value == null)
                {
                    this.vUnknownSections = new UnknownSection[0];
                }
                else
                {
                    this.vUnknownSections = value;
                }
            }
        }
    }
}
