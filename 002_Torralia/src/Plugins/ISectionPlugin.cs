namespace Torralia.Plugins
{
    using Torralia.IO.Scripting.ASS;

    /// <summary>
    /// Defines a plugin that produces a custom section for a <see cref="Script"/>.
    /// </summary>
    public interface ISectionPlugin
    {
        /// <summary>
        /// Gets the created section.
        /// </summary>
        Section Section { get; }

        /// <summary>
        /// Gets the name of the section in the script, if applicable.
        /// </summary>
        string SectionName { get; }

        /// <summary>
        /// Gets the info associated with this plugin.
        /// </summary>
        PluginInfo Info { get; }
    }
}
