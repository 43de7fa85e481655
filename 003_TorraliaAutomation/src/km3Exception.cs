/*
 * Wraps an error raised while processing a km3 tag together with where it happened: the tag, the
 * raw parameter text, the position of the blamed parameter and a location string. It reuses the
 * inner exception's message as its own, so the inner exception must not be null. ErrorDialog reads
 * these read-only properties to build its report.
 */
using System;

namespace Torralia.Automation
{
    internal class km3Exception : Exception
    {
        /// <summary>
        /// 0 means no particular parameter is blamed; only the constructors taking Param change it.
        /// </summary>
        private int vParam = 0;
        private string vTag = string.Empty;
        private string vLocation = string.Empty;
        private string vParams = string.Empty;
        /// <summary>
        /// Stays -1 for the constructors taking a tag string, which is how ErrorDialog knows to
        /// show Tag instead of looking up a name.
        /// </summary>
        private int vTagIndex = -1;

        public km3Exception(int TagIndex, string Params, int Param, string Location, Exception InnerException) : base(InnerException.Message, InnerException)
        {
            this.vTagIndex = TagIndex;
            this.vParam = Param;
            this.vLocation = Location;
            // Resolves the name from KaraokeMaker.Tags, so TagIndex must be a valid index into it.
            this.vTag = KaraokeMaker.Tags[TagIndex].Name;
            this.vParams = Params;
        }

        public km3Exception(int TagIndex, string Params, string Location, Exception InnerException)
            : base(InnerException.Message, InnerException)
        {
            this.vTagIndex = TagIndex;
            this.vLocation = Location;
            this.vTag = KaraokeMaker.Tags[TagIndex].Name;
            this.vParams = Params;
        }

        public km3Exception(string Tag, string Params, string Location, Exception InnerException)
            : base(InnerException.Message, InnerException)
        {
            this.vTag = Tag;
            this.vLocation = Location;
            this.vParams = Params;
        }

        public km3Exception(string Tag, string Params, int Param, string Location, Exception InnerException)
            : base(InnerException.Message, InnerException)
        {
            this.vTag = Tag;
            this.vParam = Param;
            this.vLocation = Location;
            this.vParams = Params;
        }

        public string Tag
        {
            get { return this.vTag; }
        }

        public string Location
        {
            get { return this.vLocation; }
        }

        public int Param
        {
            get { return this.vParam; }
        }

        public int TagIndex
        {
            get { return this.vTagIndex; }
        }

        public string Params
        {
            get { return this.vParams; }
        }
    }
}
