/*
 * Lists a mod's files and folders by path under lower-case JSON names, plus derived views that are
 * left out of serialization. Conjoin merges several lists into one. The equality operators compare
 * the two dictionaries by content, and both Equals overloads route through ==.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Communication.Enums;

namespace Communication;

public class ModContent: IEquatable<ModContent>
{
    [JsonPropertyName("files")] public Dictionary<string, FileDescription> Files { get; set; } = new();
    [JsonPropertyName("folders")] public Dictionary<string, FolderType> Folders { get; set; } = new();

    /// <summary>
    /// Both exclusive-folder views are lazy queries, re-run against the current Folders on each
    /// enumeration.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<KeyValuePair<string, FolderType>> ExclusiveFolders =>
        Folders.Where(folder => folder.Value == FolderType.ModExclusive);
    
    [JsonIgnore]
    public IEnumerable<string> ExclusiveFolderPaths =>
        Folders.Where(folder => folder.Value == FolderType.ModExclusive).Select(folder => folder.Key);

    private static readonly string deleteFileHash = new('-', 43);
    
    /// <summary>
    /// Lazy like the folder views, so it reflects Files as it stands when enumerated.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<KeyValuePair<string, FileDescription>> FilesToDelete =>
        Files.Where(file => file.Value.DeleteOnUninstall);
    
    /// <summary>
    /// Hashes for one file: an optional whole-file hash, optional per-chunk hashes, and a flag for
    /// removal on uninstall.
    /// </summary>
    public class FileDescription
    {
        [JsonPropertyName("fullFileHash")] public byte[]? FullFileHash { get; set; }
        [JsonPropertyName("fileChunkHash")] public List<byte[]>? FileChunkHash { get; set; }
        [JsonPropertyName("deleteOnUninstall")] public bool DeleteOnUninstall { get; set; }
        
        public FileDescription(byte[]? fullFileHash, List<byte[]>? fileChunkHash, bool deleteOnUninstall)
        {
            this.FullFileHash = fullFileHash;
            this.FileChunkHash = fileChunkHash;
            this.DeleteOnUninstall = deleteOnUninstall;
        }
    }

    /// <summary>
    /// Copies every entry into a new instance; a path present in two inputs makes Dictionary.Add
    /// throw ArgumentException. Values are shared rather than copied, so each FileDescription ends
    /// up referenced by both the input and the result.
    /// </summary>
    public static ModContent Conjoin(IEnumerable<ModContent> modContents)
    {
        var ret = new ModContent();
        foreach (var modContent in modContents)
        {
            foreach (var file in modContent.Files)
            {
                ret.Files.Add(file.Key, file.Value);
            }

            foreach (var folder in modContent.Folders)
            {
                ret.Folders.Add(folder.Key, folder.Value);
            }
        }

        return ret;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ModContent);
    }

    public bool Equals(ModContent other)
    {
        return other != null && this == other;
    }

    public static bool operator ==(ModContent left, ModContent right)
    {
        // The same reference, including two nulls, is equal; a single null is not.
        if (ReferenceEquals(left, right))
            return true;
        if (left is null || right is null)
            return false;
        
        return Equal(left.Files, right.Files) && Equal(left.Folders, right.Folders);
    }
    
    public static bool operator !=(ModContent left, ModContent right) => !(left == right);

    public static bool Equal(Dictionary<string, FolderType> a, Dictionary<string, FolderType> b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        // Equal counts, plus every key of a found in b with an equal value, mean both hold the
        // same keys: {x, y} against {x, z} fails at y.
        if (a.Count != b.Count)
            return false;
        
        return a.All(aVal => b.TryGetValue(aVal.Key, out var bVal) && aVal.Value == bVal);
    }

    public static bool Equal(Dictionary<string, FileDescription> a, Dictionary<string, FileDescription> b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        if (a.Count != b.Count)
            return false;
        
        return a.All(aVal => b.TryGetValue(aVal.Key, out var bVal) && Equal(aVal.Value, bVal));
    }

    private static bool Equal(FileDescription a, FileDescription b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;
        
        // FileChunkHash is not compared, so two descriptions that differ only in chunk hashes
        // count as equal.
        if (a.DeleteOnUninstall != b.DeleteOnUninstall)
            return false;
        
        // The same array or two nulls match; otherwise the bytes are compared in order.
        if (a.FullFileHash == b.FullFileHash)
            return true;

        if (a.FullFileHash is null || b.FullFileHash is null)
            return false;
        
        return a.FullFileHash.SequenceEqual(b.FullFileHash);
    }
}
