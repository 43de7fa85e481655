/*
 * Holds the file name and text encoding that every script shares; subclasses supply
 * Save(fileName), and Save() writes back to FileName.
 */
namespace Torralia.IO.Scripting
{
    using System;
    using System.Text;

    public abstract class BaseScript : ICloneable
    {
        private string vFileName;
        private Encoding vScriptEncoding;

        public BaseScript(string filename)
        {
            this.vFileName = filename;
            // Encoding.Default stays in place until a subclass such as ASSScript stores the
            // encoding it read.
            this.vScriptEncoding = Encoding.Default;
        }

        public virtual object Clone()
        {
            // MemberwiseClone shares every field, so the encoding is cloned separately; subclasses
            // must clone their own reference fields, as ASSScript does.
            BaseScript me = (BaseScript) this.MemberwiseClone();
            me.ScriptEncoding = (Encoding) this.vScriptEncoding.Clone();
            return me;
        }

        public abstract void Save(string fileName);
        public void Save()
        {
            this.Save(this.FileName);
        }

        public Encoding ScriptEncoding
        {
            get { return this.vScriptEncoding; }
            set { this.vScriptEncoding = value; }
        }

        public string FileName
        {
            get { return this.vFileName; }
            set { this.vFileName = value; }
        }
    }
}
