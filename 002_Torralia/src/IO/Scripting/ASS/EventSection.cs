/*
 * Holds the lines of the Events section in an array that PArray.IncrementArray grows by one slot
 * per added line. ReadSection skips the Format header and parses every other line into an Event.
 * WriteSection and ToString emit a fixed Format header followed by each event's text, in stored
 * order.
 */
using System;
using System.IO;

namespace Torralia.IO.Scripting.ASS
{
	public class EventSection : Section
	{
		public EventSection() : base("Events")
		{
			Clear();
		}

		/// <summary>
		/// Passing false starts with one default Dialogue event instead of an empty list.
		/// </summary>
		public EventSection(bool empty) : base("Events")
		{
			if(empty)
			{
				Clear();
			}
			else
			{
				vEvents = new Event[1];
				vEvents[0] = new Event();
			}
		}

		public EventSection(string eventline) : base("Events")
		{
			vEvents = new Event[1];
			vEvents[0] = new Event(eventline);
		}

		public Event this[int index]{
			get { return vEvents[index]; }
			// The setter stores the given object as is, without the cloning that Add performs.
			set { vEvents[index] = value; }
		}

		public int Count{
			get { return vEvents.Length; }
		}

		public void Add()
		{
			PArray.IncrementArray<Event>(ref vEvents);
			vEvents[vEvents.GetUpperBound(0)] = new Event();
		}

		public void Add(string eventline)
		{
			PArray.IncrementArray<Event>(ref vEvents);
			vEvents[vEvents.GetUpperBound(0)] = new Event(eventline);
		}

		/// <summary>
		/// The event is cloned, so later edits to the caller's object don't change the stored copy.
		/// </summary>
		public void Add(Event eventline)
		{
			PArray.IncrementArray<Event>(ref vEvents);
			vEvents[vEvents.GetUpperBound(0)] = (Event)eventline.Clone();
		}

		public void AddRange(Event[] eventlines)
		{
			for(int i=0; i<=eventlines.GetUpperBound(0); i++)
			{
				PArray.IncrementArray<Event>(ref vEvents);
				vEvents[vEvents.GetUpperBound(0)] = (Event)eventlines[i].Clone();
			}
		}

		public void Remove(int index)
		{
			PArray.RemoveItem<Event>(ref vEvents, index);
		}

		public void RemoveEventsOfType(EventType eventType)
		{
			// Walking from the end means removing index i never shifts an index not yet visited.
			for(int i=vEvents.GetUpperBound(0); i>=0; i--)
			{
				if(vEvents[i].EventType == eventType)
				{
					PArray.RemoveItem<Event>(ref vEvents, i);
				}
			}
		}

		public void RemoveEventsOfAllButType(EventType eventType)
		{
			for(int i=vEvents.GetUpperBound(0); i>=0; i--)
			{
				if(vEvents[i].EventType != eventType)
				{
					PArray.RemoveItem<Event>(ref vEvents, i);
				}
			}
		}

		public override void ReadSection(string line)
		{
			// Blank lines are not skipped: each one becomes a Space event and is written back as
			// an empty line.
			if(PString.SafeSubstring(line, 0, 7) != "Format:")
			{
				Add(line);
			}
		}

		public override void Clear()
		{
			vEvents = new Event[0];
		}

		public override void WriteSection(StreamWriter sw)
		{
			sw.WriteLine("[" + Name + "]");
			sw.WriteLine("Format: Layer, Start, End, Style, Actor, MarginL, MarginR, MarginV, Effect, Text");
			for(int i=0; i<=vEvents.GetUpperBound(0); i++)
			{
				sw.WriteLine(vEvents[i].ToString());
			}
		}

		public override bool Empty()
		{
			return vEvents.Length == 0;
		}

		public override object Clone()
		{
			EventSection events;

			// base.Clone shares the event array with the original. Clear gives the copy its own
			// array before the cloned events are added.
			events = (EventSection)base.Clone();
			events.Clear();
			for(int i=0; i<=vEvents.GetUpperBound(0); i++)
			{
				events.Add((Event)vEvents[i].Clone());
			}
			return events;
		}

		public override string ToString()
		{
			string output;

			output = string.Empty;
			output = output + "[" + Name + "]" + Environment.NewLine;
			output = output + "Format: Layer, Start, End, Style, Actor, MarginL, MarginR, MarginV, Effect, Text" + Environment.NewLine;
			for(int i=0; i<=vEvents.GetUpperBound(0); i++)
			{
				output = output + vEvents[i].ToString() + Environment.NewLine;
			}
			return output;
		}

		private Event[] vEvents;
	}
}
