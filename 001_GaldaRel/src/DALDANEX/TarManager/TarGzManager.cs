/*
 * Collects files, strings and directory trees as named entries in memory, and writes them only in
 * GetEncodedStreamContent, as a Ustar tar stream inside gzip that is returned as Base64. Each Add
 * method returns the same instance, so calls can be chained. Entry names are relative
 * '/'-separated paths built by Combine, and directory entries end with '/'. A file added again
 * under the same name replaces the earlier entry, while a directory entry is added only the first
 * time.
 */
namespace DALDANEX.TarManager;

using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DALDANEX.DependencyInjection.Attributes;

/// <summary>
/// Builds a tar.gz archive in memory (<see cref="TarWriter"/> in a <see cref="GZipStream"/>).
/// </summary>
[AutoRegisterTransient(typeof(ITarManager))]
internal class TarGzManager : ITarManager
{
    /// <summary>
    /// rw-r--r-- for files whose mode is not read from disk; directories add execute for everyone,
    /// which gives rwxr-xr-x.
    /// </summary>
    private const UnixFileMode DefaultFileMode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead;

    private const UnixFileMode DefaultDirectoryMode = DefaultFileMode | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;

    /// <summary>
    /// The entries of the archive in the order they were added.
    /// </summary>
    private List<(string Name, byte[]? Content, UnixFileMode Mode)> Entries { get; } = new();

    /// <inheritdoc />
    public string Version { get; private set; } = string.Empty;

    /// <inheritdoc />
    public ITarManager WithVersion(string version)
    {
        Version = version;
        return this;
    }

    /// <inheritdoc />
    public ITarManager AddString(string content, string name)
    {
        AddEntry(name, Encoding.UTF8.GetBytes(content ?? string.Empty), DefaultFileMode);
        return this;
    }

    /// <inheritdoc />
    public ITarManager AddDirectory(string sourceDirectory, string targetDirectory)
    {
        var source = new DirectoryInfo(sourceDirectory);
        if (!source.Exists)
        {
            throw new DirectoryNotFoundException($"The directory '{sourceDirectory}' to add to the archive does not exist");
        }

        // The directory entry is added before its contents, so its mode read from the source wins
        // over the default mode that AddFile would use for the same directory.
        AddDirectoryEntry(targetDirectory, FileMode(source.FullName, DefaultDirectoryMode));
        foreach (var directory in source.GetDirectories())
        {
            // Recurses depth first: subdirectories are added before the files of this level, with
            // their names appended to the target path.
            AddDirectory(directory.FullName, Combine(targetDirectory, directory.Name));
        }

        foreach (var file in source.GetFiles())
        {
            AddFile(file.FullName, targetDirectory);
        }

        return this;
    }

    /// <inheritdoc />
    public ITarManager AddFile(string path, string directory = "", string name = "", Dictionary<string, string>? substitutions = null)
    {
        var content = File.ReadAllBytes(path);
        // Substitutions run on the UTF-8 text in dictionary order, each on the result of the
        // previous one; a null value removes the key text.
        if (substitutions != null && substitutions.Count > 0)
        {
            var text = Encoding.UTF8.GetString(content);
            text = substitutions.Aggregate(text, (current, substitution) => current.Replace(substitution.Key, substitution.Value ?? string.Empty));
            content = Encoding.UTF8.GetBytes(text);
        }

        // A file in a subdirectory also gets a directory entry, unless one with that name already
        // exists.
        if (!string.IsNullOrEmpty(directory))
        {
            AddDirectoryEntry(directory, DefaultDirectoryMode);
        }

        // Without a name the file keeps its source file name; for example, AddFile("/tmp/a.conf",
        // "etc") gives the entry "etc/a.conf".
        AddEntry(Combine(directory, string.IsNullOrEmpty(name) ? Path.GetFileName(path) : name), content, FileMode(path, DefaultFileMode));
        return this;
    }

    /// <inheritdoc />
    public string GetEncodedStreamContent()
    {
        using var archive = new MemoryStream();
        // The tar writer and the gzip stream are disposed at the end of this block, which writes
        // the tar end marker and the gzip trailer before archive.ToArray reads the bytes;
        // leaveOpen keeps the memory stream readable.
        using (var gzip = new GZipStream(archive, CompressionLevel.Optimal, leaveOpen: true))
        using (var writer = new TarWriter(gzip, TarEntryFormat.Ustar, leaveOpen: true))
        {
            foreach (var (name, content, mode) in Entries)
            {
                var entry = new UstarTarEntry(content == null ? TarEntryType.Directory : TarEntryType.RegularFile, name)
                {
                    Mode = mode,
                    ModificationTime = DateTimeOffset.UtcNow
                };

                if (content != null)
                {
                    entry.DataStream = new MemoryStream(content);
                }

                writer.WriteEntry(entry);
            }
        }

        return Convert.ToBase64String(archive.ToArray());
    }

    private void AddDirectoryEntry(string directory, UnixFileMode mode)
    {
        // Combine with an empty name turns "a\b" into "a/b/"; an empty or root-only directory
        // gives an empty name and adds no entry.
        var name = Combine(directory, string.Empty);
        if (name.Length > 0 && Entries.All(e => e.Name != name))
        {
            Entries.Add((name, null, mode));
        }
    }

    private void AddEntry(string name, byte[] content, UnixFileMode mode)
    {
        // Removing first keeps file names unique; the new entry moves to the end of the order.
        Entries.RemoveAll(e => e.Name == name);
        Entries.Add((name, content, mode));
    }

    /// <summary>
    /// Joins a directory and a name to a path of the archive ('/' separated, relative; a directory ends with '/').
    /// </summary>
    private static string Combine(string directory, string name)
    {
        var trimmedDirectory = (directory ?? string.Empty).Replace('\\', '/').Trim('/');
        return trimmedDirectory.Length == 0 ? name : $"{trimmedDirectory}/{name}";
    }

    /// <summary>
    /// Gets the unix file mode of a file or directory, or the default on other systems.
    /// </summary>
    private static UnixFileMode FileMode(string path, UnixFileMode defaultMode)
    {
        // File.GetUnixFileMode is not supported on Windows, so the default mode is used there.
        return OperatingSystem.IsWindows() ? defaultMode : File.GetUnixFileMode(path);
    }
}
