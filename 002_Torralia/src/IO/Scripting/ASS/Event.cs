/*
 * Represents one line of the Events section: a Dialogue or Comment line with ten comma-separated
 * fields, a ';' remark, or a blank line. The string constructor picks the kind from the line's
 * prefix and passes the fields to SetEvent, which parses and clamps them. ToString rebuilds the
 * same text form, so a parsed line can be written back.
 */
using System;

namespace Torralia.IO.Scripting.ASS
{
	public class Event : ICloneable
	{
		public Event()
		{
			Clear();
		}

		/// <summary>
		/// The prefix checks are case-sensitive. A line matching none of the four forms becomes a
		/// cleared Dialogue event rather than throwing.
		/// </summary>
		public Event(string eventline)
		{
			if(PString.SafeSubstring(eventline, 0, 9) == "Dialogue:")
			{
				string[] dialogueArray;

				// The text after "Dialogue:" is split on commas with 10 passed as the field count,
				// giving the fields SetEvent reads by position.
				dialogueArray = PString.SplitString(eventline.Substring(9), ",", 10);
				SetEvent(dialogueArray, EventType.Dialogue);
			}
			else
			{
				if(PString.SafeSubstring(eventline, 0, 8) == "Comment:")
				{
					string[] commentArray;

					commentArray = PString.SplitString(eventline.Substring(9), ",", 10);
					SetEvent(commentArray, EventType.Comment);
				}
				else
				{
					if(PString.SafeSubstring(eventline, 0, 1) == ";")
					{
						string[] remarkArray;
						
						remarkArray = new string[1];
						remarkArray[0] = eventline.Substring(1);
						SetEvent(remarkArray, EventType.Remark);
					}
					else
					{
						if(eventline.Trim() == string.Empty)
						{
							string[] spaceArray;
							
							spaceArray = new string[1];
							spaceArray[0] = string.Empty;
							SetEvent(spaceArray, EventType.Space);
						}
						else
						{
							Clear();
						}
					}
				}
			}
		}

		public EventType EventType{
			get { return vType; }
			set { vType = value; }
		}

		public int Layer{
			get { return vLayer; }
			set { vLayer = PNum.EnsureAboveZero(value); }
		}

		public ScriptTime StartTime{
			get { return vStartTime; }
			set { vStartTime = value; }
		}

		public ScriptTime EndTime{
			get { return vEndTime; }
			set { vEndTime = value; }
		}

		public string Style{
			get { return vStyle; }
			// Commas are removed because ToString joins fields with commas, and a comma here would
			// shift every later field when the line is read again; e.g. "Main,Alt" is stored as
			// "MainAlt".
			set { vStyle = PString.RemoveString(value, ",").Trim(); }
		}

		public string Actor{
			get { return vActor; }
			set { vActor = PString.RemoveString(value, ",").Trim(); }
		}

		public int LeftMargin{
			get { return vLeftMargin; }
			set { vLeftMargin = PNum.MaxMin(value, 0, 9999); }
		}

		public int RightMargin{
			get { return vRightMargin; }
			set { vRightMargin = PNum.MaxMin(value, 0, 9999); }
		}

		public int VerticalMargin{
			get { return vVerticalMargin; }
			set { vVerticalMargin = PNum.MaxMin(value, 0, 9999); }
		}

		public string Effect{
			get { return vEffect; }
			set { vEffect = PString.RemoveString(value, ",").Trim(); }
		}

		public string Dialogue{
			get { return vDialogue; }
			set { vDialogue = value; }
		}

		internal int Flag{
			get { return vFlag; }
			set { vFlag = value; }
		}

		private void SetEvent(string[] eventline, EventType type)
		{
			vType = type;
			if((vType == EventType.Dialogue || vType == EventType.Comment) && eventline.Length < 10)
			{
				// A line with fewer than ten fields becomes a blank event of its type.
				Clear();
				// Clear resets the type to Dialogue, so the requested type is set again; a short
				// Comment line stays a Comment.
				vType = type;
			}
			else if(vType == EventType.Dialogue || vType == EventType.Comment)
			{
				// When the text is not a number, TryParse stores 0, so a bad field gives layer 0
				// rather than an earlier value; the three margins behave the same.
				if(int.TryParse(eventline[0].Trim(), out vLayer))
				{
					vLayer = PNum.EnsureAboveZero(vLayer);
				}
				ScriptTime.TryParse(eventline[1], out vStartTime);
				ScriptTime.TryParse(eventline[2], out vEndTime);
				Style = eventline[3].Trim();
				Actor = eventline[4].Trim();
				if(int.TryParse(eventline[5].Trim(), out vLeftMargin))
				{
					vLeftMargin = PNum.MaxMin(vLeftMargin, 0, 9999);
				}
				if(int.TryParse(eventline[6].Trim(), out vRightMargin))
				{
					vRightMargin = PNum.MaxMin(vRightMargin, 0, 9999);
				}
				if(int.TryParse(eventline[7].Trim(), out vVerticalMargin))
				{
					vVerticalMargin = PNum.MaxMin(vVerticalMargin, 0, 9999);
				}
				Effect = eventline[8].Trim();
				vDialogue = eventline[9].Trim();
				vFlag = 0;
			}
			else
			{
				// Remark and Space events keep only their text; their other fields are left unset
				// here, not cleared.
				vDialogue = eventline[0];
			}
		}

		public void Clear()
		{
			vType = EventType.Dialogue;
			vLayer = 0;
			vStartTime = new ScriptTime();
			vEndTime = new ScriptTime();
			vStyle = "Default";
			vActor = "";
			vLeftMargin = 0;
			vRightMargin = 0;
			vVerticalMargin = 0;
			vEffect = "";
			vDialogue = "";
			vFlag = 0;
		}

		public override string ToString()
		{
			// The enum name becomes the prefix, e.g. "Comment: ", matching what the constructor
			// recognizes. Margins are written with AddLeadingZeros at width 4, within the 0..9999
			// clamp.
			if(vType == EventType.Dialogue || vType == EventType.Comment)
			{
				return vType + ": " + vLayer + "," + vStartTime + "," + vEndTime + "," + vStyle + "," + vActor + "," + PNum.AddLeadingZeros(vLeftMargin, 4) + "," + PNum.AddLeadingZeros(vRightMargin, 4) + "," + PNum.AddLeadingZeros(vVerticalMargin, 4) + "," + vEffect + "," + vDialogue;
			}
			else
			{
				if(vType == EventType.Remark)
				{
					return ";" + vDialogue;
				}
			}
			// Space events produce an empty string, which is written as a blank line.
			return string.Empty;
		}

		public object Clone()
		{
			Event eventCopy;

			// Strings are immutable and can be shared. The ScriptTime objects are cloned so edits
			// to the copy's times don't reach the original.
			eventCopy = (Event)this.MemberwiseClone();
			if(vType == EventType.Dialogue || vType == EventType.Comment)
			{
				eventCopy.StartTime = (ScriptTime)vStartTime.Clone();
				eventCopy.EndTime = (ScriptTime)vEndTime.Clone();
			}
			return eventCopy;
		}

		public static Event DefaultEvent{
			get { return vDefaultEvent; }
		}

		/// <summary>
		/// One shared instance; changes made through DefaultEvent are seen by every user of it.
		/// </summary>
		private static readonly Event vDefaultEvent = new Event();

		private EventType vType;
		private int vLayer;
		private ScriptTime vStartTime;
		private ScriptTime vEndTime;
		private string vStyle;
		private string vActor;
		private int vLeftMargin;
		private int vRightMargin;
		private int vVerticalMargin;
		private string vEffect;
		private string vDialogue;
		private int vFlag;
	}
}
