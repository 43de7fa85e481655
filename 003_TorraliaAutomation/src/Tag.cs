/*
 * Binds a name and a declared value type to a delegate that turns a parameter string into output
 * text, and orders these bindings by name.
 */
using System;

namespace Torralia.Automation
{
    enum TagType
    {
        None,
        Integer,
        Decimal,
        String,
        Boolean
    }

    delegate string TagMethod(string Params);

    class Tag: IComparable<Tag>
    {
        private string vName;
        private TagType vTagType;
        private TagMethod vTagMethod;

        public Tag(string Name, TagType TagType, TagMethod TagMethod)
        {
            vName = Name;
            vTagType = TagType;
            vTagMethod = TagMethod;
        }

        //IComparable<Tag> Interface method
        public int CompareTo(Tag other)
        {
            // Uses culture-sensitive string comparison, so sort order follows the current culture
            // rather than ordinal character codes.
            return vName.CompareTo(other.vName);
        }

        public string Name { get { return vName; } }
        public TagType TagType { get { return vTagType; } }

        public string ProcessTag(string Params)
        {
            // Passes Params unchanged to the stored delegate and returns its result; TagType plays
            // no part here.
            return vTagMethod(Params);
        }

    }
}
