// Stand-in for JetBrains.Util: file-system paths, empty arrays, lazy values, one-to-list maps, pairs, collection and sort helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Util
{
  public sealed class FileSystemPath
  {
    public static readonly FileSystemPath Empty = new FileSystemPath("");

    private FileSystemPath(string path) { FullPath = path; }

    public string FullPath { get; private set; }
    public string Name { get { return Path.GetFileName(FullPath); } }
    public string NameWithoutExtension { get { return Path.GetFileNameWithoutExtension(FullPath); } }
    public string ExtensionWithDot { get { return Path.GetExtension(FullPath); } }
    public string ExtensionNoDot { get { return ExtensionWithDot.TrimStart('.'); } }
    public bool IsEmpty { get { return FullPath.Length == 0; } }
    public FileSystemPath Directory { get { return Parse(Path.GetDirectoryName(FullPath) ?? ""); } }
    public bool ExistsFile { get { return !IsEmpty && File.Exists(FullPath); } }
    public bool ExistsDirectory { get { return !IsEmpty && System.IO.Directory.Exists(FullPath); } }
    public FileSystemPath[] GetChildFiles(string mask) { return System.IO.Directory.GetFiles(FullPath, mask).Select(Parse).ToArray(); }
    public long GetFileLength() { return new FileInfo(FullPath).Length; }

    public static FileSystemPath Parse(string path)
    {
      if (path == null) throw new ArgumentNullException("path");
      return path.Length == 0 ? Empty : new FileSystemPath(Path.GetFullPath(path));
    }

    public static FileSystemPath TryParse(string path)
    {
      try { return string.IsNullOrEmpty(path) ? Empty : Parse(path); }
      catch (ArgumentException) { return Empty; }
      catch (NotSupportedException) { return Empty; }
    }

    public enum Existence { Missing, File, Directory }

    public Existence Exists
    {
      get { return ExistsFile ? Existence.File : ExistsDirectory ? Existence.Directory : Existence.Missing; }
    }

    public FileSystemPath ChangeExtension(string extension) { return Parse(Path.ChangeExtension(FullPath, extension)); }

    public FileSystemPath Combine(string relative) { return Parse(Path.Combine(FullPath, relative)); }

    public override string ToString() { return FullPath; }
    public override bool Equals(object obj) { var other = obj as FileSystemPath; return other != null && other.FullPath == FullPath; }
    public override int GetHashCode() { return FullPath.GetHashCode(); }
    public static bool operator ==(FileSystemPath a, FileSystemPath b) { return Equals(a, b); }
    public static bool operator !=(FileSystemPath a, FileSystemPath b) { return !Equals(a, b); }
  }

  public static class FileSystemPathEx
  {
    public static bool IsNullOrEmpty(this FileSystemPath path) { return path == null || path.IsEmpty; }
  }

  public static class StringUtil
  {
    public static bool IsNullOrEmpty(this string text) { return string.IsNullOrEmpty(text); }
  }

  public static class FileSystemUtil
  {
    public static FileSystemPath GetCurrentDirectory() { return FileSystemPath.Parse(Environment.CurrentDirectory); }
  }

  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  /// <summary>Keys each with a list of values; a key without values reads as an empty list.</summary>
  public class OneToListMap<TKey, TValue>
  {
    private readonly Dictionary<TKey, List<TValue>> myMap = new Dictionary<TKey, List<TValue>>();

    public IList<TValue> this[TKey key]
    {
      get { List<TValue> values; return myMap.TryGetValue(key, out values) ? values.ToList() : new List<TValue>(); }
    }

    public void AddValue(TKey key, TValue value)
    {
      List<TValue> values;
      if (!myMap.TryGetValue(key, out values)) myMap[key] = values = new List<TValue>();
      values.Add(value);
    }

    public void RemoveValue(TKey key, TValue value)
    {
      List<TValue> values;
      if (myMap.TryGetValue(key, out values) && values.Remove(value) && values.Count == 0) myMap.Remove(key);
    }
  }

  public static class CollectionUtil
  {
    public static bool IsEmpty<T>(ICollection<T> collection) { return collection == null || collection.Count == 0; }

    public static IEnumerable<TResult> SelectNotNull<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector) where TResult : class
    {
      return items.Select(selector).Where(r => r != null);
    }

    public static void ForEach<T>(IEnumerable<T> items, Action<T> action) { foreach (var item in items) action(item); }
  }

  public static class SortUtil
  {
    /// <summary>The items ordered so that each comes after every item the relation puts before it (a negative answer).</summary>
    public static List<T> TopoSort<T>(IEnumerable<T> items, Func<T, T, int> relation)
    {
      var left = items.ToList();
      var sorted = new List<T>();
      while (left.Count > 0)
      {
        var index = left.FindIndex(item => !left.Any(other => relation(other, item) < 0));
        if (index < 0) throw new ArgumentException("The relation has a cycle");
        sorted.Add(left[index]);
        left.RemoveAt(index);
      }
      return sorted;
    }
  }

  public sealed class Pair<TFirst, TSecond>
  {
    public Pair(TFirst first, TSecond second) { First = first; Second = second; }
    public TFirst First { get; private set; }
    public TSecond Second { get; private set; }
  }

  public static class Pair
  {
    public static Pair<TFirst, TSecond> Of<TFirst, TSecond>(TFirst first, TSecond second) { return new Pair<TFirst, TSecond>(first, second); }
  }
}

namespace JetBrains.Util.Lazy
{
  public class Lazy<T>
  {
    private readonly System.Lazy<T> myLazy;
    public Lazy(Func<T> factory) { myLazy = new System.Lazy<T>(factory); }
    public T Value { get { return myLazy.Value; } }
  }
}
