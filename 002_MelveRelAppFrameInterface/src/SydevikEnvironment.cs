using System;
using System.IO;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Where the program runs from and which edition it is: the resource services build their
    /// folders from BaseDirectory and the two relative directories below.
    /// </summary>
    public static class SydevikEnvironment
    {
        /// <summary>
        /// The folder of the running program, always ending with a directory separator.
        /// </summary>
        public static string BaseDirectory => AppContext.BaseDirectory;

        /// <summary>
        /// Custom diagram templates (*.cdf, *.ctf, *.cmf, *.cgf, *.crf), relative to BaseDirectory;
        /// the diagram wizards save into the same folder.
        /// </summary>
        public static string DiagramDirectory { get; } = Path.Combine("Data", "Defaults", "Diagrams");

        /// <summary>
        /// Project perspectives (*.pmd), relative to BaseDirectory.
        /// </summary>
        public static string PerspectivesDirectory { get; } = Path.Combine("Data", "Defaults", "Perspectives");

        /// <summary>
        /// The edition of the program; it decides the local configuration folder name.
        /// </summary>
        public static VersionKind VersionKind { get; set; } = VersionKind.EA;
    }
}
