/*
 * Base for script sections. The name supplies the "[Name]" header that subclasses write, and each
 * subclass defines reading, clearing, writing and emptiness. Clone is a shallow memberwise copy.
 */
using System;
using System.IO;

namespace Torralia.IO.Scripting.ASS
{
	public abstract class Section : ICloneable
	{
		public Section(string name)
		{
			vName = name;
		}

		public abstract void ReadSection(string line);

		public abstract void Clear();

		public abstract void WriteSection(StreamWriter sw);

		public abstract bool Empty();

		public string Name{
			get { return vName; }
			set { vName = value; }
		}

		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}

		public override string ToString()
		{
			return vName;
		}

		private string vName;
	}
}
