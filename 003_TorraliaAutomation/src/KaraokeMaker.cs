/*
 * Generates karaoke subtitle events from the dialogue lines of a timed script by running a small
 * template language over each line. RunScript checks that brackets balance, parses the script text
 * into Template, Variable, Array and Event definitions plus a Run block, resets the position
 * counters, and copies the source script info and styles into a new script. Start then visits the
 * dialogue lines in order: it parses each into a KaraokeLine and evaluates the Run block's
 * conditions and member calls against it. An Event call picks a Template, sets times and style,
 * and expands the template text per line, per syllable or per character through ReadTags, adding
 * the results to the new script. ReadTags and the tag methods read shared static state (current
 * line, syllable and character counters, and the working KaraokeLine and Event), which the
 * expansion loops update before each expansion. Timings and both progress setters are used by
 * RunScript's steps, so they are assigned before it runs.
 */
using System;
using System.Threading;
using Torralia.IO.Scripting;
using Torralia.IO.Scripting.ASS;
using KaraokeLine = Torralia.IO.Scripting.ASS.Karaoke.KaraokeLine;

namespace Torralia.Automation
{
    /// <summary>
    /// All parse results, counters and working copies are static fields shared by every caller;
    /// each RunScript call replaces the definitions and counters it uses.
    /// </summary>
    public static class KaraokeMaker
    {
        /// <summary>
        /// One parsed Template block: a name, the Start, LineTemplate, Pause and End texts that
        /// ProcessEventTemplate expands through ReadTags, and a LineMode that ProcessEventTemplate
        /// reads as one event per line (0), one per syllable (1) or one per character (2).
        /// </summary>
        private class Template
        {
            private string vName;
            private string vTemplate;
            private string vStart, vEnd, vPause;
            private int vLineMode;
            /// <summary>
            /// Fields[0] is the block name and later entries are key=value pairs. Unknown keys are
            /// ignored here, while Event's constructor throws on them. Defaults are line template
            /// "[s]" (the current syllable), empty start, end and pause, and line mode 0. Because
            /// the loop assigns in order, a repeated key keeps its last value.
            /// </summary>
            public Template(string[] Fields)
            {
                vName = Fields[0];
                vTemplate = "[s]";
                vStart = "";
                vEnd = "";
                vPause = "";
                vLineMode = 0;
                for (int i = 1; i <= Fields.GetUpperBound(0); i++)
                {
                    // The value is everything after the key with no trimming, so "template=[k][s]"
                    // stores "[k][s]".
                    if (Fields[i].SafeSubstring(0, 9) == "template=") vTemplate = Fields[i].Substring(9);
                    else if (Fields[i].SafeSubstring(0, 6) == "start=") vStart = Fields[i].Substring(6);
                    else if (Fields[i].SafeSubstring(0, 4) == "end=") vEnd = Fields[i].Substring(4);
                    else if (Fields[i].SafeSubstring(0, 9) == "linemode=")
                    {
                        // Either the word or its digit selects the mode; any other value leaves
                        // the mode as it was, with no error.
                        string temp = Fields[i].Substring(9);
                        if (temp == "sl" || temp == "0") vLineMode = 0;
                        else if (temp == "lps" || temp == "1") vLineMode = 1;
                        else if (temp == "lpc" || temp == "2") vLineMode = 2;
                    }
                    else if (Fields[i].SafeSubstring(0, 6) == "pause=") vPause = Fields[i].Substring(6);
                }
            }
            /// <summary>
            /// Builds a template from explicit parts without applying any defaults.
            /// </summary>
            public Template(string Name, string Template, string Start, string End, string Pause, int LineMode)
            {
                vName = Name;
                vTemplate = Template;
                vStart = Start;
                vEnd = End;
                vPause = Pause;
                vLineMode = LineMode;
            }
            public string Name { get { return vName; } set { vName = value; } }
            public string LineTemplate { get { return vTemplate; } set { vTemplate = value; } }
            public string Start { get { return vStart; } set { vStart = value; } }
            public string End { get { return vEnd; } set { vEnd = value; } }
            public string Pause { get { return vPause; } set { vPause = value; } }
            public int LineMode { get { return vLineMode; } set { vLineMode = value; } }
        }

        /// <summary>
        /// A named script variable whose Value can be recomputed from Template through ReadTags.
        /// AutoRefresh tells IsTag what a plain [name] read does: 0 returns the stored value, 1
        /// refreshes first, 2 returns the value and then refreshes.
        /// </summary>
        private class Variable
        {
            private string vName;
            private string vTemplate;
            private string vStartValue;
            private int vAutoRefresh;
            private string vCValue;
            private bool vRefreshing;
            /// <summary>
            /// Defaults make a counter: the template reads the variable itself through the
            /// arithmetic tag and adds one, the start value is "0", and refresh happens after a
            /// read. Traced with these defaults, reads of [n] give 0, then 1, then 2, because each
            /// read appends the current value and then stores "&lt;[n]+1&gt;" evaluated, where the
            /// inner [n] returns the value without a second refresh.
            /// </summary>
            public Variable(string[] Fields)
            {
                vName = Fields[0];
                // The name is built into the default template, so the self-reference in the
                // counter default follows the block's own name.
                vTemplate = "<[" + vName + "]+1>";
                vStartValue = "0";
                vAutoRefresh = 2;
                for (int i = 1; i <= Fields.GetUpperBound(0); i++)
                {
                    if (Fields[i].SafeSubstring(0, 9) == "template=") vTemplate = Fields[i].Substring(9);
                    else if (Fields[i].SafeSubstring(0, 11) == "startvalue=") vStartValue = Fields[i].Substring(11);
                    else if (Fields[i].SafeSubstring(0, 8) == "refresh=")
                    {
                        // Either the word or the digit selects the refresh mode; an unrecognised
                        // value keeps the default of 2.
                        string temp = Fields[i].Substring(8);
                        if (temp == "no" || temp == "0") vAutoRefresh = 0;
                        else if (temp == "before" || temp == "1") vAutoRefresh = 1;
                        else if (temp == "after" || temp == "2") vAutoRefresh = 2;
                    }
                }
                // The current value starts at the start value parsed above, so a Reset and a
                // freshly parsed variable read the same.
                vCValue = StartValue;
            }
            /// <summary>
            /// Used by the for tag to make its loop variable. vAutoRefresh is not set here and
            /// stays at the int default of 0, so plain reads inside the loop body return the stored
            /// value and do not change it.
            /// </summary>
            public Variable(string Name, string Template, string StartValue)
            {
                vName = Name;
                vTemplate = Template;
                vStartValue = StartValue;
                vCValue = StartValue;
            }
            public string Name { get { return vName; } set { vName = value; } }
            public string Template { get { return vTemplate; } set { vTemplate = value; } }
            public string StartValue { get { return vStartValue; } set { vStartValue = value; } }
            public int AutoRefresh { get { return vAutoRefresh; } set { vAutoRefresh = value; } }
            public string Value { get { return vCValue; } set { vCValue = value; } }
            /// <summary>
            /// Returns the value to StartValue without evaluating it; the start text is stored as
            /// written.
            /// </summary>
            public void Reset() { vCValue = StartValue; }
            /// <summary>
            /// ReadTags runs in the context of whatever line and syllable is current, so the
            /// refreshed value depends on when this is called. A read of the variable inside its
            /// own template gives the current value and does not refresh it again.
            /// </summary>
            public void RefreshValue()
            {
                if (vRefreshing) return;
                vRefreshing = true;
                // The finally block clears the re-entry flag even when ReadTags throws, so an
                // error during one refresh does not stop later refreshes.
                try { vCValue = ReadTags(vTemplate); }
                finally { vRefreshing = false; }
            }
        }

        /// <summary>
        /// A named, growable list of strings. Slots that have never been given a value hold the
        /// marker "%NULL%" and are filled from Template through ReadTags the first time they are
        /// read.
        /// </summary>
        private class Array
        {
            private string vName;
            private string vTemplate;
            private string[] vValue;
            /// <summary>
            /// Only the template= key is read here; other keys are ignored. The default template
            /// "0" makes an unset slot read as "0".
            /// </summary>
            public Array(string[] Fields)
            {
                vName = Fields[0];
                vTemplate = "0";
                vValue = new string[0];
                for (int i = 1; i <= Fields.GetUpperBound(0); i++)
                {
                    if (Fields[i].SafeSubstring(0, 9) == "template=") vTemplate = Fields[i].Substring(9);
                }
            }
            public Array(string Name, string Template)
            {
                vName = Name;
                vTemplate = Template;
                vValue = new string[0];
            }
            public string Name { get { return vName; } set { vName = value; } }
            public string Template { get { return vTemplate; } set { vTemplate = value; } }
            public string[] Value { get { return vValue; } set { vValue = value; } }
            /// <summary>
            /// Reading past the end grows the list to index + 1 and marks the new slots, then a
            /// marked slot is evaluated once from the template and cached. Example: with 2 entries
            /// and index 4, i is 2, the list grows to 5, slots 2, 3 and 4 are marked, and only slot
            /// 4 is evaluated now; slots 2 and 3 stay marked until read.
            /// </summary>
            public string GetValue(int index)
            {
                if (vValue.Length == 0 || vValue.Length <= index)
                {
                    int i = index - vValue.Length;
                    PArray.ResizeArrayTo(ref vValue, index + 1);
                    // The loop starts i slots before the last index and runs through it, which
                    // covers exactly the slots added by the resize.
                    for (int j = vValue.GetUpperBound(0) - i; j <= vValue.GetUpperBound(0); j++) vValue[j] = "%NULL%";
                }
                // Evaluation happens at first read, in the context of whatever line and syllable
                // are current then, and the result is kept for later reads of the same slot.
                if (vValue[index] == "%NULL%")
                    vValue[index] = ReadTags(vTemplate);
                return vValue[index];
            }
            /// <summary>
            /// Unlike GetValue, gap slots created by writing past the end are evaluated from the
            /// template at once instead of being marked. Example: with 2 entries, setting index 4
            /// grows the list to 5, fills slots 2 and 3 from the template, and stores s in slot 4.
            /// </summary>
            public void SetValue(string s, int index)
            {
                if (vValue.Length == 0 || vValue.Length <= index)
                {
                    int i = index - vValue.Length;
                    PArray.ResizeArrayTo(ref vValue, index + 1);
                    // The loop stops before the last index because that slot is given s on the
                    // next line.
                    for (int j = vValue.GetUpperBound(0) - i; j < vValue.GetUpperBound(0); j++) vValue[j] = ReadTags(vTemplate);
                    vValue[vValue.GetUpperBound(0)] = s;
                }
                else vValue[index] = s;
            }
            /// <summary>
            /// Appends one slot at the end; Mode uses this to rebuild an array from its results.
            /// </summary>
            public void AddValue(string s)
            {
                PArray.IncrementArray(ref vValue);
                vValue[vValue.GetUpperBound(0)] = s;
            }
            /// <summary>
            /// Drops all values; the template is kept, so later reads evaluate it again.
            /// </summary>
            public void Reset()
            {
                vValue = new string[0];
            }
        }

        /// <summary>
        /// One parsed Event block. Start and End are evaluated to integer times, Style replaces the
        /// line's style unless it is "[d]", a Template other than "[s]" asks ProcessEventTemplate
        /// to re-time the line with AutoKaraTime, and bit 0 of Flag turns on the lead-in
        /// adjustment.
        /// </summary>
        private class Event
        {
            private string vName;
            private string vTemplate;
            private string vStart, vEnd, vStyle;
            private int vFlag;
            /// <summary>
            /// Unlike Template and Variable, an unknown key throws InvalidProperty. Defaults are
            /// template "[s]", start "[start]" and end "[end]" (the source line's own times through
            /// the start and end tags), style "[d]", and flag 1.
            /// </summary>
            public Event(string[] Fields)
            {
                vName = Fields[0];
                vTemplate = "[s]";
                vStart = "[start]";
                vEnd = "[end]";
                vStyle = "[d]";
                // Flag 1 by default means the lead-in adjustment in ProcessEventTemplate is on
                // unless the block sets flags to something else.
                vFlag = 1;
                for (int i = 1; i <= Fields.GetUpperBound(0); i++)
                {
                    if (Fields[i].SafeSubstring(0, 9) == "template=") vTemplate = Fields[i].Substring(9);
                    else if (Fields[i].SafeSubstring(0, 6) == "start=") vStart = Fields[i].Substring(6);
                    else if (Fields[i].SafeSubstring(0, 4) == "end=") vEnd = Fields[i].Substring(4);
                    else if (Fields[i].SafeSubstring(0, 6) == "style=") vStyle = Fields[i].Substring(6);
                    else if (Fields[i].SafeSubstring(0, 6) == "flags=")
                    {
                        // "1" or "adjust" turns the flag on; any other value, including an empty
                        // one, turns it off.
                        string temp = Fields[i].Substring(6);
                        if (temp == "1" || temp == "adjust") vFlag = 1;
                        else vFlag = 0;
                    }
                    else throw new km3Exception(vName, Fields[i], "Event(string[] Fields)", Errors.InvalidProperty);
                }
            }
            /// <summary>
            /// Builds an event from explicit parts with no defaults.
            /// </summary>
            public Event(string Name, string Template, string Start, string End, string Style, int Flag)
            {
                vName = Name;
                vTemplate = Template;
                vStart = Start;
                vEnd = End;
                vStyle = Style;
                vFlag = Flag;
            }
            public string Name { get { return vName; } set { vName = value; } }
            public string Template { get { return vTemplate; } set { vTemplate = value; } }
            public string Start { get { return vStart; } set { vStart = value; } }
            public string End { get { return vEnd; } set { vEnd = value; } }
            public string Style { get { return vStyle; } set { vStyle = value; } }
            public int Flag { get { return vFlag; } set { vFlag = value; } }
        }

        /// <summary>
        /// Definitions from the last ParseScript, kept in script order. Member calls match the
        /// first exact name, while tag reads use FindVariableIndex and FindArrayIndex, which pick
        /// the longest matching name.
        /// </summary>
        private static Template[] vTemplates;
        private static Variable[] vVariables;
        private static Array[] vArrays;
        private static Event[] vEvents;

        /// <summary>
        /// The Run block split on '}' into statements and if/else entries; ProcessConditionSet
        /// walks it once per dialogue line.
        /// </summary>
        private static string[] vConditionSet;

        /// <summary>
        /// cLine is the index of the dialogue line being processed. cSyllable counts syllables that
        /// are not pauses, and cSyllablePause is the index into Timings including pauses.
        /// ProcessEventTemplate sets the syllable counters to -1 before each template run, so the
        /// first syllable reads as 0.
        /// </summary>
        private static int cLine, cSyllable, cSyllablePause;
        /// <summary>
        /// cCharacter and cCharacterSpace count characters before the current position, without and
        /// with whitespace. The S variants are offsets inside a syllable that PerCharacterSyllable
        /// sets while it expands per-character text and puts back to 0 afterwards; CurrentCharacter
        /// adds the two together.
        /// </summary>
        private static int cCharacter, cCharacterSpace, cCharacterS, cCharacterSpaceS;
        /// <summary>
        /// cTemplate is the index of the template being expanded, read by the syllable tags to
        /// check its LineMode; cPause counts pauses met in the current template run.
        /// </summary>
        private static int cTemplate, cPause;
        /// <summary>
        /// Position inside the current syllable, counting only non-whitespace characters
        /// (cCharacterIndex) or all characters (cCharacterIndexSpace).
        /// </summary>
        private static int cCharacterIndex, cCharacterIndexSpace;

        /// <summary>
        /// Works on a clone of the given script and removes all but Dialogue events from it, so
        /// Events indices match the lines that Start walks and that the start, end and style tags
        /// read by cLine.
        /// </summary>
        public static Script Timings { set { vOldScript = (Script)value.Clone(); vOldScript.Events.RemoveEventsOfAllButType(EventType.Dialogue); } }
        /// <summary>
        /// Returns the script built by the last RunScript, including whatever was added before an
        /// error; it is null before the first run.
        /// </summary>
        public static Script KM3Karaoke { get { return vNewScript; } }
        /// <summary>
        /// Start calls this with the last line index before processing, and the value setter with
        /// each line index as it starts.
        /// </summary>
        public static SetValue SetProgressMax { set { vSetProgressMax = value; } }
        public static SetValue SetProgressValue { set { vSetProgressValue = value; } }
        /// <summary>
        /// Controls whether Organize passes generated dialogue to Tags.Organize.
        /// </summary>
        public static bool OrganizeTags { set { vOrganizeTags = value; } }

        private static Script vOldScript = null;
        private static Script vNewScript = null;

        /// <summary>
        /// One parsed KaraokeLine per source dialogue line, built in Start; ProcessMembers clones
        /// the current one before each member so that edits made while expanding one member do not
        /// reach the next.
        /// </summary>
        private static KaraokeLine[] vKaraLines;

        /// <summary>
        /// Working copies of the current line and event; tag methods read their timings, times and
        /// style, and ProcessEventTemplate changes them before adding the event.
        /// </summary>
        private static KaraokeLine cKaraLine;
        private static Torralia.IO.Scripting.ASS.Event cEvent;

        /// <summary>
        /// Tag table built by SetUpTags. ReadTags uses entry 0 for brackets that name no tag and
        /// entry 1 for angle-bracket arithmetic; error reports and some tag methods refer to
        /// entries by index.
        /// </summary>
        internal static Tag[] Tags;
        private static SkipString aSkip;    // SkipString for arguments
        private static SkipString rwSkip;   // SkipString for RemoveWhiteSpace

        /// <summary>
        /// Order matters: SplitLogicalString, CheckStatement and For refer to these by index (0
        /// "&lt;=", 1 "&lt;", 2 "&gt;=", 3 "&gt;", 4 "!=", 5 "==").
        /// </summary>
        private static string[] LogicalOperators = new string[] { "<=", "<", ">=", ">", "!=", "==" };
        /// <summary>
        /// Step operators for the for tag; "++" and "--" are mapped onto entries 0 and 1 with a
        /// step of 1.
        /// </summary>
        private static string[] ArithmeticOperators = new string[] { "+=", "-=", "*=", "/=" };
        private static SetValue vSetProgressMax;
        private static SetValue vSetProgressValue;

        /// <summary>
        /// Tag organising is on unless a caller turns it off through OrganizeTags.
        /// </summary>
        private static bool vOrganizeTags = true;

        /// <summary>
        /// Runs once before the class is first used; it builds the tag table and the two shared
        /// skip sets, and SetUpAutomation resets aSkip at the start of each run.
        /// </summary>
        static KaraokeMaker()
        {
            SetUpTags();
            // aSkip is the skip set passed to SplitString for tag arguments and member names, so
            // that separators inside [..], {..}, (..) or quotes do not split the text.
            aSkip = new SkipString("[", "]");
            aSkip.Add("{", "}");
            aSkip.Add("(", ")", 1);
            aSkip.Add("\"", "\"", 2);
            aSkip.AddIgnore("\\\"");
            // rwSkip is used when stripping whitespace from the script and from for headers; it
            // keeps quoted text and the two words of "else if" intact, which the if tag compares
            // as "else if".
            rwSkip = new SkipString("\"", "\"", 2, true);
            rwSkip.AddIgnore("\\\"");
            rwSkip.AddIgnore("else if");
            rwSkip.Add("(", ")", 1);
        }

        /// <summary>
        /// Registers the Karaoke Maker 3 tags.
        /// </summary>
        private static void SetUpTags()
        {
            // Entries 0 and 1 are the fallback and arithmetic handlers; named tags are matched by
            // FindTagIndex, which picks the longest name that matches, so names that begin with
            // another name, such as s, sc, sin and sleft, resolve to the longer tag. Entries are
            // referred to by index elsewhere, so their positions are fixed.
            Tags = new Tag[56];
            Tags[0] = new Tag("%INT%", TagType.Integer, TagMethods.SyllableTimeOffset);
            Tags[1] = new Tag("%MATH%", TagType.Integer, TagMethods.Arithmetic);
            Tags[2] = new Tag("!", TagType.Integer, TagMethods.Factorial);
            Tags[3] = new Tag("cos", TagType.Decimal, TagMethods.Cosine);
            Tags[4] = new Tag("cc", TagType.Integer, TagMethods.CharacterCount);
            Tags[5] = new Tag("cr", TagType.Integer, TagMethods.ChooseRandom);
            Tags[6] = new Tag("cs", TagType.Integer, TagMethods.ChooseSelect);
            Tags[7] = new Tag("end", TagType.Integer, TagMethods.End);
            Tags[8] = new Tag("dec", TagType.Integer, TagMethods.ToDec);
            Tags[9] = new Tag("round", TagType.Decimal, TagMethods.Round);
            Tags[10] = new Tag("for", TagType.None, TagMethods.For);
            Tags[11] = new Tag("hex", TagType.String, TagMethods.ToHex);
            Tags[12] = new Tag("hs", TagType.String, TagMethods.HexSequence);
            Tags[13] = new Tag("isin", TagType.Boolean, TagMethods.IsIn);
            Tags[14] = new Tag("if", TagType.None, TagMethods.If);
            Tags[15] = new Tag("substr", TagType.String, TagMethods.SubString);
            Tags[16] = new Tag("len", TagType.Integer, TagMethods.Length);
            Tags[17] = new Tag("log", TagType.Decimal, TagMethods.Logarithm);
            Tags[18] = new Tag("ln", TagType.Decimal, TagMethods.NaturalLog);
            Tags[19] = new Tag("median", TagType.Decimal, TagMethods.Median);
            Tags[20] = new Tag("mean", TagType.Decimal, TagMethods.Mean);
            Tags[21] = new Tag("mode", TagType.Decimal, TagMethods.Mode);
            Tags[22] = new Tag("max", TagType.Decimal, TagMethods.Max);
            Tags[23] = new Tag("min", TagType.Decimal, TagMethods.Min);
            Tags[24] = new Tag("ns", TagType.Integer, TagMethods.SyllableDuration);
            Tags[25] = new Tag("pow", TagType.Decimal, TagMethods.Power);
            Tags[26] = new Tag("sqrt", TagType.Decimal, TagMethods.SquareRoot);
            Tags[27] = new Tag("r", TagType.Integer, TagMethods.Random);
            Tags[28] = new Tag("k", TagType.String, TagMethods.KTag);
            Tags[29] = new Tag("style", TagType.String, TagMethods.Style);
            Tags[30] = new Tag("sin", TagType.Decimal, TagMethods.Sine);
            Tags[31] = new Tag("sleft", TagType.String, TagMethods.SyllableLeft);
            Tags[32] = new Tag("sright", TagType.String, TagMethods.SyllableRight);
            Tags[33] = new Tag("sc", TagType.Integer, TagMethods.SyllableCount);
            Tags[34] = new Tag("s", TagType.String, TagMethods.Syllable);
            Tags[35] = new Tag("tan", TagType.Decimal, TagMethods.Tan);
            Tags[36] = new Tag("t", TagType.Integer, TagMethods.Time);
            Tags[37] = new Tag("hcs", TagType.Integer, TagMethods.HexColourSequence);
            Tags[38] = new Tag("cchar", TagType.Integer, TagMethods.CurrentCharacter);
            Tags[39] = new Tag("cline", TagType.Integer, TagMethods.CurrentLine);
            Tags[40] = new Tag("csyll", TagType.Integer, TagMethods.CurrentSyllable);
            Tags[41] = new Tag("nc", TagType.String, TagMethods.CharacterDuration);
            Tags[42] = new Tag("syl", TagType.String, TagMethods.SyllableNoSpace);
            Tags[43] = new Tag("spc", TagType.String, TagMethods.SyllableSpace);
            Tags[44] = new Tag("at", TagType.String, TagMethods.AllTimes);
            Tags[45] = new Tag("%", TagType.Decimal, TagMethods.Mod);
            Tags[46] = new Tag("kleft", TagType.String, TagMethods.KTagLeft);
            Tags[47] = new Tag("kright", TagType.String, TagMethods.KTagRight);
            Tags[48] = new Tag("start", TagType.Integer, TagMethods.Start);
            Tags[49] = new Tag("floor", TagType.Decimal, TagMethods.Floor);
            Tags[50] = new Tag("ceiling", TagType.Decimal, TagMethods.Ceiling);
            Tags[51] = new Tag("cindex", TagType.Integer, TagMethods.CurrentCharacterIndex);
            Tags[52] = new Tag("rt", TagType.String, TagMethods.RemoveTags);
            Tags[53] = new Tag("pflag", TagType.String, TagMethods.TorraliaFlag);
            Tags[54] = new Tag("colour", TagType.String, TagMethods.Colour);
            Tags[55] = new Tag("alpha", TagType.String, TagMethods.Alpha);
        }

        /// <summary>
        /// Runs a Karaoke Maker 3 script.
        /// </summary>
        /// <param name="Script">The text of a Karaoke Maker 3 script</param>
        public static bool RunScript(string Script)
        {
            try
            {
                // The balance check runs before parsing so that an unclosed bracket is reported as
                // a parse error naming the expected closer.
                CheckScriptForErrors(Script);

                ParseScript(Script);

                // SetUpAutomation resets counters only; the definitions parsed above stay in
                // place.
                SetUpAutomation();

                // The output starts with copies of the source script info and styles and no
                // events; events are added as templates expand.
                vNewScript = new Script();
                vNewScript.ScriptInfo = (ScriptInfoSection)vOldScript.ScriptInfo.Clone();
                vNewScript.Styles = (StyleSection)vOldScript.Styles.Clone();

                Start();
                return true;
            }
            catch (Exception e)
            {
                // A ThreadAbortException returns false without a dialog. Other exceptions are
                // shown in an ErrorDialog, with non-km3 exceptions wrapped as UnknownError
                // carrying their message.
                if (e is System.Threading.ThreadAbortException)
                {
                    return false;
                }
                // Errors raised by the script itself arrive as km3Exception and are shown as
                // thrown.
                if (e is km3Exception)
                {
                    ErrorDialog Error = new ErrorDialog((km3Exception)e);
                    Error.ShowDialog();
                }
                else
                {
                    km3Exception ex = new km3Exception("Karaoke Maker 3", e.Message, "RunScript()", Errors.UnknownError);
                    ErrorDialog Error = new ErrorDialog(ex);
                    Error.ShowDialog();
                }
                return false;
            }
        }

        /// <summary>
        /// Checks the script for general automation errors.
        /// </summary>
        /// <param name="Script">The text of a Karaoke Maker 3 script</param>
        private static void CheckScriptForErrors(string Script)
        {
            // The skip set tracks [], {}, () and quotes, with escaped quotes ignored, so nesting
            // inside strings does not count.
            SkipString Skip = new SkipString("[", "]");
            Skip.Add("{", "}");
            Skip.Add("(", ")");
            Skip.Add("\"", "\"", 1);
            Skip.AddIgnore("\\\"");

            // Every character is passed through CheckSkip to update the nesting level.
            for (int i = 0; i < Script.Length; i++) Skip.CheckSkip(Script, i);
            // A nonzero level at the end means a pair is still open; the error names the closing
            // text of the pair that is still current.
            if (Skip.SkipLevel != 0) throw new km3Exception("Karaoke Maker 3", "Parse Error", "CheckScriptForErrors(string Script)", Errors.Expected(Skip.CurrentSkip.End));
        }

        /// <summary>
        /// Sets up Karaoke Maker 3 automation.
        /// </summary>
        private static void SetUpAutomation()
        {
            // Resets per-run state before Start. cCharacter and cCharacterSpace are assigned twice
            // below; the later 0 values are the ones in effect.
            aSkip.Reset();
            cKaraLine = null;
            cLine = -1;
            cSyllable = -1;
            cSyllablePause = -1;
            cCharacter = -1;
            cCharacterSpace = -1;
            cCharacter = 0;
            cCharacterSpace = 0;
            cCharacterIndex = 0;
            cCharacterIndexSpace = 0;
            cPause = 0;
            cTemplate = -1;

            // The rt tag sets this flag around one expansion and clears it afterwards; resetting
            // it here keeps a run from starting with it set by an earlier run that stopped in
            // between.
            TagMethods.SpecialRemoveTags = false;
        }

        /// <summary>
        /// Splits the script into blocks ending in '}' and builds a definition for each by its
        /// leading keyword: Template, Variable, Array, Event, or Run{. Blocks with any other start
        /// are ignored. Each call starts from empty definition lists.
        /// </summary>
        private static void ParseScript(string Script)
        {
            vTemplates = new Template[0];
            vVariables = new Variable[0];
            vEvents = new Event[0];
            vArrays = new Array[0];
            vConditionSet = new string[0];

            // Whitespace is removed outside quotes first, so keywords match at index 0 and "Run{"
            // matches with no space before the brace.
            Script = Script.RemoveWhiteSpace(rwSkip);

            // This skip set is reused for every split below and is reset after each block because
            // it carries nesting state between calls.
            SkipString Skip = new SkipString("\"", "\"", 2, true);
            Skip.MinSkip = 1;
            Skip.AddIgnore("\\\"");
            Skip.Add("(", ")", 1);
            Skip.Add("{", "}");
            Skip.Add("[", "]", 1);

            // Splitting on '}' with the skip set keeps braces nested inside a block, such as those
            // of if bodies in the Run block, from ending it.
            string[] Codes = Script.SplitString("}", Skip, TorraliaStringSplitOptions.RemoveEmptyEntires);
            for (int i = 0; i <= Codes.GetUpperBound(0); i++)
            {
                if (Codes[i].SafeSubstring(0, 8) == "Template")
                {
                    PArray.IncrementArray(ref vTemplates);
                    // The keyword and one trailing character are dropped; the rest is split on ';'
                    // and '{', so the name before '{' becomes Fields[0] and each key=value entry
                    // follows it.
                    string temp = Codes[i].Substring(8, Codes[i].Length - 9);
                    string[] spl = temp.SplitString(new string[] { ";", "{" }, Skip, TorraliaStringSplitOptions.RemoveEmptyEntires);
                    vTemplates[vTemplates.GetUpperBound(0)] = new Template(spl);
                    Skip.Reset();
                }
                else if (Codes[i].SafeSubstring(0, 8) == "Variable")
                {
                    PArray.IncrementArray(ref vVariables);
                    string temp = Codes[i].Substring(8, Codes[i].Length - 9);
                    string[] spl = temp.SplitString(new string[] { ";", "{" }, Skip, TorraliaStringSplitOptions.RemoveEmptyEntires);
                    vVariables[vVariables.GetUpperBound(0)] = new Variable(spl);
                    Skip.Reset();
                }
                else if (Codes[i].SafeSubstring(0, 5) == "Array")
                {
                    PArray.IncrementArray(ref vArrays);
                    string temp = Codes[i].Substring(5, Codes[i].Length - 6);
                    string[] spl = temp.SplitString(new string[] { ";", "{" }, Skip, TorraliaStringSplitOptions.RemoveEmptyEntires);
                    vArrays[vArrays.GetUpperBound(0)] = new Array(spl);
                    Skip.Reset();
                }
                else if (Codes[i].SafeSubstring(0, 5) == "Event")
                {
                    PArray.IncrementArray(ref vEvents);
                    string temp = Codes[i].Substring(5, Codes[i].Length - 6);
                    string[] spl = temp.SplitString(new string[] { ";", "{" }, Skip, TorraliaStringSplitOptions.RemoveEmptyEntires);
                    vEvents[vEvents.GetUpperBound(0)] = new Event(spl);
                    Skip.Reset();
                }
                else if (Codes[i].SafeSubstring(0, 4) == "Run{")
                {
                    // The Run block text without "Run{" and its last character is split on '}'
                    // into statements; a later Run block replaces an earlier one.
                    vConditionSet = Codes[i].Substring(4, Codes[i].Length - 5).SplitString("}", Skip);
                    Skip.Reset();
                }
            }
        }

        private static void Start()
        {
            // One KaraokeLine slot per dialogue event of the filtered source script.
            vKaraLines = new KaraokeLine[vOldScript.Events.Count];

            // The maximum is the last line index, so the value passed below reaches it on the last
            // line; with no events the loop does not run.
            vSetProgressMax(vOldScript.Events.Count - 1);

            for (int i = 0; i <= vOldScript.Events.Count - 1; i++)
            {
                cLine = i;
                vSetProgressValue(cLine);
                // The parsed line is stored so ProcessMembers can re-clone a fresh copy before
                // each member.
                vKaraLines[i] = new KaraokeLine(vOldScript.Events[i].Dialogue, true);
                // The conditions of the Run block read the current line, as its members do.
                cKaraLine = (KaraokeLine)vKaraLines[i].Clone();
                cEvent = (Torralia.IO.Scripting.ASS.Event)vOldScript.Events[i].Clone();
                ProcessConditionSet(vConditionSet);
            }
        }

        private static void ProcessConditionSet(string[] cs)
        {
            // Starts false for each walk, so a leading "else{" at this level runs.
            bool ElseIf = false;

            SkipString Skip = new SkipString("\"", "\"", 1);
            Skip.AddIgnore("\\\"");

            for (int i = 0; i <= cs.GetUpperBound(0); i++)
            {
                if (cs[i] != string.Empty)
                {
                    // Keyword tests lower-case only the prefix, so "If(" and "IF(" match too.
                    if (cs[i].SafeSubstring(0, 3).ToLower() == "if(")
                    {
                        // The split takes two parts at most, so "){" inside the body stays with
                        // the body.
                        string[] tempsplit = cs[i].SafeSubstring(3).SplitString("){", 2, Skip);
                        if (CheckCondition(tempsplit[0]))
                        {
                            ElseIf = true;
                            ProcessConditionSet(tempsplit[1].SplitString("}", Skip));
                        }
                        else ElseIf = false;
                    }
                    else if (cs[i].SafeSubstring(0, 7).ToLower() == "elseif(")
                    {
                        // An elseif is evaluated only when no earlier branch of the chain has
                        // matched; its own result then sets ElseIf for entries after it.
                        if (!ElseIf)
                        {
                            string[] tempsplit = cs[i].SafeSubstring(7).SplitString("){", 2, Skip);
                            if (CheckCondition(tempsplit[0]))
                            {
                                ElseIf = true;
                                ProcessConditionSet(tempsplit[1].SplitString("}", Skip));
                            }
                            else ElseIf = false;
                        }
                    }
                    else if (cs[i].SafeSubstring(0, 5).ToLower() == "else{")
                    {
                        // An else body runs only when ElseIf is false; it does not change ElseIf.
                        if (!ElseIf)
                        {
                            string[] tempsplit = cs[i].Substring(5).SplitString("}", Skip);
                            ProcessConditionSet(tempsplit);
                        }
                    }
                    else ProcessMembers(cs[i]);
                }
            }
        }

        /// <summary>
        /// Splits a member list on ';' and runs each "Name.method" entry. Variables are tried
        /// first, then arrays, then events, and the first that recognises both the name and the
        /// method handles it, so a variable and an event with the same name send event calls to the
        /// variable check first. "break()" alone passes an empty string to Events.Add.
        /// </summary>
        private static void ProcessMembers(string mb)
        {
            TorraliaStringSplitOptions pso = TorraliaStringSplitOptions.RemoveEmptyEntires | TorraliaStringSplitOptions.TrimWhiteSpace;
            // Empty pieces are dropped and pieces are trimmed, so a trailing ';' does not produce
            // a member.
            string[] Members = mb.SplitString(";", pso);

            if (Members.Length >= 0)
            {
                for (int i = 0; i <= Members.GetUpperBound(0); i++)
                {
                    // The working line and event are cloned again before each member, so a time,
                    // style or auto-timing change made by one member does not carry into the next.
                    cKaraLine = (KaraokeLine)vKaraLines[cLine].Clone();
                    cEvent = (Torralia.IO.Scripting.ASS.Event)vOldScript.Events[cLine].Clone();
                    // Splitting on '.' with aSkip keeps dots inside parentheses, brackets or
                    // quotes in the method part.
                    string[] mbs = Members[i].SplitString(".", aSkip, TorraliaStringSplitOptions.RemoveEmptyEntires);
                    if (mbs.Length == 2)
                    {
                        // A matching name with an unrecognised method returns false, so the next
                        // kind of definition is tried before MemberDoesNotExist is thrown.
                        bool cmd = ProcessVariableMethod(mbs[0], mbs[1]);
                        if (!cmd) cmd = ProcessArrayMethod(mbs[0], mbs[1]);
                        if (!cmd) cmd = ProcessEventMethod(mbs[0], mbs[1]);
                        if (!cmd) throw new km3Exception("Member", mbs[0], "ProcessMembers(string mb)", Errors.MemberDoesNotExist(mbs[0]));
                    }
                    else if (mbs.Length == 1)
                    {
                        // break() is the one member accepted without a dot.
                        if (mbs[0] == "break()")
                        {
                            vNewScript.Events.Add("");
                        }
                        else throw new km3Exception("Member", mbs[0], "ProcessMembers(string mb)", Errors.MemberDoesNotExist(mbs[0]));
                    }
                    else throw new km3Exception("Member", mbs[0], "ProcessMembers(string mb)", Errors.MemberDoesNotExist(mbs[0]));
                }
            }
        }

        /// <summary>
        /// Matches the first variable with exactly this name and returns whether ProcessVariables
        /// recognised the method; false when no variable has the name.
        /// </summary>
        private static bool ProcessVariableMethod(string Name, string Method)
        {
            for (int j = 0; j <= vVariables.GetUpperBound(0); j++)
            {
                if (Name == vVariables[j].Name)
                {
                    return ProcessVariables(j, Method);
                }
            }
            return false;
        }

        private static bool ProcessArrayMethod(string Name, string Method)
        {
            for (int j = 0; j <= vArrays.GetUpperBound(0); j++)
            {
                if (Name == vArrays[j].Name)
                {
                    return ProcessArray(j, Method);
                }
            }
            return false;
        }

        private static bool ProcessEventMethod(string Name, string Method)
        {
            for (int j = 0; j <= vEvents.GetUpperBound(0); j++)
            {
                if (Name == vEvents[j].Name)
                {
                    return ProcessEventTemplate(j, Method);
                }
            }
            return false;
        }

        private static bool ProcessVariables(int Index, string Method)
        {
            if (Method.SafeSubstring(0, 3) == "set")
            {
                // The method only needs to begin with "set"; the argument is everything from index
                // 4 up to, and not including, the last character.
                vVariables[Index].Value = ReadTags(Method.SafeSubstring(4, Method.Length - 5));
                return true;
            }
            // Prefix tests on the exact call text, so "reset()" and "refresh()" are accepted only
            // without arguments.
            if (Method.SafeSubstring(0, 7) == "reset()")
            {
                vVariables[Index].Reset();
                return true;
            }
            if (Method.SafeSubstring(0, 9) == "refresh()")
            {
                vVariables[Index].RefreshValue();
                return true;
            }
            return false;
        }

        /// <summary>
        /// "set(index,value)" writes one slot and "reset()" empties the array; other methods return
        /// false.
        /// </summary>
        private static bool ProcessArray(int Index, string Method)
        {
            if (Method.SafeSubstring(0, 3) == "set")
            {
                TorraliaStringSplitOptions pso = (TorraliaStringSplitOptions.TrimWhiteSpace | TorraliaStringSplitOptions.RemoveEmptyEntires);
                // The argument is split on every comma with plain options, so a value that
                // contains a comma gives more than two pieces and ends in NoOverloadParams.
                string[] ind = Method.SafeSubstring(4, Method.Length - 5).SplitString(",", pso);
                if (ind.Length == 2)
                {
                    int index;
                    if (int.TryParse(ReadTags(ind[0]), out index))
                    {
                        // The index is expanded with ReadTags and must be an integer from 0 to
                        // 999; the value is expanded before it is stored.
                        if (index < 0 || index > 999) throw new km3Exception("Array.Set", Method, 2, "ProcessArray(int Index, string Method)", Errors.IndexOutOfBounds);
                        vArrays[Index].SetValue(ReadTags(ind[1]), index);
                    }
                    else throw new km3Exception("Array.Set", Method, 2, "ProcessArray(int Index, string Method)", Errors.ImplicitStringToInteger);
                }
                else throw new km3Exception("Array.Set", Method, "ProcessArray(int Index, string Method)", Errors.NoOverloadParams("set", ind.Length));
                // Reached only after a successful set, since the other paths throw.
                return true;
            }
            if (Method.SafeSubstring(0, 7) == "reset()")
            {
                vArrays[Index].Reset();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs an Event member whose method names a template, such as "Line.Main()" for event Line
        /// and template Main. It evaluates the event's start and end into the working event,
        /// applies the style override, optionally re-times the line with AutoKaraTime, applies
        /// lead-in, resets the syllable counters and expands by the template's LineMode. Returns
        /// false when no template name plus "()" equals the method.
        /// </summary>
        private static bool ProcessEventTemplate(int Index, string Method)
        {
            for (int j = 0; j <= vTemplates.GetUpperBound(0); j++)
            {
                // Template names are matched exactly, including case, with the empty parentheses.
                if (Method == vTemplates[j].Name + "()")
                {
                    // Recorded so the syllable tags can check the LineMode of the template being
                    // expanded.
                    cTemplate = j;
                    int x;
                    // Start must expand to an integer; with the default "[start]" it is the source
                    // line's start as returned by UnFormatTime, and FormatTime turns it back into
                    // the event's time text.
                    if (!int.TryParse(ReadTags(vEvents[Index].Start), out x)) throw new km3Exception(vEvents[Index].Name, vEvents[Index].Start, "ProcessEventTemplate(int Index, string Method)", Errors.ImplicitStringToInteger);
                    // The working event's start is replaced before the end is evaluated, so an End
                    // text that reads the working event sees the new start.
                    cEvent.StartTime.Time = TimeFormat.FormatTime(x);
                    int y;
                    if (!int.TryParse(ReadTags(vEvents[Index].End), out y)) throw new km3Exception(vEvents[Index].Name, vEvents[Index].End, "ProcessEventTemplate(int Index, string Method)", Errors.ImplicitStringToInteger);
                    cEvent.EndTime.Time = TimeFormat.FormatTime(y);
                    // "[d]" keeps the source line's style; any other text is used as the style
                    // name without expansion.
                    if (vEvents[Index].Style != "[d]") cEvent.Style = vEvents[Index].Style;
                    // A template other than "[s]" re-times the line. The text between its first
                    // two characters and its last one is split on commas; the second piece names
                    // the divide mode and a third, when present, a default time passed to
                    // AutoKaraTime.
                    if (vEvents[Index].Template != "[s]")
                    {
                        // The result replaces the working KaraokeLine only; the stored line in
                        // vKaraLines is unchanged for later members.
                        string[] tt = vEvents[Index].Template.Substring(2, vEvents[Index].Template.Length - 3).SplitString(",");
                        if (tt.Length == 2)
                        {
                            // The mode may be a digit or a word; the word is compared after
                            // removing surrounding quotes, lower-casing and removing whitespace,
                            // so "Character" and "\"word\"" both match.
                            if (tt[1] == "0" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "character")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(KaraokeDivideMode.Character), true);
                            else if (tt[1] == "1" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "characternospace")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(KaraokeDivideMode.CharacterNoSpace), true);
                            else if (tt[1] == "2" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "word")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(KaraokeDivideMode.Word), true);
                            else throw new km3Exception(vEvents[Index].Name, tt[1], "ProcessEventTemplate(int Index, string Method)", Errors.InvalidDivideMode);
                        }
                        else if (tt.Length == 3)
                        {
                            // The default time must be a plain integer; a bad value, a bad mode or
                            // a wrong piece count throws a plain Exception, which RunScript
                            // reports as UnknownError.
                            int defaulttime;
                            if (!int.TryParse(tt[2], out defaulttime)) throw new Exception(vEvents[Index].Name + "'s template has an invalid time!");
                            if (tt[1] == "0" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "character")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(defaulttime, KaraokeDivideMode.Character), true);
                            else if (tt[1] == "1" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "characternospace")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(defaulttime, KaraokeDivideMode.CharacterNoSpace), true);
                            else if (tt[1] == "2" || tt[1].RemoveSurroundingString("\"").ToLower().RemoveWhiteSpace() == "word")
                                cKaraLine = new KaraokeLine(vOldScript.Events[cLine].Dialogue.AutoKaraTime(defaulttime, KaraokeDivideMode.Word), true);
                            else throw new Exception(vEvents[Index].Name + "'s template has an invalid divide mode!");
                        }
                        else throw new Exception(vEvents[Index].Name + "'s template has an invalid number of parameters!");
                    }
                    // With bit 0 set, an event that now starts earlier than its source line gets
                    // the difference added as lead-in to the working KaraokeLine; events that
                    // start at or after the source start are unchanged.
                    if (vEvents[Index].Flag.IsBitOn(0x1))
                    {
                        // Both times are divided by 10 to match the units of the karaoke timings,
                        // which the tag methods multiply by 10 when reporting. Example: a source
                        // start of 10000 and a new start of 9500 give 1000 and 950, so
                        // AddLeadInTime receives 50.
                        int cst = TimeFormat.UnFormatTime(cEvent.StartTime.Time) / 10;
                        int ast = TimeFormat.UnFormatTime(vOldScript.Events[cLine].StartTime.Time) / 10;
                        if (cst < ast) cKaraLine.AddLeadInTime(ast - cst);
                    }
                    // -1 marks "before the first syllable": the first real syllable raises
                    // cSyllable to 0 and finds cCharacter below 0, which sets the character
                    // counters to 0 instead of adding a previous length.
                    cSyllable = -1;
                    cSyllablePause = -1;
                    cCharacter = -1;
                    cCharacterSpace = -1;
                    cPause = 0;

                    #region Line Mode 0
                    // A line with no timings produces an event only when it has text before its
                    // first syllable; the template's start and end texts are placed around that
                    // text.
                    if (cKaraLine.Timings.Length == 0)
                    {
                        if (cKaraLine.StartTags != string.Empty)
                        {
                            cEvent.Dialogue = Organize(RemoveZeroTimes(ReadTags(vTemplates[j].Start)) + cKaraLine.StartTags + RemoveZeroTimes(ReadTags(vTemplates[j].End)));
                            vNewScript.Events.Add(cEvent);
                        }
                    }
                    else if (vTemplates[j].LineMode == 0)
                    {
                        // Line mode 0 builds one event: start text and the line's leading tags,
                        // then the pause or line template for each timing in order, then the end
                        // text, organised once at the end.
                        cEvent.Dialogue = RemoveZeroTimes(ReadTags(vTemplates[j].Start)) + cKaraLine.StartTags;
                        for (int k = 0; k <= cKaraLine.Timings.GetUpperBound(0); k++)
                        {
                            cSyllablePause = k;
                            string cSyllable_Special = cKaraLine.Timings[k].SyllableNoTagsOrSpecialCharacters;
                            // Before each syllable the in-syllable index starts at -1 when
                            // FindIndex reports whitespace from position 0, else at 0; the space
                            // index starts at 0.
                            if (cSyllable_Special.FindIndex(0, PString.WhiteSpace) >= 0)
                                cCharacterIndex = -1;
                            else cCharacterIndex = 0;
                            cCharacterIndexSpace = 0;
                            // A timing whose text is empty after stripping tags and special
                            // characters is a pause: cPause rises and the pause template is
                            // appended instead of the line template.
                            if (cSyllable_Special == string.Empty)
                            {
                                cPause++;
                                cEvent.Dialogue += RemoveZeroTimes(ReadTags(vTemplates[j].Pause));
                                // Character counters advance by the previous timing's length only
                                // after they have been started, which also keeps a pause at index
                                // 0 from reading timing -1.
                                if (cCharacter >= 0)
                                {
                                    cCharacter += cKaraLine.Timings[k - 1].SyllableNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                                    cCharacterSpace += cKaraLine.Timings[k - 1].Length;
                                }
                            }
                            else
                            {
                                // The counters move past the previous timing before the template
                                // is read, so [cchar] gives the characters before this syllable.
                                // Example: timings "ka", "ra", pause, "o" give 0 at "ka", 2 at
                                // "ra" and 4 at "o", since the pause adds the length of "ra" and
                                // "o" adds the pause's length of 0.
                                cSyllable++;
                                if (cCharacter >= 0)
                                {
                                    cCharacter += cKaraLine.Timings[k - 1].SyllableNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                                    cCharacterSpace += cKaraLine.Timings[k - 1].Length;
                                }
                                else
                                {
                                    cCharacter = 0;
                                    cCharacterSpace = 0;
                                }
                                // The template is expanded once per syllable while the counters
                                // point at that syllable, then zero-time transforms are removed.
                                cEvent.Dialogue += RemoveZeroTimes(ReadTags(vTemplates[j].LineTemplate));
                            }
                        }
                        // The end text is expanded after the last timing, so it sees the counters
                        // at their final values.
                        cEvent.Dialogue += RemoveZeroTimes(ReadTags(vTemplates[j].End));
                        cEvent.Dialogue = Organize(cEvent.Dialogue);
                        vNewScript.Events.Add(cEvent);
                    }
                    #endregion
                    #region Line Mode 1
                    else if (vTemplates[j].LineMode == 1)
                    {
                        // Line mode 1 adds one event per syllable that is not a pause, each with
                        // its own start text, leading tags, line template and end text.
                        for (int k = 0; k <= cKaraLine.Timings.GetUpperBound(0); k++)
                        {
                            cSyllablePause = k;
                            string cSyllable_Special = cKaraLine.Timings[k].SyllableNoTagsOrSpecialCharacters;
                            if (cSyllable_Special.FindIndex(0, PString.WhiteSpace) >= 0)
                                cCharacterIndex = -1;
                            else cCharacterIndex = 0;
                            cCharacterIndexSpace = 0;
                            if (cSyllable_Special == string.Empty)
                            {
                                cPause++;
                                // The pause template is expanded only for its side effects, such
                                // as variable refreshes or array writes; its text is not added to
                                // any event.
                                ReadTags(vTemplates[j].Pause);
                                if (cCharacter >= 0)
                                {
                                    cCharacter += cKaraLine.Timings[k - 1].SyllableNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                                    cCharacterSpace += cKaraLine.Timings[k - 1].Length;
                                }
                            }
                            else
                            {
                                cSyllable++;
                                if (cCharacter >= 0)
                                {
                                    cCharacter += cKaraLine.Timings[k - 1].SyllableNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                                    cCharacterSpace += cKaraLine.Timings[k - 1].Length;
                                }
                                else
                                {
                                    cCharacter = 0;
                                    cCharacterSpace = 0;
                                }
                                // Start, line template and end are expanded separately for each
                                // syllable, so tags in the start and end texts see that syllable's
                                // counters.
                                cEvent.Dialogue = Organize(RemoveZeroTimes(ReadTags(vTemplates[j].Start)) + cKaraLine.StartTags + RemoveZeroTimes(ReadTags(vTemplates[j].LineTemplate) + ReadTags(vTemplates[j].End)));
                                vNewScript.Events.Add(cEvent);
                            }
                        }
                    }
                    #endregion
                    #region Line Mode 2
                    else if (vTemplates[j].LineMode == 2)
                    {
                        // ls counts positions skipped since the last emitted character, so
                        // cCharacterSpace advances past them as well as past the character itself.
                        int ls = 0;
                        for (int k = 0; k <= cKaraLine.Timings.GetUpperBound(0); k++)
                        {
                            cSyllablePause = k;
                            string cSyllable_Special = cKaraLine.Timings[k].SyllableNoTagsOrSpecialCharacters;
                            if (cSyllable_Special == string.Empty)
                            {
                                cPause++;
                                ReadTags(vTemplates[j].Pause);
                            }
                            else
                            {
                                cSyllable++;
                                cCharacterIndex = -1;
                                // Line mode 2 adds one event per character of each syllable that
                                // is not a pause, with cCharacterIndexSpace set to the position in
                                // the syllable.
                                for (int o = 0; o < cSyllable_Special.Length; o++)
                                {
                                    cCharacterIndexSpace = o;
                                    // A position counts as a character when FindIndex(o,
                                    // WhiteSpace) returns -1; otherwise it only raises ls.
                                    if (cSyllable_Special.FindIndex(o, PString.WhiteSpace) == -1)
                                    {
                                        cCharacterIndex++;
                                        if (cCharacter >= 0)
                                        {
                                            cCharacter++;
                                            // Example: two skipped positions before a character
                                            // make cCharacterSpace grow by 3 while cCharacter
                                            // grows by 1.
                                            cCharacterSpace += ls + 1;
                                        }
                                        else
                                        {
                                            cCharacter = 0;
                                            cCharacterSpace = 0;
                                        }
                                        ls = 0;
                                        cEvent.Dialogue = Organize(RemoveZeroTimes(ReadTags(vTemplates[j].Start)) + cKaraLine.StartTags + RemoveZeroTimes(ReadTags(vTemplates[j].LineTemplate) + ReadTags(vTemplates[j].End)));
                                        vNewScript.Events.Add(cEvent);
                                    }
                                    else ls++;
                                }
                            }
                        }
                    }
                    #endregion
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes each "\t(0,0," prefix together with the next ')' while keeping the text between
        /// them, so a transform that starts and ends at 0 becomes its plain tags. Example:
        /// "a\t(0,0,\bord2)b" becomes "a\bord2b".
        /// </summary>
        private static string RemoveZeroTimes(string Line)
        {
            // A line shorter than the seven-character prefix plus one more character is returned
            // unchanged.
            if (Line.Length < 8) return Line;

            int l = Line.Length - 1;
            string NewLine = string.Empty;
            int startIndex = 0, checkIndex = 0;
            // startIndex marks the start of text not yet copied and checkIndex the prefix
            // position; checkIndex below startIndex means a prefix is open and waiting for its
            // ')'.
            for (int i = 1; i <= l; i++)
            {
                // Text before the prefix is copied, and copying resumes after the seven prefix
                // characters.
                if (Line.SafeSubstring(i, 7) == @"\t(0,0,")
                {
                    NewLine += Line.Substring(startIndex, i - startIndex);
                    checkIndex = i;
                    startIndex = i + 7;
                }
                else if (Line.Substring(i, 1) == ")" && checkIndex < startIndex)
                {
                    // The text inside the removed transform is copied, and the ')' itself is
                    // skipped.
                    NewLine += Line.Substring(startIndex, i - startIndex);
                    startIndex = i + 1;
                    checkIndex = startIndex;
                }
                else if (i == l)
                {
                    NewLine += Line.Substring(startIndex, i - startIndex + 1);
                }
            }
            return NewLine;
        }

        /// <summary>
        /// Passes the line to Tags.Organize when OrganizeTags is on, and returns it unchanged
        /// otherwise.
        /// </summary>
        private static string Organize(string Line)
        {
            if (vOrganizeTags)
            {
                return Torralia.IO.Scripting.ASS.Tags.Organize(Line);
            }
            return Line;
        }

        /// <summary>
        /// Splits a comparison into left side, operator and right side for CheckStatement and For.
        /// '&lt;' and '&gt;' can also be the arithmetic brackets, so outside quotes Level1 counts
        /// '&lt;' and Level2 counts '&gt;'. A '&gt;' that leaves more closes than opens is a
        /// comparison at once; a '&gt;' that balances the counts cancels the '&lt;' remembered so
        /// far. Example: "&lt;[cline]+1&gt; &lt; 5" remembers the first '&lt;', cancels it at the
        /// first '&gt;', then splits at the second '&lt;'.
        /// </summary>
        internal static string[] SplitLogicalString(string s)
        {
            int Level1 = 0, Level2 = 0;
            int Index = -1;
            SkipString Skip = new SkipString("\"", "\"", 1);
            Skip.AddIgnore("\\\"");
            for (int i = 0; i <= s.Length - 1; i++)
            {
                bool sk = Skip.CheckSkip(s, i);
                if (!sk)
                {
                    // The first '<' that leaves more opens than closes is remembered; it is used
                    // only if no later '>' balances it.
                    if (s.Substring(i, 1) == LogicalOperators[1])
                    {
                        Level1++;
                        if (Level1 > Level2)
                        {
                            if (Index == -1) Index = i;
                        }
                    }
                    else if (s.Substring(i, 1) == LogicalOperators[3])
                    {
                        // Example: in "[cline] >= 3" the '>' gives Level2 1 and Level1 0, and the
                        // '=' after it gives the operator ">=".
                        Level2++;
                        if (Level2 > Level1)
                        {
                            if (PString.SafeSubstring(s, i + 1, 1) == "=")
                                return new string[] { s.Substring(0, i).Trim(), LogicalOperators[2], s.Substring(i + 2).Trim() };
                            else return new string[] { s.Substring(0, i).Trim(), LogicalOperators[3], s.Substring(i + 1).Trim() };
                        }
                        else if (Level2 == Level1)
                        {
                            // The '>' closed an arithmetic expression, so the '<' that opened it
                            // is not a comparison.
                            if (Index != -1) Index = -1;
                        }
                    }
                }
            }
            // A remembered '<' is checked for a following '=' to choose between "<=" and "<".
            if (Index != -1)
            {
                if (PString.SafeSubstring(s, Index + 1, 1) == "=")
                    return new string[] { s.Substring(0, Index).Trim(), LogicalOperators[0], s.Substring(Index + 2).Trim() };
                else return new string[] { s.Substring(0, Index).Trim(), LogicalOperators[1], s.Substring(Index + 1).Trim() };
            }

            // With no '<' or '>' comparison, the text is split on "!=" or "==" with the operator
            // kept as the middle piece; other shapes give a piece count CheckStatement rejects.
            return s.SplitString(new string[] { LogicalOperators[4], LogicalOperators[5] }, Skip, TorraliaStringSplitOptions.RemoveEmptyEntires | TorraliaStringSplitOptions.TrimWhiteSpace | TorraliaStringSplitOptions.IncludeSplitString);
        }

        /// <summary>
        /// Evaluates a condition: the text is split on "||" outside quotes and parentheses, each
        /// group on "&amp;&amp;", parenthesised terms are evaluated recursively on their inner
        /// text, and other terms go to CheckStatement.
        /// </summary>
        internal static bool CheckCondition(string c)
        {
            SkipString Skip = new SkipString("\"", "\"", 2);
            Skip.AddIgnore("\\\"");
            Skip.Add("(", ")", 1);
            // The parenthesis skip keeps "||" and "&&" inside a parenthesised term from splitting
            // the outer condition.
            string[] s1 = c.SplitString("||", Skip, TorraliaStringSplitOptions.TrimWhiteSpace);
            for (int j = 0; j <= s1.GetUpperBound(0); j++)
            {
                string[] s2 = s1[j].SplitString("&&", Skip, TorraliaStringSplitOptions.TrimWhiteSpace);
                int i;
                for (i = 0; i <= s2.GetUpperBound(0); i++)
                {
                    // A term starting with '(' is taken to end with ')', and the text between them
                    // is checked as a whole condition.
                    if (s2[i].Substring(0, 1) == "(")
                    {
                        if (CheckCondition(s2[i].SafeSubstring(1, s2[i].Length - 2)) == false)
                        {
                            // A failing term in the last "||" group returns false. A failing term
                            // in an earlier group moves on to the next group. A group whose terms
                            // all hold makes the condition true.
                            if (j == s1.GetUpperBound(0)) return false;
                            break;
                        }
                    }
                    else if (!CheckStatement(s2[i]))
                    {
                        if (j == s1.GetUpperBound(0)) return false;
                        break;
                    }
                }
                // The loop index past the last term means no term broke out, so the group holds.
                if (i > s2.GetUpperBound(0)) return true;
            }
            return true;
        }

        /// <summary>
        /// Needs exactly three pieces from SplitLogicalString. Both sides are expanded with
        /// ReadTags; when both parse as doubles the comparison is numeric, otherwise it uses string
        /// CompareTo. Example: at syllable "ka", "[s]==ka" compares "ka" with "ka" as strings and
        /// is true, while "10&gt;9" compares numbers and is true.
        /// </summary>
        internal static bool CheckStatement(string c)
        {
            string[] stub = SplitLogicalString(c);
            if (stub.Length != 3) throw new km3Exception("Condition", c, "CheckStatement(string Tag)", Errors.InvalidBooleanExpression);
            // Only the sides are expanded; the operator comes from the split text.
            stub[0] = ReadTags(stub[0]);
            stub[2] = ReadTags(stub[2]);
            double s1, s2;
            // Both sides must parse for the numeric path; if either does not, both are compared as
            // strings.
            if (double.TryParse(stub[0], out s1) && double.TryParse(stub[2], out s2))
            {
                if (stub[1] == LogicalOperators[0])
                {
                    if (s1 <= s2) return true;
                }
                else if (stub[1] == LogicalOperators[1])
                {
                    if (s1 < s2) return true;
                }
                else if (stub[1] == LogicalOperators[2])
                {
                    if (s1 >= s2) return true;
                }
                else if (stub[1] == LogicalOperators[3])
                {
                    if (s1 > s2) return true;
                }
                else if (stub[1] == LogicalOperators[4])
                {
                    if (s1 != s2) return true;
                }
                else if (stub[1] == LogicalOperators[5])
                {
                    if (s1 == s2) return true;
                }
                else throw new km3Exception("Condition", c, "CheckStatement(string Tag)", Errors.InvalidLogicalOperator);
            }
            else
            {
                // String comparison uses CompareTo, which follows the current culture's ordering.
                if (stub[1] == LogicalOperators[0])
                {
                    if (stub[0].CompareTo(stub[2]) <= 0) return true;
                }
                else if (stub[1] == LogicalOperators[1])
                {
                    if (stub[0].CompareTo(stub[2]) < 0) return true;
                }
                else if (stub[1] == LogicalOperators[2])
                {
                    if (stub[0].CompareTo(stub[2]) >= 0) return true;
                }
                else if (stub[1] == LogicalOperators[3])
                {
                    if (stub[0].CompareTo(stub[2]) > 0) return true;
                }
                else if (stub[1] == LogicalOperators[4])
                {
                    if (stub[0].CompareTo(stub[2]) != 0) return true;
                }
                else if (stub[1] == LogicalOperators[5])
                {
                    if (stub[0].CompareTo(stub[2]) == 0) return true;
                }
                else throw new km3Exception("Condition", c, "CheckStatement(string Tag)", Errors.InvalidLogicalOperator);
            }
            return false;
        }
        /// <summary>
        /// Reads Karaoke Maker 3 tags.
        /// </summary>
        /// <param name="Tag">The line containing Karaoke Maker 3 tags to read</param>
        /// <returns>The tags replaced</returns>
        private static string ReadTags(string Tag)
        {
            // Only brackets at the first nesting level are expanded here. Nested ones stay in the
            // text passed to the handler, which calls ReadTags on its arguments when it needs
            // their values.
            SkipString Skip = new SkipString("[", "]");
            Skip.MinSkip = 1;
            Skip.Add("<", ">");
            Skip.Add("(", ")", 1);
            Skip.Add("\"", "\"", 2, true);
            Skip.AddIgnore("\\\"");
            string r = string.Empty;

            int j = 0;
            for (int i = 0; i < Tag.Length; i++)
            {
                string c = Tag.Substring(i, 1);
                // At level 0 parentheses are not passed to the SkipString, so a bare '(' in plain
                // text does not start a nested level; inside a tag they still count.
                bool skip = ((Skip.SkipLevel == 0 && Tag.CharAt(i) == "(") || (Skip.SkipLevel == 0 && Tag.CharAt(i) == ")")) ? false : Skip.CheckSkip(Tag, i);
                // An opening '[' or '<' at level 1 ends the plain text since j, which is added
                // after RemoveQuotes; the tag text starts after the bracket.
                if (!skip && Skip.SkipLevel == 1 && (c == "[" || c == "<"))
                {
                    r += RemoveQuotes(Tag.Substring(j, i - j));
                    j = i + 1;
                    continue;
                }
                // A closing '>' sends the text since the '<' to the arithmetic handler.
                if (!skip && c == ">")
                {
                    r += Tags[1].ProcessTag(Tag.Substring(j, i - j));
                    j = i + 1;
                    continue;
                }
                else if (!skip && c == "]")
                {
                    // Variable and array names are tried before the tag table, so a variable named
                    // like a tag, such as "s", is read instead of the tag.
                    if (!IsTag(ref r, Tag.Substring(j, i - j)))
                    {
                        // The tag text is lower-cased for the lookup, so "[S]" matches "s". A tag
                        // name must be followed by ']' (no arguments) or ',' (arguments),
                        // otherwise InvalidTag is thrown. Text that names no tag goes to entry 0,
                        // the syllable time offset tag. Examples: "[s]" calls Syllable with "",
                        // "[sin,30,degrees]" calls Sine with "30,degrees", "[2]" goes to entry 0,
                        // and "[sx]" throws.
                        int TagIndex = FindTagIndex(Tag.ToLower(), j);
                        if (TagIndex >= 2)
                        {
                            // l is the index just past the name; the character before it decides
                            // between no arguments and an argument list.
                            int l = j + Tags[TagIndex].Name.Length + 1;
                            if (Tag.CharAt(l - 1) == "]") r += Tags[TagIndex].ProcessTag("");
                            else if (Tag.CharAt(l - 1) == ",") r += Tags[TagIndex].ProcessTag(Tag.Substring(l, i - l));
                            else
                            {
                                string[] tagAndParams = Tag.Substring(j, i - j).SplitString(",", 2, aSkip);
                                if (tagAndParams.Length == 1) throw new km3Exception(tagAndParams[0], "", "ReadTags(string Tag)", Errors.InvalidTag);
                                else throw new km3Exception(tagAndParams[0], tagAndParams[1], "ReadTags(string Tag)", Errors.InvalidTag);
                            }
                        }
                        else r += Tags[0].ProcessTag(Tag.Substring(j, i - j));
                    }
                    j = i + 1;
                    continue;
                }
                else if (i == Tag.Length - 1) r += RemoveQuotes(Tag.Substring(j));
            }
            // Plain text after the last tag is added when the last character is reached; when the
            // text ends with ']' or '>', the continue above skips that step and nothing is left
            // over.
            return r;
        }

        private static string RemoveQuotes(string Tag)
        {
            string r;
            int j;
            // A leading quote is dropped by starting the copy at index 1. A leading \" keeps one
            // quote and starts at index 2. The loop starts at j, past the characters handled
            // here.
            if (Tag.SafeSubstring(0, 1) == @"""")
            {
                r = string.Empty;
                j = 1;
            }
            else if (Tag.SafeSubstring(0, 2) == @"\""")
            {
                r = @"""";
                j = 2;
            }
            else
            {
                r = string.Empty;
                j = 0;
            }
            // Inside the loop, a backslash followed by a quote or another backslash keeps the
            // second character and drops the backslash, and a bare quote is dropped. Example:
            // a\"b"c becomes a"bc.
            for (int i = j; i < Tag.Length; i++)
            {
                // Skipping one extra index stops the escaped character from being read again as an
                // escape or a quote.
                if (Tag.SafeSubstring(i, 2) == @"\""" || Tag.SafeSubstring(i, 2) == @"\\")
                {
                    r += Tag.Substring(j, i - j); j = i + 1;
                    i++;
                }
                else if (Tag.Substring(i, 1) == @"""")
                {
                    r += Tag.Substring(j, i - j);
                    j = i + 1;
                }
            }
            r += Tag.Substring(j);
            return r;
        }

        /// <summary>
        /// Resolves a variable or array reference and appends any value to Line. "[name]" reads a
        /// variable, "[name.method]" runs a variable or array method and appends nothing, and
        /// "[name,index]" reads an array slot. Variables are checked before arrays. Returns false
        /// when neither matches, so ReadTags falls back to the tag table.
        /// </summary>
        internal static bool IsTag(ref string Line, string Tag)
        {
            // The text must be exactly a variable name or begin with the name and a dot.
            int VariableIndex = FindVariableIndex(Tag, 0);
            if (VariableIndex >= 0)
            {
                string[] members = Tag.SplitString(".", 2, aSkip);
                if (members.Length == 1)
                {
                    // Refresh mode decides when the template is evaluated: mode 1 returns the new
                    // value, mode 2 returns the old value and stores the next.
                    if (vVariables[VariableIndex].AutoRefresh == 0) Line += vVariables[VariableIndex].Value;
                    else if (vVariables[VariableIndex].AutoRefresh == 1)
                    {
                        vVariables[VariableIndex].RefreshValue();
                        Line += vVariables[VariableIndex].Value;
                    }
                    else if (vVariables[VariableIndex].AutoRefresh == 2)
                    {
                        Line += vVariables[VariableIndex].Value;
                        vVariables[VariableIndex].RefreshValue();
                    }
                }
                else if (members.Length == 2) ProcessVariables(VariableIndex, members[1]);
                return true;
            }

            // The text must be exactly an array name or begin with the name and a comma or a dot.
            int ArrayIndex = FindArrayIndex(Tag, 0);
            if (ArrayIndex >= 0)
            {
                string[] parts = Tag.SplitString(".", 2, aSkip);
                if (parts.Length == 1)
                {
                    // A plain array read needs exactly a name and one index; a bare name or extra
                    // indices throw WrongNumberOfIndices.
                    parts = Tag.SplitString(",", aSkip, TorraliaStringSplitOptions.TrimWhiteSpace | TorraliaStringSplitOptions.RemoveEmptyEntires);
                    if (parts.Length == 2)
                    {
                        int index;
                        // The index is parsed as written, without ReadTags, so it must be literal
                        // digits from 0 to 999.
                        if (!int.TryParse(parts[1], out index)) throw new km3Exception(vArrays[ArrayIndex].Name, parts[1], 2, "IsTag(ref string Line, string Tag)", Errors.ImplicitStringToInteger);
                        if (index < 0 || index > 999) throw new km3Exception(vArrays[ArrayIndex].Name, parts[1], 2, "IsTag(ref string Line, string Tag)", Errors.IndexOutOfBounds);
                        // The stored value is expanded again at read time, so tags stored in a
                        // slot are evaluated in the context of the reading line and syllable.
                        Line += ReadTags(vArrays[ArrayIndex].GetValue(index));
                    }
                    else throw new km3Exception(vArrays[ArrayIndex].Name, Tag.Substring(parts[0].Length), "IsTag(ref string Line, string Tag)", Errors.WrongNumberOfIndices);
                }
                else if (parts.Length == 2) ProcessArray(ArrayIndex, parts[1]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the longest registered name that matches the text at StartIndex, or
        /// -1 when none does. Example: for "sleft]", both "s" and "sleft" match and "sleft" is
        /// returned. Callers pass lower-cased text.
        /// </summary>
        internal static int FindTagIndex(string Tag, int StartIndex)
        {
            int i = -1;
            for (int j = 0; j <= Tags.GetUpperBound(0); j++)
            {
                if (Tags[j].Name == Tag.SafeSubstring(StartIndex, Tags[j].Name.Length))
                {
                    if (i == -1 || Tags[i].Name.Length < Tags[j].Name.Length)
                        i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// Returns the index of the longest variable name equal to the text or followed by '.' at
        /// its start, or -1. Example: with variables "a" and "ab", "ab.reset()" matches "ab". Among
        /// equal lengths the first declared is kept.
        /// </summary>
        internal static int FindVariableIndex(string Tag, int StartIndex)
        {
            int i = -1;
            for (int j = 0; j <= vVariables.GetUpperBound(0); j++)
            {
                if (vVariables[j].Name == Tag || vVariables[j].Name + "." == Tag.SafeSubstring(0, vVariables[j].Name.Length + 1))
                {
                    if (i == -1 || vVariables[i].Name.Length < vVariables[j].Name.Length)
                        i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// Like FindVariableIndex, but a name may also be followed by ',' for an indexed read.
        /// </summary>
        internal static int FindArrayIndex(string Tag, int StartIndex)
        {
            int i = -1;
            for (int j = 0; j <= vArrays.GetUpperBound(0); j++)
            {
                if (vArrays[j].Name == Tag || vArrays[j].Name + "," == Tag.SafeSubstring(0, vArrays[j].Name.Length + 1) || vArrays[j].Name + "." == Tag.SafeSubstring(0, vArrays[j].Name.Length + 1))
                {
                    if (i == -1 || vArrays[i].Name.Length < vArrays[j].Name.Length)
                        i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// Handlers behind the tag table. Each receives the text after the tag name and its comma,
        /// or an empty string, splits it on commas outside nested brackets and quotes, and calls
        /// ReadTags on the pieces whose values it needs. Some mode words, such as "degrees" or
        /// "pause", are compared as written without expansion, so they cannot come from a variable.
        /// </summary>
        private static class TagMethods
        {
            /// <summary>
            /// Pieces are trimmed and empty ones dropped, so a tag with no arguments gives zero
            /// pieces.
            /// </summary>
            private static TorraliaStringSplitOptions psso = (TorraliaStringSplitOptions.TrimWhiteSpace | TorraliaStringSplitOptions.RemoveEmptyEntires);

            /// <summary>
            /// Set by RemoveTags around one syllable expansion so Syllable and PerCharacterSyllable
            /// strip override tags from the syllable text only, not from the texts wrapped around
            /// it.
            /// </summary>
            public static bool SpecialRemoveTags = false;

            /// <summary>
            /// Expands inner tags, returns at once when the result is numeric, removes whitespace,
            /// and inserts '*' where a parenthesis directly follows a number or ')' or directly
            /// precedes a number or '('. Example: "2(3+1)" becomes "2*(3+1)" and evaluates to 8.
            /// </summary>
            public static string Arithmetic(string Tag)
            {
                string stub = ReadTags(Tag);
                // A plain number skips the rewriting below.
                if (stub.IsNumeric()) return stub;
                stub = stub.RemoveWhiteSpace(aSkip);
                int i = 0;
                string stub2 = "";
                // stub2 is built from the text between insertion points, i marks the start of the
                // part not yet copied, and the last index copies the remainder.
                for (int j = 1; j < stub.Length; j++)
                {
                    if (stub.CharAt(j) == "(")
                    {
                        if (stub.CharAt(j - 1).IsNumeric() || stub.CharAt(j - 1) == ")")
                        {
                            stub2 += stub.Cut(i, j - 1) + "*";
                            i = j;
                            continue;
                        }
                    }
                    if (stub.CharAt(j - 1) == ")")
                    {
                        if (stub.CharAt(j).IsNumeric() || stub.CharAt(j) == "(")
                        {
                            stub2 += stub.Cut(i, j - 1) + "*";
                            if (j == stub.Length - 1) { stub2 += stub.Substring(j); continue; }
                            else { i = j; continue; }
                        }
                    }
                    if (j == stub.Length - 1)
                        stub2 += stub.Substring(i);
                }
                // The original tag text is passed along so error reports can show it next to the
                // rewritten expression.
                stub = MathRecursion(stub2, Tag);
                return stub;
            }

            /// <summary>
            /// Replaces each top-level parenthesised group by its recursive result, then makes two
            /// left-to-right passes over pieces split with their trailing operator kept: the first
            /// folds '*' and '/', the second '+' and '-'. Example: "2+3*4" splits into "2+", "3*",
            /// "4", becomes "2+", "12", then "14"; "8-2-1" gives 5 because equal operators run left
            /// to right.
            /// </summary>
            private static string MathRecursion(string Tag, string Old)
            {
                int i = 0;
                string s = "";
                int p = 0;
                // p is the parenthesis depth; only groups at depth 1 are cut out and evaluated,
                // and deeper ones are left to the recursive call.
                for (int j = 0; j < Tag.Length; j++)
                {
                    if (Tag.CharAt(j) == "(")
                    {
                        p++;
                        if (p == 1)
                        {
                            s += Tag.Cut(i, j - 1);
                            i = j + 1;
                        }
                    }
                    else if (Tag.CharAt(j) == ")")
                    {
                        p--;
                        if (p == 0)
                        {
                            s += MathRecursion(Tag.Cut(i, j - 1), Old);
                            i = j + 1;
                        }
                    }
                    else if (j == Tag.Length - 1 && p == 0) s += Tag.Substring(i);
                }

                #region Multiply & Divide
                // Each piece keeps the operator that follows it, so a piece ending in '*' or '/'
                // is combined with the next piece.
                string[] spls = s.SplitString(new string[] { "*", "/", "+", "-" }, TorraliaStringSplitOptions.KeepDelimiter);
                string[] splm = new string[] { spls[0] };
                for (int j = 1; j <= spls.GetUpperBound(0); j++)
                {
                    string temp = splm[splm.GetUpperBound(0)];
                    if (temp.CharAt(temp.Length - 1) == "*")
                    {
                        double d;
                        if (!double.TryParse(temp.Substring(0, temp.Length - 1), out d)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                        if (j == spls.GetUpperBound(0))
                        {
                            double nd;
                            if (!double.TryParse(spls[j], out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            splm[splm.GetUpperBound(0)] = (d * nd).ToString();
                        }
                        else
                        {
                            double nd;
                            if (!double.TryParse(spls[j].Substring(0, spls[j].Length - 1), out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            splm[splm.GetUpperBound(0)] = (d * nd).ToString() + spls[j].Substring(spls[j].Length - 1);
                        }
                    }
                    else if (temp.CharAt(temp.Length - 1) == "/")
                    {
                        double d;
                        if (!double.TryParse(temp.Substring(0, temp.Length - 1), out d)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                        if (j == spls.GetUpperBound(0))
                        {
                            double nd;
                            if (!double.TryParse(spls[j], out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            splm[splm.GetUpperBound(0)] = (d / nd).ToString();
                        }
                        else
                        {
                            double nd;
                            if (!double.TryParse(spls[j].Substring(0, spls[j].Length - 1), out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            splm[splm.GetUpperBound(0)] = (d / nd).ToString() + spls[j].Substring(spls[j].Length - 1);
                        }
                    }
                    else
                    {
                        PArray.IncrementArray(ref splm);
                        splm[splm.GetUpperBound(0)] = spls[j];
                    }
                }
                // A single piece after the multiply pass is the result, so expressions without '+'
                // or '-' skip the second pass.
                if (splm.Length == 1) return splm[0];
                spls = splm;
                #endregion
                #region Add & Subtract
                // num carries the running result with its trailing operator until the last piece
                // is combined.
                string num = spls[0];
                for (int j = 1; j <= spls.GetUpperBound(0); j++)
                {
                    if (num.CharAt(num.Length - 1) == "+")
                    {
                        double d;
                        if (!double.TryParse(num.Substring(0, num.Length - 1), out d)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                        if (j == spls.GetUpperBound(0))
                        {
                            double nd;
                            if (!double.TryParse(spls[j], out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            num = (d + nd).ToString();
                        }
                        else
                        {
                            double nd;
                            if (!double.TryParse(spls[j].Substring(0, spls[j].Length - 1), out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            num = (d + nd).ToString() + spls[j].Substring(spls[j].Length - 1);
                        }
                    }
                    else if (num.CharAt(num.Length - 1) == "-")
                    {
                        double d;
                        if (!double.TryParse(num.Substring(0, num.Length - 1), out d)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                        if (j == spls.GetUpperBound(0))
                        {
                            double nd;
                            if (!double.TryParse(spls[j], out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            num = (d - nd).ToString();
                        }
                        else
                        {
                            double nd;
                            if (!double.TryParse(spls[j].Substring(0, spls[j].Length - 1), out nd)) throw new km3Exception("<" + Tag + ">", "<" + Old + ">", "Arithmetic(string Tag)", Errors.ImplicitStringToDecimal);
                            num = (d - nd).ToString() + spls[j].Substring(spls[j].Length - 1);
                        }
                    }
                }
                #endregion
                return num;
            }

            /// <summary>
            /// Rounds one expanded decimal up to the next whole number.
            /// </summary>
            public static string Ceiling(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double x;
                    if (double.TryParse(s[0], out x))
                    {
                        return Math.Ceiling(x).ToString();
                    }
                    else throw new km3Exception(50, Tag, 1, "Ceiling(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else throw new km3Exception(50, Tag, "Ceiling(string Tag)", Errors.NoOverloadParams(Tags[50].Name, s.Length));
            }

            /// <summary>
            /// Counts the line's characters without tags or special characters. With no argument or
            /// "0"/"nospace" whitespace is removed first; "1"/"space" returns the line length as
            /// KaraokeLine reports it.
            /// </summary>
            public static string CharacterCount(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    int i = cKaraLine.LineNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                    return i.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "nospace")
                    {
                        int i = cKaraLine.LineNoTagsOrSpecialCharacters.RemoveWhiteSpace().Length;
                        return i.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "space")
                        return cKaraLine.Length.ToString();
                    else throw new km3Exception(4, Tag, 1, "CharacterCount(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(4, Tag, "CharacterCount(string Tag)", Errors.NoOverloadParams(Tags[4].Name, s.Length));
            }

            /// <summary>
            /// Picks one argument at random and expands only that one, so side effects in the
            /// others do not run.
            /// </summary>
            public static string ChooseRandom(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0) throw new km3Exception(5, Tag, "ChooseRandom(string Tag)", Errors.NoOverloadParams(Tags[5].Name, 0));
                int max = s.GetUpperBound(0);
                // The index comes from PNum.Random between 0 and the last argument index.
                int i = PNum.Random(0, max);
                return ReadTags(s[i]);
            }

            /// <summary>
            /// The first argument is a selector that cycles through the others. Example:
            /// "[cs,5,a,b,c]" gives 5 % 3 = 2 and returns "c".
            /// </summary>
            public static string ChooseSelect(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 2) throw new km3Exception(6, Tag, "ChooseSelect(string Tag)", Errors.NoOverloadParams(Tags[6].Name, 0));
                s[0] = ReadTags(s[0]);
                int i = int.Parse(s[0]);
                if (i < 0) throw new km3Exception(6, Tag, 1, "ChooseSelect(string Tag)", Errors.ArgumentOutOfRange);
                // The modulo uses the count of choices, and the +1 skips the selector itself. A
                // non-integer selector makes int.Parse throw, which RunScript reports as
                // UnknownError.
                return ReadTags(s[(i % s.GetUpperBound(0)) + 1]);
            }

            /// <summary>
            /// Looks up the working event's style in the source styles and returns part of the
            /// chosen colour's text: from index 4 onwards. Digits 0 to 3 or the words primary,
            /// secondary, border and shadow choose the colour; no argument means primary.
            /// </summary>
            public static string Colour(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0) return vOldScript.Styles[cEvent.Style].PrimaryColour.ToString().SafeSubstring(4);
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "primary") return vOldScript.Styles[cEvent.Style].PrimaryColour.ToString().SafeSubstring(4);
                    else if (s[0] == "1" || s[0] == "secondary") return vOldScript.Styles[cEvent.Style].SecondaryColour.ToString().SafeSubstring(4);
                    else if (s[0] == "2" || s[0] == "border") return vOldScript.Styles[cEvent.Style].BorderColour.ToString().SafeSubstring(4);
                    else if (s[0] == "3" || s[0] == "shadow") return vOldScript.Styles[cEvent.Style].ShadowColour.ToString().SafeSubstring(4);
                    else throw new km3Exception(54, Tag, 1, "Colour(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(54, Tag, "Colour(string Tag)", Errors.NoOverloadParams(Tags[54].Name, s.Length));
            }

            /// <summary>
            /// Same colour choice as the colour tag, returning the two characters at index 2 of the
            /// colour's text.
            /// </summary>
            public static string Alpha(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0) return vOldScript.Styles[cEvent.Style].PrimaryColour.ToString().SafeSubstring(2, 2);
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "primary") return vOldScript.Styles[cEvent.Style].PrimaryColour.ToString().SafeSubstring(2, 2);
                    else if (s[0] == "1" || s[0] == "secondary") return vOldScript.Styles[cEvent.Style].SecondaryColour.ToString().SafeSubstring(2, 2);
                    else if (s[0] == "2" || s[0] == "border") return vOldScript.Styles[cEvent.Style].BorderColour.ToString().SafeSubstring(2, 2);
                    else if (s[0] == "3" || s[0] == "shadow") return vOldScript.Styles[cEvent.Style].ShadowColour.ToString().SafeSubstring(2, 2);
                    else throw new km3Exception(55, Tag, 1, "Alpha(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(55, Tag, "Alpha(string Tag)", Errors.NoOverloadParams(Tags[55].Name, s.Length));
            }

            /// <summary>
            /// Cosine of one expanded number, in radians unless the second argument is "1" or
            /// "degrees".
            /// </summary>
            public static string Cosine(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double i;
                    if (double.TryParse(s[0], out i))
                    {
                        return Math.Cos(i).ToString();
                    }
                    else throw new km3Exception(3, Tag, 1, "Cosine(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else if (s.Length == 2)
                {
                    s[0] = ReadTags(s[0]);
                    if (s[1] == "0" || s[1] == "radians")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            return Math.Cos(i).ToString();
                        }
                        else throw new km3Exception(3, Tag, 1, "Cosine(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else if (s[1] == "1" || s[1] == "degrees")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            // Degrees are converted by multiplying by pi over 180, so
                            // "[cos,60,degrees]" gives about 0.5.
                            i *= Math.PI / 180;
                            return Math.Cos(i).ToString();
                        }
                        else throw new km3Exception(3, Tag, 1, "Cosine(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else throw new km3Exception(3, Tag, 2, "Cosine(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(3, Tag, "Cosine(string Tag)", Errors.NoOverloadParams(Tags[3].Name, s.Length));
            }

            /// <summary>
            /// Characters before the current position; cCharacterS is nonzero only during
            /// PerCharacterSyllable, where it adds the offset inside the syllable.
            /// </summary>
            public static string CurrentCharacter(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    int i = cCharacter + cCharacterS;
                    return i.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "nospace")
                    {
                        int i = cCharacter + cCharacterS;
                        return i.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "space")
                    {
                        return (cCharacterSpace + cCharacterSpaceS).ToString();
                    }
                    else throw new km3Exception(38, Tag, 1, "CurrentCharacter(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(38, Tag, "CurrentCharacter(string Tag)", Errors.NoOverloadParams(Tags[38].Name, s.Length));
            }

            /// <summary>
            /// Returns the position inside the current syllable without whitespace by default, or
            /// with whitespace for "1"/"space".
            /// </summary>
            public static string CurrentCharacterIndex(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    return cCharacterIndex.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "nospace")
                    {
                        return cCharacterIndex.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "space")
                    {
                        return cCharacterIndexSpace.ToString();
                    }
                    else throw new km3Exception(51, Tag, 1, "CurrentCharacterIndex(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(51, Tag, "CurrentCharacterIndex(string Tag)", Errors.NoOverloadParams(Tags[51].Name, s.Length));
            }

            /// <summary>
            /// Splits the current timing's duration among its characters and returns one
            /// character's share. The count of i from 0 to the duration minus 1 with i % cm equal
            /// to the index is the share; a duration of 10 over 3 characters gives 4, 3 and 3.
            /// Positions that FindIndex reports as whitespace return "0" in the no-space modes.
            /// Arguments: none uses the current index, one gives the index, two give mode then
            /// index.
            /// </summary>
            public static string CharacterDuration(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length >= 3) throw new km3Exception(41, Tag, "CharacterDuration(string Tag)", Errors.NoOverloadParams(Tags[41].Name, s.Length));
                int cindex;
                // The syllable is always the current timing, chosen by cSyllablePause, whichever
                // argument form is used.
                string l = cKaraLine.Timings[cSyllablePause].SyllableNoTagsOrSpecialCharacters;
                int tm = cKaraLine.Timings[cSyllablePause].Time;
                int cm;
                if (s.Length == 0)
                {
                    if (l.FindIndex(cCharacterIndexSpace, PString.WhiteSpace) != -1) return "0";
                    cindex = cCharacterIndex;
                    cm = l.RemoveWhiteSpace().Length;
                }
                else if (s.Length == 1)
                {
                    if (!int.TryParse(ReadTags(s[0]), out cindex)) throw new km3Exception(41, Tag, 1, "CharacterDuration(string Tag)", Errors.ImplicitStringToInteger);
                    // The index is clamped with MaxMin to the range 0 to the syllable's length.
                    cindex = cindex.MaxMin(0, l.Length);
                    cm = l.RemoveWhiteSpace().Length;
                    if (l.FindIndex(cindex, PString.WhiteSpace) != -1) return "0";
                }
                else
                {
                    if (!int.TryParse(ReadTags(s[1]), out cindex)) throw new km3Exception(41, Tag, 1, "CharacterDuration(string Tag)", Errors.ImplicitStringToInteger);
                    cindex = cindex.MaxMin(0, l.Length);
                    if (s[0] == "0" || s[0] == "nospace")
                    {
                        cm = l.RemoveWhiteSpace().Length;
                        if (l.FindIndex(cindex, PString.WhiteSpace) != -1) return "0";
                    }
                    else if (s[0] == "1" || s[0] == "space") cm = l.Length;
                    else throw new km3Exception(41, Tag, 1, "CharacterDuration(string Tag)", Errors.ArgumentOutOfRange);
                }
                // The count is taken over the timing's own units, without the factor of 10 that
                // other time tags apply.
                int x = 0;
                for (int i = 0; i < tm; i++)
                {
                    if (i % cm == cindex) x++;
                }
                return x.ToString();
            }

            /// <summary>
            /// Zero-based index of the dialogue line being processed; no arguments allowed.
            /// </summary>
            public static string CurrentLine(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    return cLine.ToString();
                }
                else throw new km3Exception(39, Tag, "CurrentLine(string Tag)", Errors.NoOverloadParams(Tags[39].Name, s.Length));
            }

            /// <summary>
            /// Index of the current syllable counting only non-pause syllables by default, or the
            /// raw timing index including pauses for "1"/"pause".
            /// </summary>
            public static string CurrentSyllable(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    return cSyllable.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "nopause")
                    {
                        return cSyllable.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "pause")
                    {
                        return cSyllablePause.ToString();
                    }
                    else throw new km3Exception(40, Tag, 1, "CurrentSyllable(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(40, Tag, "CurrentSyllable(string Tag)", Errors.NoOverloadParams(Tags[40].Name, s.Length));
            }

            /// <summary>
            /// End time of the source dialogue line through UnFormatTime, not of the working event,
            /// so Event End texts can build on the original end.
            /// </summary>
            public static string End(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    return TimeFormat.UnFormatTime(vOldScript.Events[cLine].EndTime.Time).ToString();
                }
                else throw new km3Exception(7, Tag, "End(string Tag)", Errors.NoOverloadParams(Tags[7].Name, s.Length));
            }

            /// <summary>
            /// Factorial of one expanded integer; 0 and 1 give 1 and negative values throw
            /// ArgumentOutOfRange.
            /// </summary>
            public static string Factorial(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    int i;
                    if (int.TryParse(s[0], out i))
                    {
                        int o;
                        if (i == 0 || i == 1) o = 1;
                        else
                        {
                            if (i < 0) throw new km3Exception(2, Tag, 1, "Factorial(string Tag)", Errors.ArgumentOutOfRange);
                            o = 1;
                            for (int j = 2; j <= i; j++)
                            {
                                o *= j;
                            }
                        }
                        return o.ToString();
                    }
                    else throw new km3Exception(2, Tag, 1, "Factorial(string Tag)", Errors.ImplicitStringToInteger);
                }
                else throw new km3Exception(2, Tag, "Factorial(string Tag)", Errors.NoOverloadParams(Tags[2].Name, s.Length));
            }

            /// <summary>
            /// Rounds with MidpointRounding.AwayFromZero, so 2.5 gives 3 rather than the 2 of
            /// banker's rounding; a second argument gives the number of decimal places.
            /// </summary>
            public static string Round(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double i;
                    if (!double.TryParse(s[0], out i)) throw new km3Exception(9, Tag, 1, "Round(string Tag)", Errors.ImplicitStringToDecimal);
                    // With one argument the result has no decimal places.
                    return Math.Round(i, 0, System.MidpointRounding.AwayFromZero).ToString();
                }
                else if (s.Length == 2)
                {
                    s[0] = ReadTags(s[0]);
                    s[1] = ReadTags(s[1]);
                    double i;
                    if (!double.TryParse(s[0], out i)) throw new km3Exception(9, Tag, 1, "Round(string Tag)", Errors.ImplicitStringToDecimal);
                    int j;
                    if (!int.TryParse(s[1], out j)) throw new km3Exception(9, Tag, 2, "Round(string Tag)", Errors.ImplicitStringToDecimal);
                    return Math.Round(i, j, System.MidpointRounding.AwayFromZero).ToString();
                }
                else throw new km3Exception(9, Tag, "Round(string Tag)", Errors.NoOverloadParams(Tags[9].Name, s.Length));
            }

            /// <summary>
            /// Rounds one expanded decimal down to the next whole number.
            /// </summary>
            public static string Floor(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double x;
                    if (double.TryParse(s[0], out x))
                    {
                        return Math.Floor(x).ToString();
                    }
                    else throw new km3Exception(49, Tag, 1, "Floor(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else throw new km3Exception(49, Tag, "Floor(string Tag)", Errors.NoOverloadParams(Tags[49].Name, s.Length));
            }

            /// <summary>
            /// Repeats its body for a C-style header, as in "[for,(i=0;i&lt;3;i++),[i]]", which
            /// gives "012". A temporary variable named in the header holds the loop value so the
            /// body can read it, and it is removed when the loop ends. The limit and step are
            /// re-read after each pass, so they may depend on the body, and passes are counted up
            /// to Errors.INFINITE_LOOP_COUNT before InfiniteLoop is thrown.
            /// </summary>
            public static string For(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 2)
                {
                    int index;

                    SkipString Skip = new SkipString("[", "]");
                    Skip.MinSkip = 1;
                    Skip.Add("{", "}", 2);
                    Skip.Add("(", ")", 1);
                    Skip.Add("\"", "\"", 3);
                    Skip.AddIgnore("\\\"");

                    string NewLine = string.Empty;

                    //Parse Arguments
                    s[0] = s[0].Substring(1, s[0].Length - 2).RemoveWhiteSpace(rwSkip);
                    // The header's surrounding parentheses are dropped and whitespace removed; the
                    // remaining text must split on ';' into exactly three parts: initialiser,
                    // condition and step.
                    string[] temp = s[0].SplitString(";", Skip);
                    if (temp.Length != 3) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    string[] temp2 = temp[0].SplitString("=", aSkip);
                    if (temp2.Length != 2) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    // The initial value is expanded once, when the loop starts.
                    string v = ReadTags(temp2[1]);
                    // The loop variable is appended to the variable list so IsTag can find it by
                    // name while the body expands.
                    PArray.IncrementArray(ref vVariables);
                    index = vVariables.GetUpperBound(0);
                    // The three-argument constructor leaves AutoRefresh at 0, so reading [i]
                    // returns the stored loop value without running its template.
                    vVariables[index] = new Variable(temp2[0], temp2[1], v);
                    // The condition must compare the loop variable itself on the left, using one
                    // of the logical operators.
                    temp2 = SplitLogicalString(temp[1]);
                    if (temp2.Length != 3 || vVariables[index].Name != temp2[0]) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    string logical, a, assignual, incby;
                    logical = temp2[1];
                    a = temp2[2];
                    // "i+=2" splits into name, operator and amount; "i++" and "i--" stay as one
                    // piece and are handled as +=1 and -=1.
                    temp2 = temp[2].SplitString(ArithmeticOperators, TorraliaStringSplitOptions.RemoveEmptyEntires | TorraliaStringSplitOptions.IncludeSplitString);
                    if (temp2.Length > 3) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    if (temp2.Length == 1)
                    {
                        if (temp2[0] == vVariables[index].Name + "++")
                        { assignual = ArithmeticOperators[0]; incby = "1"; }
                        else if (temp2[0] == vVariables[index].Name + "--")
                        { assignual = ArithmeticOperators[1]; incby = "1"; }
                        else throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    }
                    else if (temp2.Length == 3)
                    {
                        if (vVariables[index].Name == temp2[0])
                        { assignual = temp2[1]; incby = temp2[2]; }
                        else throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);
                    }
                    else throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidForExpression);

                    // The body is kept unexpanded and read again on every pass, so tags in it see
                    // the current loop value.
                    string loop = s[1];

                    //Work loop
                    int i, k, j;
                    // The start value was stored already expanded; the limit and step must expand
                    // to integers.
                    if (!int.TryParse(vVariables[index].Value, out i)) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.ImplicitStringToInteger);
                    if (!int.TryParse(ReadTags(a), out k)) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.ImplicitStringToInteger);
                    if (!int.TryParse(ReadTags(incby), out j)) throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.ImplicitStringToInteger);
                    // f counts passes across the loop that runs, to stop runaway loops.
                    int f = 0;
                    if (logical == LogicalOperators[0])
                    {
                        if (assignual == ArithmeticOperators[0])
                            for (int x = i; x <= k; x += j)
                            {
                                // The variable gets the local x; writes to the variable inside the
                                // body do not change x or the number of passes.
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                // The limit and step are expanded again after each pass, and
                                // int.Parse throws if they stop being integers.
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[1])
                            for (int x = i; x <= k; x -= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[2])
                            for (int x = i; x <= k; x *= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[3])
                            for (int x = i; x <= k; x /= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                    }
                    else if (logical == LogicalOperators[1])
                    {
                        if (assignual == ArithmeticOperators[0])
                            for (int x = i; x < k; x += j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[1])
                            for (int x = i; x < k; x -= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[2])
                            for (int x = i; x < k; x *= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[3])
                            for (int x = i; x < k; x /= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                    }
                    else if (logical == LogicalOperators[2])
                    {
                        if (assignual == ArithmeticOperators[0])
                            for (int x = i; x >= k; x += j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[1])
                            for (int x = i; x >= k; x -= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[2])
                            for (int x = i; x >= k; x *= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[3])
                            for (int x = i; x >= k; x /= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                    }
                    else if (logical == LogicalOperators[3])
                    {
                        if (assignual == ArithmeticOperators[0])
                            for (int x = i; x > k; x += j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[1])
                            for (int x = i; x > k; x -= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[2])
                            for (int x = i; x > k; x *= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                        else if (assignual == ArithmeticOperators[3])
                            for (int x = i; x > k; x /= j)
                            {
                                vVariables[index].Value = x.ToString();
                                NewLine += ReadTags(loop);
                                f++; if (f == Errors.INFINITE_LOOP_COUNT) throw new km3Exception(10, Tag, "For(string Tag)", Errors.InfiniteLoop);
                                k = int.Parse(ReadTags(a));
                                j = int.Parse(ReadTags(incby));
                            }
                    }
                    else throw new km3Exception(10, Tag, 1, "For(string Tag)", Errors.InvalidLogicalOperator);

                    // Removes the temporary variable at its recorded index once the loop has
                    // finished.
                    PArray.RemoveItem(ref vVariables, index);
                    return NewLine;
                }
                else throw new km3Exception(10, Tag, "For(string Tag)", Errors.NoOverloadParams(Tags[10].Name, s.Length));
            }

            /// <summary>
            /// Interpolates between two hex colours: position i of j steps, with 0 giving the first
            /// colour and j the second, each two-character channel handled separately. Example:
            /// channels 0 and 255 at i=2 of j=4 give round(127.5) = 128 with midpoint away from
            /// zero.
            /// </summary>
            public static string HexColourSequence(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 4 || s.Length == 5)
                {
                    int i;
                    if (!int.TryParse(ReadTags(s[0]), out i)) throw new km3Exception(37, Tag, 1, "HexColourSequence(string Tag)", Errors.ImplicitStringToInteger);
                    int j;
                    if (!int.TryParse(ReadTags(s[1]), out j)) throw new km3Exception(37, Tag, 2, "HexColourSequence(string Tag)", Errors.ImplicitStringToInteger);
                    if (j < 1) throw new km3Exception(37, Tag, 2, "HexColourSequence(string Tag)", Errors.ArgumentOutOfRange);
                    if (i < 0) throw new km3Exception(37, Tag, 1, "HexColourSequence(string Tag)", Errors.ArgumentOutOfRange);
                    // Positions past j wrap. Mode 0/gradient bounces back and forth and mode
                    // 1/repeat restarts. With j=4, gradient maps 5 to 4, 6 to 3 and 10 to 0, and
                    // repeat maps 7 to 2; an unknown mode throws here.
                    if (i > j)
                    {
                        string mode;
                        if (s.Length == 5) mode = s[4];
                        else mode = "0";
                        if (mode == "0" || mode == "gradient")
                        {
                            // x counts full passes of j+1 positions; an odd count runs the pass
                            // backwards from j.
                            int x = (int)Math.Floor(((double)i / (j + 1)));
                            if (x.IsEven())
                                i = i % (j + 1);
                            else i = j - i % (j + 1);
                        }
                        else if (mode == "1" || mode == "repeat")
                        {
                            i = i % (j + 1);
                        }
                        else throw new km3Exception(37, Tag, 5, "HexColourSequence(string Tag)", Errors.ArgumentOutOfRange);
                    }
                    s[2] = ReadTags(s[2]); s[3] = ReadTags(s[3]);
                    // Each colour must expand to at least six characters, read as three
                    // two-character hex channels from the left.
                    int sr = PNum.ChangeBase.HexToDecimal(s[2].Substring(0, 2));
                    int sg = PNum.ChangeBase.HexToDecimal(s[2].Substring(2, 2));
                    int sb = PNum.ChangeBase.HexToDecimal(s[2].Substring(4, 2));
                    int dr = PNum.ChangeBase.HexToDecimal(s[3].Substring(0, 2));
                    int dg = PNum.ChangeBase.HexToDecimal(s[3].Substring(2, 2));
                    int db = PNum.ChangeBase.HexToDecimal(s[3].Substring(4, 2));
                    // The step size (end minus start) / j times i is rounded and added to the
                    // start channel, then written as two hex digits.
                    string n = PNum.ChangeBase.DecimalToHex((int)Math.Round((double)(dr - sr) / j * i, 0, System.MidpointRounding.AwayFromZero) + sr, 2);
                    n += PNum.ChangeBase.DecimalToHex((int)Math.Round((double)(dg - sg) / j * i, 0, System.MidpointRounding.AwayFromZero) + sg, 2);
                    n += PNum.ChangeBase.DecimalToHex((int)Math.Round((double)(db - sb) / j * i, 0, System.MidpointRounding.AwayFromZero) + sb, 2);
                    return n;
                }
                else throw new km3Exception(37, Tag, "HexColourSequence(string Tag)", Errors.NoOverloadParams(Tags[37].Name, s.Length));
            }

            /// <summary>
            /// Same interpolation as the hcs tag for one hex number; wrapping works the same way,
            /// except that an unrecognised mode leaves i unchanged here instead of throwing.
            /// </summary>
            public static string HexSequence(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 4 || s.Length == 5)
                {
                    int i;
                    if (!int.TryParse(ReadTags(s[0]), out i)) throw new km3Exception(12, Tag, 1, "HexSequence(string Tag)", Errors.ImplicitStringToInteger);
                    int j;
                    if (!int.TryParse(ReadTags(s[1]), out j)) throw new km3Exception(12, Tag, 2, "HexSequence(string Tag)", Errors.ImplicitStringToInteger);
                    if (j < 1) throw new km3Exception(12, Tag, 2, "HexSequence(string Tag)", Errors.ArgumentOutOfRange);
                    if (i < 0) throw new km3Exception(12, Tag, 1, "HexSequence(string Tag)", Errors.ArgumentOutOfRange);
                    // Positions up to j are used as given.
                    if (i > j)
                    {
                        string mode;
                        if (s.Length == 5) mode = s[4];
                        else mode = "0";
                        if (mode == "0" || mode == "gradient")
                        {
                            int x = (int)Math.Floor(((double)i / (j + 1)));
                            if (x.IsEven())
                                i = i % (j + 1);
                            else i = j - i % (j + 1);
                        }
                        else if (mode == "1" || mode == "repeat")
                        {
                            i = i % (j + 1);
                        }

                    }
                    // Both ends are expanded and converted from hex before interpolating; the
                    // result is written with two hex digits.
                    int sn = PNum.ChangeBase.HexToDecimal(ReadTags(s[2]));
                    int dn = PNum.ChangeBase.HexToDecimal(ReadTags(s[3]));
                    int y = (int)Math.Round((double)(dn - sn) / j * i, 0, System.MidpointRounding.AwayFromZero) + sn;
                    return PNum.ChangeBase.DecimalToHex(y, 2);
                }
                else throw new km3Exception(12, Tag, "HexSequence(string Tag)", Errors.NoOverloadParams(Tags[12].Name, s.Length));
            }

            /// <summary>
            /// Chooses text by condition: "[if,(cond),text]", optionally followed by "else
            /// if,(cond),text" groups and a final "else,text". Conditions are given in parentheses,
            /// which are removed before CheckCondition. Returns the first matching text expanded,
            /// or an empty string when none matches.
            /// </summary>
            public static string If(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                // Valid argument counts are 2, 5, 8 and so on without a final else, or 4, 7 and so
                // on with one.
                if (((s.Length + 1) % 3 == 0) || ((s.Length + 1) % 3 == 2 && s.Length > 3))
                {
                    // Starting at -1 lets the first group, which has no keyword, share the stride
                    // of 3 with the "else if" groups.
                    for (int i = -1; i <= s.GetUpperBound(0); i += 3)
                        if (i == -1 || s[i] == "else if")
                        {
                            if (CheckCondition(s[i + 1].SafeSubstring(1, s[i + 1].Length - 2)))
                                return ReadTags(s[i + 2]);
                        }
                        else if (s[i] == "else") return ReadTags(s[i + 1]);
                        else throw new km3Exception(14, Tag, i + 1, "If(string Tag)", Errors.InvalidIfClause);
                    // No condition held and no else was given.
                    return string.Empty;
                }
                else throw new km3Exception(14, Tag, "If(string Tag)", Errors.NoOverloadParams(Tags[14].Name, s.Length));
            }

            /// <summary>
            /// Returns "true" when the expanded first argument equals any later expanded argument
            /// as a string, otherwise "false"; comparison stops at the first match, so later
            /// arguments are not expanded.
            /// </summary>
            public static string IsIn(string Tag)
            {
                string[] p = Tag.SplitString(",", aSkip, psso);
                if (p.Length < 2) throw new km3Exception(13, Tag, "IsIn(string Tag)", Errors.NoOverloadParams(Tags[13].Name, p.Length));
                p[0] = ReadTags(p[0]);
                for (int i = 1; i <= p.GetUpperBound(0); i++)
                {
                    p[i] = ReadTags(p[i]);
                    if (p[0] == p[i]) return "true";
                }
                return "false";
            }

            /// <summary>
            /// Builds a karaoke tag in braces from a tag name and the current timing's duration in
            /// its own units. With no argument the timing's own tag text is used; 0 to 3 or k, kf,
            /// K and ko choose a tag from Karaoke.KTags.
            /// </summary>
            public static string KTag(string Tag)
            {
                string r;
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0) r = cKaraLine.Timings[cSyllablePause].KTagToString;
                else if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    if (s[0] == "0" || s[0] == "k") r = Torralia.IO.Scripting.ASS.Karaoke.KTags[0];
                    else if (s[0] == "1" || s[0] == "kf") r = Torralia.IO.Scripting.ASS.Karaoke.KTags[1];
                    else if (s[0] == "2" || s[0] == "K") r = Torralia.IO.Scripting.ASS.Karaoke.KTags[2];
                    else if (s[0] == "3" || s[0] == "ko") r = Torralia.IO.Scripting.ASS.Karaoke.KTags[3];
                    else throw new km3Exception(28, Tag, 1, "KTag(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(28, Tag, "KTag(string Tag)", Errors.NoOverloadParams(Tags[28].Name, s.Length));
                // The duration is the raw timing value, not multiplied by 10 as in the time tags.
                return "{" + r + (cKaraLine.Timings[cSyllablePause].Time).ToString() + "}";
            }

            /// <summary>
            /// Returns one \k tag for the time up to the timing before the current one, or an empty
            /// string when that time is 0.
            /// </summary>
            public static string KTagLeft(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    // Index cSyllablePause - 1 is -1 for the first timing, which is passed to
                    // TotalTime as is.
                    int i = cKaraLine.TotalTime(cSyllablePause - 1);
                    if (i > 0) return @"{\k" + cKaraLine.TotalTime(cSyllablePause - 1) + "}";
                    else return string.Empty;
                }
                else throw new km3Exception(46, Tag, "KTagLeft(string Tag)", Errors.NoOverloadParams(Tags[46].Name, s.Length));
            }

            /// <summary>
            /// Returns one \k tag for the time remaining after the current timing, or an empty
            /// string when none remains.
            /// </summary>
            public static string KTagRight(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    // The line's total time minus TotalTime at the current index gives the time
                    // after this timing.
                    int i = cKaraLine.TotalTime() - cKaraLine.TotalTime(cSyllablePause);
                    if (i > 0) return @"{\k" + i + "}";
                    else return string.Empty;
                }
                else throw new km3Exception(47, Tag, "KTagRight(string Tag)", Errors.NoOverloadParams(Tags[47].Name, s.Length));
            }

            /// <summary>
            /// Length of expanded text with line breaks removed and each "\h" counted as one
            /// character, so "a\hb" gives 3. One argument keeps spaces; a second argument of
            /// "0"/"default" removes whitespace first and "1"/"includespaces" keeps it.
            /// </summary>
            public static string Length(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 2)
                {
                    if (s[1] == "0" || s[1] == "default")
                        s[0] = ReadTags(s[0]).RemoveWhiteSpace().RemoveLineBreaks();
                    else if (s[1] == "1" || s[1] == "includespaces")
                        s[0] = ReadTags(s[0]).RemoveLineBreaks();
                    else throw new km3Exception(16, Tag, 2, "Length(string Tag)", Errors.ArgumentOutOfRange);
                }
                else if (s.Length == 1)
                    s[0] = ReadTags(s[0]).RemoveLineBreaks();
                else throw new km3Exception(16, Tag, "Length(string Tag)", Errors.NoOverloadParams(Tags[16].Name, s.Length));
                // "\h" is replaced by a space only after any whitespace removal, so in default
                // mode it still counts as one character.
                return PString.Replace(s[0], @"\h", " ").Length.ToString();
            }

            /// <summary>
            /// Base-10 logarithm of one expanded number, or, with two arguments, the logarithm of
            /// the first in the base given by the second.
            /// </summary>
            public static string Logarithm(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    double a;
                    if (double.TryParse(ReadTags(s[0]), out a))
                    {
                        // Negative input throws; 0 is accepted and Math.Log10 returns negative
                        // infinity for it.
                        if (a < 0) throw new km3Exception(17, Tag, "Logarithm(string Tag)", Errors.ArgumentOutOfRange);
                        return Math.Log10(a).ToString();
                    }
                    else throw new km3Exception(17, Tag, "Logarithm(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else if (s.Length == 2)
                {
                    double a, b;
                    if (!double.TryParse(ReadTags(s[0]), out a) || !double.TryParse(ReadTags(s[1]), out b)) throw new km3Exception(17, Tag, "Logarithm(string Tag)", Errors.ImplicitStringToDecimal);
                    if (a < 0 || b < 0) throw new km3Exception(17, Tag, "Logarithm(string Tag)", Errors.ArgumentOutOfRange);
                    // Math.Log(a, b) takes b as the base.
                    return Math.Log(a, b).ToString();
                }
                else throw new km3Exception(17, Tag, "Logarithm(string Tag)", Errors.NoOverloadParams(Tags[17].Name, s.Length));
            }

            /// <summary>
            /// Median of the expanded arguments: sorted numerically, the middle one for an odd
            /// count, otherwise the mean of the two middle ones. Example: 3, 1, 2, 10 sort to 1, 2,
            /// 3, 10 and give 2.5.
            /// </summary>
            public static string Median(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 1) throw new km3Exception(19, Tag, "Median(string Tag)", Errors.NoOverloadParams(Tags[19].Name, s.Length));
                for (int i = 0; i <= s.GetUpperBound(0); i++)
                {
                    s[i] = ReadTags(s[i]);
                    if (!s[i].IsNumeric()) throw new km3Exception(19, Tag, "Median(string Tag)", Errors.ImplicitStringToDecimal);
                }
                // A numeric comparer so "10" sorts after "9".
                StringComparer sc = new StringComparer(StringCompareMode.Numeric);
                Sorting.Sort(ref s, sc);
                int i2;
                // For an odd count the middle value is returned as its expanded text, without
                // reformatting.
                if (s.Length.IsOdd())
                {
                    i2 = ((s.Length + 1) / 2) - 1;
                    return s[i2];
                }
                else
                {
                    i2 = (s.Length / 2) - 1;
                    double a = double.Parse(s[i2]) + double.Parse(s[i2 + 1]);
                    return (a / 2).ToString();
                }
            }

            /// <summary>
            /// Arithmetic mean of all expanded arguments; any non-number throws.
            /// </summary>
            public static string Mean(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 1) throw new km3Exception(20, Tag, "Mean(string Tag)", Errors.NoOverloadParams(Tags[20].Name, s.Length));
                double total = 0;
                for (int i = 0; i <= s.GetUpperBound(0); i++)
                {
                    double compute;
                    if (!double.TryParse(ReadTags(s[i]), out compute)) throw new km3Exception(20, Tag, "Mean(string Tag)", Errors.ImplicitStringToDecimal);
                    total += compute;
                }
                return (total / s.Length).ToString();
            }

            /// <summary>
            /// Largest expanded argument; the first value seeds the result, so an all-negative list
            /// is handled.
            /// </summary>
            public static string Max(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 1) throw new km3Exception(22, Tag, "Max(string Tag)", Errors.NoOverloadParams(Tags[22].Name, s.Length));
                // The seed 0 is replaced at i == 0 before any comparison.
                double max = 0;
                for (int i = 0; i <= s.GetUpperBound(0); i++)
                {
                    double compute;
                    if (double.TryParse(ReadTags(s[i]), out compute))
                    {
                        if (i == 0 || compute > max) max = compute;
                    }
                    else throw new km3Exception(22, Tag, "Max(string Tag)", Errors.ImplicitStringToDecimal);
                }
                return max.ToString();
            }

            /// <summary>
            /// Smallest expanded argument; the first value seeds the result.
            /// </summary>
            public static string Min(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 1) throw new km3Exception(23, Tag, "Min(string Tag)", Errors.NoOverloadParams(Tags[23].Name, s.Length));
                double min = 0;
                for (int i = 0; i <= s.GetUpperBound(0); i++)
                {
                    double compute;
                    if (double.TryParse(ReadTags(s[i]), out compute))
                    {
                        if (i == 0 || compute < min) min = compute;
                    }
                    else throw new km3Exception(23, Tag, "Min(string Tag)", Errors.ImplicitStringToDecimal);
                }
                return min.ToString();
            }

            /// <summary>
            /// Writes the most frequent values of the numeric arguments into an array named by the
            /// first argument, which must start with '&amp;', and returns an empty string. Example:
            /// "[mode,&amp;arr,1,2,2,3,3]" leaves arr holding 2 and 3.
            /// </summary>
            public static string Mode(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 2) throw new km3Exception(21, Tag, "Mode(string Tag)", Errors.NoOverloadParams(Tags[21].Name, s.Length));
                int ind;
                // The array name after '&' is expanded before lookup, so it can come from a tag.
                if (s[0].CharAt(0) == "&")
                {
                    s[0] = ReadTags(s[0].Substring(1));
                    ind = FindArrayIndex(s[0], 0);
                }
                else throw new km3Exception(21, Tag, 1, "Mode(string Tag)", Errors.ReferencedParameter(1));
                // One slot for each number after the array reference.
                double[] ds = new double[s.Length - 1];
                for (int i = 1; i <= s.GetUpperBound(0); i++)
                {
                    s[i] = ReadTags(s[i]);
                    if (!double.TryParse(s[i], out ds[i - 1])) throw new km3Exception(21, Tag, i, "Mode(string Tag)", Errors.ImplicitStringToDecimal);
                }
                // Sorting puts equal values next to each other so each value's count is one run.
                Sorting.Sort(ref ds);
                double[] r = new double[] { ds[0] };
                // Runs in the sorted data are compared with the best count so far. A tie appends
                // to the result, and a longer run replaces it. The pass one past the end closes
                // the last run.
                int maxcount = 0, count = 1;
                for (int i = 1; i <= ds.Length; i++)
                {
                    if (i < ds.Length && ds[i - 1] == ds[i])
                    {
                        count++;
                        continue;
                    }
                    else if (maxcount < count)
                    {
                        maxcount = count;
                        count = 1;
                        r = new double[] { ds[i - 1] };
                    }
                    else if (maxcount == count)
                    {
                        count = 1;
                        PArray.IncrementArray(ref r);
                        r[r.GetUpperBound(0)] = ds[i - 1];
                    }
                    else count = 1;
                }
                // The array is emptied and its template cleared, so reads past the results
                // evaluate an empty template and give an empty string.
                vArrays[ind].Reset();
                vArrays[ind].Template = string.Empty;
                for (int i = 0; i <= r.GetUpperBound(0); i++)
                    vArrays[ind].AddValue(r[i].ToString());
                return string.Empty;
            }

            /// <summary>
            /// Remainder of two expanded decimals; C#'s % keeps the sign of the first, so -7 and 3
            /// give -1.
            /// </summary>
            public static string Mod(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 2)
                {
                    s[0] = ReadTags(s[0]); s[1] = ReadTags(s[1]);
                    double i1;
                    if (!double.TryParse(s[0], out i1)) throw new km3Exception(45, Tag, 1, "Mod(string Tag)", Errors.ImplicitStringToDecimal);
                    double i2;
                    if (!double.TryParse(s[1], out i2)) throw new km3Exception(45, Tag, 2, "Mod(string Tag)", Errors.ImplicitStringToDecimal);
                    // A divisor of 0 gives NaN for doubles rather than an exception.
                    return (i1 % i2).ToString();
                }
                else throw new km3Exception(45, Tag, "Mod(string Tag)", Errors.NoOverloadParams(Tags[45].Name, s.Length));
            }

            /// <summary>
            /// Natural logarithm of one expanded number; negative input throws.
            /// </summary>
            public static string NaturalLog(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    double a;
                    if (double.TryParse(ReadTags(s[0]), out a))
                    {
                        if (a < 0) throw new km3Exception(18, Tag, "NaturalLog(string Tag)", Errors.ArgumentOutOfRange);
                        return Math.Log(a, Math.E).ToString();
                    }
                    else throw new km3Exception(18, Tag, "NaturalLog(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else throw new km3Exception(18, Tag, "NaturalLog(string Tag)", Errors.NoOverloadParams(Tags[18].Name, s.Length));
            }

            /// <summary>
            /// First expanded argument raised to the power of the second.
            /// </summary>
            public static string Power(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 2)
                {
                    double a;
                    if (!double.TryParse(ReadTags(s[0]), out a)) throw new km3Exception(25, Tag, 1, "Power(string Tag)", Errors.ImplicitStringToDecimal);
                    double p;
                    if (!double.TryParse(ReadTags(s[1]), out p)) throw new km3Exception(25, Tag, 2, "Power(string Tag)", Errors.ImplicitStringToDecimal);
                    return Math.Pow(a, p).ToString();
                }
                else throw new km3Exception(25, Tag, "Power(string Tag)", Errors.NoOverloadParams(Tags[25].Name, s.Length));
            }

            /// <summary>
            /// Takes exactly one argument and returns "false" without reading it.
            /// </summary>
            public static string TorraliaFlag(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    return "false";
                }
                else throw new km3Exception(53, Tag, "TorraliaFlag(string Tag)", Errors.NoOverloadParams(Tags[53].Name, s.Length));
            }

            /// <summary>
            /// Random number between two expanded bounds, keeping as many decimal places as the
            /// more precise bound. Example: "[r,0.5,1.25]" scales both bounds by 100, draws between
            /// 50 and 125, and divides the result by 100.
            /// </summary>
            public static string Random(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 2)
                {
                    ReadTagsAll(ref s);
                    double ms;
                    if (!double.TryParse(s[0], out ms)) throw new km3Exception(27, Tag, 1, "Random(string Tag)", Errors.ImplicitStringToDecimal);
                    double ms2;
                    if (!double.TryParse(s[1], out ms2)) throw new km3Exception(27, Tag, 2, "Random(string Tag)", Errors.ImplicitStringToDecimal);
                    int i1, i2;
                    // Decimal places are counted from the text after the first '.' of each bound.
                    int i = s[0].IndexOf(".");
                    if (i == -1) i1 = 0;
                    else i1 = s[0].Substring(i + 1).Length;
                    i = s[1].IndexOf(".");
                    if (i == -1) i2 = 0;
                    else i2 = s[1].Substring(i + 1).Length;
                    i = Math.Max(i1, i2);
                    if (i == 0) return PNum.Random((int)ms, (int)ms2).ToString();
                    else
                    {
                        // The scaled bounds are cast to int, which drops any fraction left after
                        // scaling.
                        ms *= Math.Pow(10, i);
                        ms2 *= Math.Pow(10, i);
                        return (PNum.Random((int)ms, (int)ms2) / Math.Pow(10, i)).ToString();
                    }
                }
                else throw new km3Exception(27, Tag, "Random(string Tag)", Errors.NoOverloadParams(Tags[27].Name, s.Length));
            }

            /// <summary>
            /// Removes override tags from expanded text. When the argument is only a syllable tag,
            /// the flag makes the syllable tags strip tags from the syllable text alone, so tags
            /// produced by their start and end arguments survive.
            /// </summary>
            public static string RemoveTags(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    // IsOnlySyllable decides which of the two ways is used.
                    if (IsOnlySyllable(s[0]))
                    {
                        SpecialRemoveTags = true;
                        s[0] = ReadTags(s[0]);
                        SpecialRemoveTags = false;
                        return s[0];
                    }
                    // Any other argument is expanded first, then all tags in the result are
                    // removed.
                    return Torralia.IO.Scripting.ASS.Tags.RemoveTags(ReadTags(s[0]));
                }
                else throw new km3Exception(52, Tag, "RemoveTags(string Tag)", Errors.NoOverloadParams(Tags[52].Name, s.Length));
            }

            /// <summary>
            /// True for exactly "[s]" or "[syl]", or for text beginning "[s," or "[syl," whose
            /// first closing ']' outside quotes is its last character. Another '[' outside quotes
            /// clears the flag, so nested tags in the arguments give false.
            /// </summary>
            private static bool IsOnlySyllable(string s)
            {
                // Names are built from the table entries for the s and syl tags.
                if (s == "[" + Tags[34].Name + "]" || s == "[" + Tags[42].Name + "]") return true;

                SkipString Skip = new SkipString("\"", "\"");
                Skip.AddIgnore("\\\"");

                // isSyll can be set only at index 0, so the text must begin with the syllable tag.
                bool isSyll = false;
                for (int i = 0; i < s.Length; i++)
                {
                    bool SkipRC = Skip.CheckSkip(s, i);
                    if (i == 0 && !SkipRC && s.SafeSubstring(i, Tags[34].Name.Length + 2) == "[" + Tags[34].Name + ",") isSyll = true;
                    else if (i == 0 && !SkipRC && s.SafeSubstring(i, Tags[42].Name.Length + 2) == "[" + Tags[42].Name + ",") isSyll = true;
                    else if (!SkipRC && s.SafeSubstring(i, 1) == "[") isSyll = false;
                    else if (!SkipRC && s.SafeSubstring(i, 1) == "]")
                    {
                        // The first unquoted ']' decides: true only if it ends the text and no
                        // other '[' came before it.
                        if (isSyll && (i == s.Length - 1)) return true;
                        return false;
                    }
                }
                return false;
            }

            /// <summary>
            /// Sine of one expanded number, in radians unless the second argument is "1" or
            /// "degrees".
            /// </summary>
            public static string Sine(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double i;
                    if (double.TryParse(s[0], out i))
                    {
                        return Math.Sin(i).ToString();
                    }
                    else throw new km3Exception(30, Tag, 1, "Sine(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else if (s.Length == 2)
                {
                    s[0] = ReadTags(s[0]);
                    if (s[1] == "0" || s[1] == "radians")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            return Math.Sin(i).ToString();
                        }
                        else throw new km3Exception(30, Tag, 1, "Sine(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else if (s[1] == "1" || s[1] == "degrees")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            i *= Math.PI / 180;
                            return Math.Sin(i).ToString();
                        }
                        else throw new km3Exception(30, Tag, 1, "Sine(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else throw new km3Exception(30, Tag, 2, "Sine(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(30, Tag, "Sine(string Tag)", Errors.NoOverloadParams(Tags[30].Name, s.Length));
            }

            /// <summary>
            /// Square root of one expanded number; Math.Sqrt returns NaN for negative input.
            /// </summary>
            public static string SquareRoot(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    double a;
                    if (!double.TryParse(ReadTags(s[0]), out a)) throw new km3Exception(26, Tag, 1, "SquareRoot(string Tag)", Errors.ImplicitStringToDecimal);
                    return Math.Sqrt(a).ToString();
                }
                else throw new km3Exception(26, Tag, "SquareRoot(string Tag)", Errors.NoOverloadParams(Tags[26].Name, s.Length));
            }

            /// <summary>
            /// Start time of the source dialogue line through UnFormatTime; the default Event start
            /// "[start]" uses it.
            /// </summary>
            public static string Start(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0) return TimeFormat.UnFormatTime(vOldScript.Events[cLine].StartTime.Time).ToString();
                else throw new km3Exception(48, Tag, "Start(string Tag)", Errors.NoOverloadParams(Tags[48].Name, s.Length));
            }

            /// <summary>
            /// Style of the source dialogue line, not the override set by an Event.
            /// </summary>
            public static string Style(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    return vOldScript.Events[cLine].Style;
                }
                else throw new km3Exception(29, Tag, "Style(string Tag)", Errors.NoOverloadParams(Tags[29].Name, s.Length));
            }

            /// <summary>
            /// Substring of expanded text from an expanded start index, with an optional length,
            /// using SafeSubstring.
            /// </summary>
            public static string SubString(string Tag)
            {
                // Split without trimming or dropping empty pieces, so spaces in the first argument
                // are kept.
                string[] s = Tag.SplitString(",", aSkip);
                if (s.Length == 2)
                {
                    int i;
                    if (!int.TryParse(ReadTags(s[1]), out i)) throw new km3Exception(15, Tag, 2, "SubString(string Tag)", Errors.ImplicitStringToInteger);
                    return ReadTags(s[0]).SafeSubstring(i);
                }
                else if (s.Length == 3)
                {
                    int i, j;
                    if (!int.TryParse(ReadTags(s[1]), out i)) throw new km3Exception(15, Tag, 2, "SubString(string Tag)", Errors.ImplicitStringToInteger);
                    if (!int.TryParse(ReadTags(s[2]), out j)) throw new km3Exception(15, Tag, 3, "SubString(string Tag)", Errors.ImplicitStringToInteger);
                    return ReadTags(s[0]).SafeSubstring(i, j);
                }
                else throw new km3Exception(15, Tag, "SubString(string Tag)", Errors.NoOverloadParams(Tags[15].Name, s.Length));
            }

            /// <summary>
            /// In line mode 2 returns the current character and takes no arguments. Otherwise, with
            /// no arguments it returns the current timing's syllable text including tags; with one
            /// or two arguments each character is wrapped in those texts through
            /// PerCharacterSyllable, whitespace included.
            /// </summary>
            public static string Syllable(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                // Line mode 2 reads the character at cCharacterIndexSpace, which
                // ProcessEventTemplate sets for each character.
                if (vTemplates[cTemplate].LineMode == 2)
                {
                    if (s.Length == 0)
                    {
                        return cKaraLine.Timings[cSyllablePause].Character(cCharacterIndexSpace);
                    }
                    else throw new km3Exception(34, Tag, "Syllable(string Tag)", Errors.NoOverloadParams(Tags[34].Name, s.Length));
                }
                // SpecialRemoveTags is set by the rt tag, which strips tags from this syllable
                // text only.
                if (s.Length == 0)
                {
                    if (SpecialRemoveTags) return Torralia.IO.Scripting.ASS.Tags.RemoveTags(cKaraLine.Timings[cSyllablePause].Syllable);
                    else return cKaraLine.Timings[cSyllablePause].Syllable;
                }
                else if (s.Length == 1)
                {
                    return PerCharacterSyllable(s[0], "", true);
                }
                else if (s.Length == 2)
                {
                    return PerCharacterSyllable(s[0], s[1], true);
                }
                else throw new km3Exception(34, Tag, "Syllable(string Tag)", Errors.NoOverloadParams(Tags[34].Name, s.Length));
            }

            /// <summary>
            /// Counts non-pause syllables by default or "0"/"nopause", or all timings with
            /// "1"/"pause"; a line with no timings gives "0".
            /// </summary>
            public static string SyllableCount(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    if (cKaraLine.Timings.Length == 0) return "0";
                    int s2 = 0;
                    for (int i = 0; i <= cKaraLine.Timings.GetUpperBound(0); i++)
                        if (cKaraLine.Timings[i].SyllableNoTagsOrSpecialCharacters != string.Empty) s2++;
                    return s2.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "nopause")
                    {
                        if (cKaraLine.Timings.Length == 0) return "0";
                        int s2 = 0;
                        for (int i = 0; i <= cKaraLine.Timings.GetUpperBound(0); i++)
                            if (cKaraLine.Timings[i].SyllableNoTagsOrSpecialCharacters != string.Empty) s2++;
                        return s2.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "pause") return cKaraLine.Timings.Length.ToString();
                    else throw new km3Exception(33, Tag, 1, "SyllableCount(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(33, Tag, "SyllableCount(string Tag)", Errors.NoOverloadParams(Tags[33].Name, s.Length));
            }

            public static string SyllableDuration(string Tag)
            {
                // With no arguments returns the current timing's duration times 10; one argument
                // is a syllable index ignoring pauses, and two are a mode and an index.
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                    return ((cKaraLine.Timings[cSyllablePause].Time) * 10).ToString();
                else if (s.Length == 1)
                {
                    int ct;
                    if (!int.TryParse(ReadTags(s[0]), out ct)) throw new km3Exception(24, Tag, 1, "SyllableDuration(string Tag)", Errors.ImplicitStringToInteger);
                    ct = Math.Max(0, ct);
                    return SyllDurNoPause(ct);
                }
                else if (s.Length == 2)
                {
                    int ct;
                    if (!int.TryParse(ReadTags(s[1]), out ct)) throw new km3Exception(24, Tag, 1, "SyllableDuration(string Tag)", Errors.ImplicitStringToInteger);
                    if (s[0] == "0" || s[0] == "nopause")
                    {
                        ct = Math.Max(0, ct);
                        return SyllDurNoPause(ct);
                    }
                    else if (s[0] == "1" || s[0] == "pause")
                    {
                        ct = ct.MaxMin(0, cKaraLine.Timings.GetUpperBound(0));
                        return (cKaraLine.Timings[ct].Time * 10).ToString();
                    }
                    else throw new km3Exception(24, Tag, 1, "SyllableDuration(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(24, Tag, "SyllableDuration(string Tag)", Errors.NoOverloadParams(Tags[24].Name, s.Length));
            }

            /// <summary>
            /// Returns the duration times 10 of the syllable at the given index counting only
            /// non-pause timings. Example: timings "a" 20, a pause of 10 and "b" 30 give 300 for
            /// index 1. An index past the end returns the last syllable's value.
            /// </summary>
            private static string SyllDurNoPause(int index)
            {
                int j = 0;
                int lind = -1;
                for (int i = 0; i <= cKaraLine.Timings.GetUpperBound(0); i++)
                {
                    if (cKaraLine.Timings[i].SyllableNoTagsOrSpecialCharacters != string.Empty)
                    {
                        if (index == j) return (cKaraLine.Timings[i].Time * 10).ToString();
                        j++;
                        lind = i;
                    }
                }
                // A line with no syllables returns "0".
                if (lind == -1) return "0";
                return (cKaraLine.Timings[lind].Time * 10).ToString();
            }

            /// <summary>
            /// Entry 0 of the tag table, reached for any bracket that names no tag. "[n]" returns
            /// the running time times 10 through the timing at cSyllablePause + n - 1, so "[0]"
            /// reads through the previous timing and "[1]" through the current one, clamped to the
            /// range -1 to the last index. A second argument "nopause" counts n in syllables,
            /// skipping pauses.
            /// </summary>
            public static string SyllableTimeOffset(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                int i;
                // A first argument that does not expand to an integer is reported as InvalidTag,
                // which is how unknown tag names reach the user.
                if (s.Length > 0 && int.TryParse(ReadTags(s[0]), out i))
                {
                    if (s.Length == 1)
                    {
                        // Counting includes pauses in this form.
                        i = (cSyllablePause + i - 1).MaxMin(-1, cKaraLine.Timings.GetUpperBound(0));
                        return (cKaraLine.TotalTime(i) * 10).ToString();
                    }
                    else if (s.Length == 2)
                    {
                        if (s[1] == "0" || s[1] == "nopause")
                        {
                            i = SyllableTimeOffsetIndex(i);
                            return (cKaraLine.TotalTime(i) * 10).ToString();
                        }
                        else if (s[1] == "1" || s[1] == "pause")
                        {
                            i = (cSyllablePause + i - 1).MaxMin(-1, cKaraLine.Timings.GetUpperBound(0));
                            return (cKaraLine.TotalTime(i) * 10).ToString();
                        }
                        else throw new km3Exception(0, Tag, 2, "SyllableTimeOffset(string Tag)", Errors.ArgumentOutOfRange);
                    }
                    else throw new km3Exception(0, Tag, "SyllableTimeOffset(string Tag)", Errors.NoOverloadParams("integer", s.Length));
                }
                else
                {
                    // Splits into at most two parts so the error can show the name and the rest of
                    // the tag.
                    string[] p = Tag.SplitString(",", 2, aSkip, psso);
                    if (p.Length == 0) throw new km3Exception(string.Empty, string.Empty, "SyllableTimeOffset(string Tag)", Errors.InvalidTag);
                    else if (p.Length == 1) throw new km3Exception(p[0], string.Empty, "SyllableTimeOffset(string Tag)", Errors.InvalidTag);
                    else throw new km3Exception(p[0], p[1], "SyllableTimeOffset(string Tag)", Errors.InvalidTag);
                }
            }

            /// <summary>
            /// Moves n syllables from the current timing while skipping pauses: each pause met on
            /// the way extends the range by one. The result is then reduced by 1 and clamped, as in
            /// the pause form. With n = 0 it returns the index before the current timing.
            /// </summary>
            private static int SyllableTimeOffsetIndex(int index)
            {
                if (index < 0)
                {
                    index = cSyllablePause + index;
                    // i2 grows more negative for each pause met, which pushes the target further
                    // back.
                    int i2 = 0;
                    // The bound index + i2 moves as pauses are counted, so a pause found on the
                    // way extends the walk.
                    for (int i = cSyllablePause - 1; i >= index + i2; i--)
                        if (i >= 0 && i <= cKaraLine.Timings.GetUpperBound(0) && cKaraLine.Timings[i].SyllableNoTagsOrSpecialCharacters == string.Empty)
                            i2--;
                    return (index + i2 - 1).MaxMin(-1, cKaraLine.Timings.GetUpperBound(0));
                }
                else if (index > 0)
                {
                    index = cSyllablePause + index;
                    int i2 = 0;
                    // Moving forward works the same way, with i2 growing for each pause met.
                    for (int i = cSyllablePause + 1; i <= index + i2; i++)
                        if (i >= 0 && i <= cKaraLine.Timings.GetUpperBound(0) && cKaraLine.Timings[i].SyllableNoTagsOrSpecialCharacters == string.Empty)
                            i2++;
                    return (index + i2 - 1).MaxMin(-1, cKaraLine.Timings.GetUpperBound(0));
                }
                // An offset of 0 points at the timing before the current one, as "[0]" does in the
                // pause form.
                return cSyllablePause - 1;
            }

            /// <summary>
            /// Wraps each character of the current syllable in ReadTags(Start) and ReadTags(End),
            /// expanded again for each character so tags such as [cindex] see that character.
            /// Whitespace characters are wrapped only when IsSpace is true and are otherwise copied
            /// bare; a trailing whitespace character is left out when IsSpace is false. After the
            /// last character, whatever Character(i + 1) returns is appended.
            /// </summary>
            private static string PerCharacterSyllable(string Start, string End, bool IsSpace)
            {
                cCharacterS = -1;
                cCharacterIndex = -1;
                // The loop runs over the stripped text, while the characters returned come from
                // the timing through Character(i), which may include tags.
                string temp = cKaraLine.Timings[cSyllablePause].SyllableNoTagsOrSpecialCharacters;
                string r = string.Empty;
                for (int i = 0; i < temp.Length; i++)
                {
                    cCharacterIndexSpace = i;
                    cCharacterSpaceS = i;
                    string temp2 = cKaraLine.Timings[cSyllablePause].Character(i);
                    // Positions FindIndex reports as whitespace do not advance cCharacterS or
                    // cCharacterIndex.
                    if (temp.FindIndex(i, PString.WhiteSpace) >= 0)
                    {
                        if (i == temp.Length - 1)
                        {
                            if (IsSpace)
                            {
                                if (SpecialRemoveTags) r += ReadTags(Start) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(temp2) + ReadTags(End) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(cKaraLine.Timings[cSyllablePause].Character(i + 1));
                                else r += ReadTags(Start) + temp2 + ReadTags(End) + cKaraLine.Timings[cSyllablePause].Character(i + 1);
                            }
                        }
                        else
                        {
                            if (IsSpace)
                            {
                                if (SpecialRemoveTags) r += ReadTags(Start) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(temp2) + ReadTags(End);
                                else r += ReadTags(Start) + temp2 + ReadTags(End);
                            }
                            else
                            {
                                if (SpecialRemoveTags) r += Torralia.IO.Scripting.ASS.Tags.RemoveTags(temp2);
                                else r += temp2;
                            }
                        }
                    }
                    else
                    {
                        // Both counters start at -1, so the first non-whitespace character reads
                        // 0.
                        cCharacterS += 1;
                        cCharacterIndex += 1;
                        // The last character also appends Character(i + 1), the timing's text past
                        // the stripped text.
                        if (i == temp.Length - 1)
                        {
                            if (SpecialRemoveTags) r += ReadTags(Start) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(temp2) + ReadTags(End) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(cKaraLine.Timings[cSyllablePause].Character(i + 1));
                            else r += ReadTags(Start) + temp2 + ReadTags(End) + cKaraLine.Timings[cSyllablePause].Character(i + 1);
                        }
                        else
                        {
                            if (SpecialRemoveTags) r += ReadTags(Start) + Torralia.IO.Scripting.ASS.Tags.RemoveTags(temp2) + ReadTags(End);
                            else r += ReadTags(Start) + temp2 + ReadTags(End);
                        }
                    }
                }
                // Resets the in-syllable offsets so CurrentCharacter reads the syllable-level
                // count again after this expansion.
                cCharacterS = 0;
                cCharacterSpaceS = 0;
                return r;
            }

            /// <summary>
            /// Like Syllable with arguments, but leaves whitespace characters unwrapped; not
            /// allowed in line mode 2. Missing start or end texts are empty.
            /// </summary>
            public static string SyllableNoSpace(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (vTemplates[cTemplate].LineMode == 2) throw new km3Exception(42, Tag, "SyllableNoSpace(string Tag)", Errors.InvalidLinePerCharacter);
                if (s.Length == 0)
                    return PerCharacterSyllable(string.Empty, string.Empty, false);
                else if (s.Length == 1)
                    return PerCharacterSyllable(s[0], string.Empty, false);
                else if (s.Length == 2)
                    return PerCharacterSyllable(s[0], s[1], false);
                else throw new km3Exception(42, Tag, "SyllableNoSpace(string Tag)", Errors.NoOverloadParams(Tags[42].Name, s.Length));
            }

            /// <summary>
            /// Returns the current timing's last character and what follows it when that character
            /// ends with whitespace or with "\h", otherwise an empty string; not allowed in line
            /// mode 2.
            /// </summary>
            public static string SyllableSpace(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (vTemplates[cTemplate].LineMode == 2) throw new km3Exception(43, Tag, "SyllableSpace(string Tag)", Errors.InvalidLinePerCharacter);
                if (s.Length == 0)
                {
                    int k = cKaraLine.Timings[cSyllablePause].Length - 1;
                    string item = cKaraLine.Timings[cSyllablePause].Character(k);
                    // The two-character test uses index 0 when the character text is shorter than
                    // two.
                    if (item.FindIndex(item.Length - 1, PString.WhiteSpace) >= 0 || item.Substring(item.Length - 2 < 0 ? 0 : item.Length - 2) == @"\h")
                        return item + cKaraLine.Timings[cSyllablePause].Character(k + 1);
                    else return string.Empty;
                }
                else throw new km3Exception(43, Tag, "SyllableSpace(string Tag)", Errors.NoOverloadParams(Tags[43].Name, s.Length));
            }

            /// <summary>
            /// Concatenates the syllables before the current timing, tags included, plus in line
            /// mode 2 the characters before the current one. Optional first and second arguments
            /// are expanded and placed before and after, but only when there is text to the left.
            /// </summary>
            public static string SyllableLeft(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 3)
                {
                    string left = string.Empty;
                    for (int i = 0; i < cSyllablePause; i++)
                    {
                        left += cKaraLine.Timings[i].Syllable;
                    }
                    if (vTemplates[cTemplate].LineMode == 2)
                    {
                        for (int i = 0; i < cCharacterIndexSpace; i++)
                        {
                            left += cKaraLine.Timings[cSyllablePause].Character(i);
                        }
                    }
                    // An empty result skips the wrappers, so no stray text is added at the start
                    // of a line.
                    if (s.Length == 0 || left == string.Empty) return left;
                    else if (s.Length == 1)
                        return ReadTags(s[0]) + left;
                    else return ReadTags(s[0]) + left + ReadTags(s[1]);
                }
                else throw new km3Exception(31, Tag, "SyllableLeft(string Tag)", Errors.NoOverloadParams(Tags[31].Name, s.Length));
            }

            /// <summary>
            /// Mirrors SyllableLeft: characters after the current one in line mode 2, then every
            /// later syllable, with optional wrappers added only when the result is not empty.
            /// </summary>
            public static string SyllableRight(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length < 3)
                {
                    string right = string.Empty;
                    // The loop runs up to the timing length, so Character at the length is
                    // included, matching what PerCharacterSyllable appends after the last
                    // character.
                    if (vTemplates[cTemplate].LineMode == 2)
                    {
                        int len = cKaraLine.Timings[cSyllablePause].Length;
                        for (int i = cCharacterIndexSpace + 1; i <= len; i++)
                        {
                            right += cKaraLine.Timings[cSyllablePause].Character(i);
                        }
                    }
                    for (int i = cSyllablePause + 1; i <= cKaraLine.Timings.GetUpperBound(0); i++)
                    {
                        right += cKaraLine.Timings[i].Syllable;
                    }
                    if (s.Length == 0 || right == string.Empty) return right;
                    else if (s.Length == 1)
                        return ReadTags(s[0]) + right;
                    else return ReadTags(s[0]) + right + ReadTags(s[1]);
                }
                else throw new km3Exception(32, Tag, "SyllableRight(string Tag)", Errors.NoOverloadParams(Tags[32].Name, s.Length));
            }

            /// <summary>
            /// Tangent of one expanded number, in radians unless the second argument is "1" or
            /// "degrees".
            /// </summary>
            public static string Tan(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    s[0] = ReadTags(s[0]);
                    double i;
                    if (double.TryParse(s[0], out i))
                    {
                        return Math.Tan(i).ToString();
                    }
                    else throw new km3Exception(35, Tag, 1, "Tan(string Tag)", Errors.ImplicitStringToDecimal);
                }
                else if (s.Length == 2)
                {
                    s[0] = ReadTags(s[0]);
                    if (s[1] == "0" || s[1] == "radians")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            return Math.Tan(i).ToString();
                        }
                        else throw new km3Exception(35, Tag, 1, "Tan(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else if (s[1] == "1" || s[1] == "degrees")
                    {
                        double i;
                        if (double.TryParse(s[0], out i))
                        {
                            i *= Math.PI / 180;
                            return Math.Tan(i).ToString();
                        }
                        else throw new km3Exception(35, Tag, 1, "Tan(string Tag)", Errors.ImplicitStringToDecimal);
                    }
                    else throw new km3Exception(35, Tag, 2, "Tan(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(35, Tag, "Tan(string Tag)", Errors.NoOverloadParams(Tags[35].Name, s.Length));
            }

            /// <summary>
            /// Duration of the working event from UnFormatTime by default or "0"/"event";
            /// "1"/"ktags" gives the karaoke total times 10.
            /// </summary>
            public static string Time(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 0)
                {
                    int i = TimeFormat.UnFormatTime(cEvent.EndTime.Time) - TimeFormat.UnFormatTime(cEvent.StartTime.Time);
                    return i.ToString();
                }
                else if (s.Length == 1)
                {
                    if (s[0] == "0" || s[0] == "event")
                    {
                        int i = TimeFormat.UnFormatTime(cEvent.EndTime.Time) - TimeFormat.UnFormatTime(cEvent.StartTime.Time);
                        return i.ToString();
                    }
                    else if (s[0] == "1" || s[0] == "ktags")
                    {
                        // Karaoke times are multiplied by 10 to match the event time units used
                        // elsewhere.
                        return (cKaraLine.TotalTime() * 10).ToString();
                    }
                    else throw new km3Exception(36, Tag, 1, "Time(string Tag)", Errors.ArgumentOutOfRange);
                }
                else throw new km3Exception(36, Tag, "Time(string Tag)", Errors.NoOverloadParams(Tags[36].Name, s.Length));
            }

            /// <summary>
            /// Converts one expanded hex string to its decimal value.
            /// </summary>
            public static string ToDec(string Tag)
            {
                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    return PNum.ChangeBase.HexToDecimal(ReadTags(s[0])).ToString();
                }
                else throw new km3Exception(8, Tag, "ToDec(string Tag)", Errors.NoOverloadParams(Tags[8].Name, s.Length));
            }

            /// <summary>
            /// Converts one expanded integer to hex with 2 digits, or with the digit count given as
            /// a second argument.
            /// </summary>
            public static string ToHex(string Tag)
            {

                string[] s = Tag.SplitString(",", aSkip, psso);
                if (s.Length == 1)
                {
                    int i;
                    if (!int.TryParse(ReadTags(s[0]), out i)) throw new km3Exception(11, Tag, 1, "ToHex(string Tag)", Errors.ImplicitStringToInteger);
                    return PNum.ChangeBase.DecimalToHex(i, 2);
                }
                else if (s.Length == 2)
                {
                    int d, l;
                    if (!int.TryParse(ReadTags(s[0]), out d)) throw new km3Exception(11, Tag, 1, "ToHex(string Tag)", Errors.ImplicitStringToInteger);
                    // The digit count is parsed as written, not expanded.
                    if (!int.TryParse(s[1], out l)) throw new km3Exception(11, Tag, 2, "ToHex(string Tag)", Errors.ImplicitStringToInteger);
                    return PNum.ChangeBase.DecimalToHex(d, l);
                }
                else throw new km3Exception(11, Tag, "ToHex(string Tag)", Errors.NoOverloadParams(Tags[11].Name, s.Length));
            }

            /// <summary>
            /// Accepts any arguments and returns an empty string.
            /// </summary>
            public static string AllTimes(string Tag)
            {
                return "";
            }

            /// <summary>
            /// Expands each element of the array in place.
            /// </summary>
            private static void ReadTagsAll(ref string[] s)
            {
                for (int i = 0; i <= s.GetUpperBound(0); i++)
                    s[i] = ReadTags(s[i]);
            }
            /// <summary>
            /// Expands elements from StartIndex onward, leaving earlier ones as written.
            /// </summary>
            private static void ReadTagsAll(ref string[] s, int StartIndex)
            {
                for (int i = StartIndex; i <= s.GetUpperBound(0); i++)
                    s[i] = ReadTags(s[i]);
            }
        }

        /// <summary>
        /// Signature of the progress callbacks that Start calls with the last line index and the
        /// current line index.
        /// </summary>
        public delegate void SetValue(int Value);
    }
}
