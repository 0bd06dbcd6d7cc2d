// Stand-in for JetBrains.Util: file-system paths, empty arrays and lazy values.
using System;
using System.IO;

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
    public bool IsEmpty { get { return FullPath.Length == 0; } }
    public FileSystemPath Directory { get { return Parse(Path.GetDirectoryName(FullPath) ?? ""); } }
    public bool ExistsFile { get { return !IsEmpty && File.Exists(FullPath); } }
    public bool ExistsDirectory { get { return !IsEmpty && System.IO.Directory.Exists(FullPath); } }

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

  public static class FileSystemUtil
  {
    public static FileSystemPath GetCurrentDirectory() { return FileSystemPath.Parse(Environment.CurrentDirectory); }
  }

  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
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
