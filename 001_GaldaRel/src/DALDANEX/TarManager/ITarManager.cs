namespace DALDANEX.TarManager;

using System.Collections.Generic;

/// <summary>
/// Builds a tar.gz archive in memory.
/// </summary>
public interface ITarManager
{
    /// <summary>
    /// Gets the version of the content of the archive.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// Sets the version of the content of the archive.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>This archive.</returns>
    ITarManager WithVersion(string version);

    /// <summary>
    /// Adds a file with the given text content.
    /// </summary>
    /// <param name="content">The content of the file.</param>
    /// <param name="name">The path of the file in the archive.</param>
    /// <returns>This archive.</returns>
    ITarManager AddString(string content, string name);

    /// <summary>
    /// Adds a directory with all its files and sub directories.
    /// </summary>
    /// <param name="sourceDirectory">The directory to add.</param>
    /// <param name="targetDirectory">The path of the directory in the archive.</param>
    /// <returns>This archive.</returns>
    ITarManager AddDirectory(string sourceDirectory, string targetDirectory);

    /// <summary>
    /// Adds a file.
    /// </summary>
    /// <param name="path">The file to add.</param>
    /// <param name="directory">The directory of the file in the archive (empty: the root).</param>
    /// <param name="name">The name of the file in the archive (empty: its own name).</param>
    /// <param name="substitutions">Texts to replace in the content of the file (key by value), or null.</param>
    /// <returns>This archive.</returns>
    ITarManager AddFile(string path, string directory = "", string name = "", Dictionary<string, string>? substitutions = null);

    /// <summary>
    /// Gets the archive (tar.gz) base64 encoded.
    /// </summary>
    string GetEncodedStreamContent();
}
