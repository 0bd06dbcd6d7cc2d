using JetBrains.Util;

namespace JetBrains.dotTrace.SnapShotApi.Signatures
{
  /// <summary>A function's signature as the snapshot names it, its class's full name then the method's name and parameters
  /// (<c>Sample.Program.Work(int)</c>); a class's signature is its full name (<c>Sample.Program</c>).</summary>
  public sealed class FunctionSignature
  {
    public enum Options { Default }

    private readonly string myText;

    public FunctionSignature(string text, FileSystemPath modulePath = null) { myText = text; ModulePath = modulePath; }

    /// <summary>The file of the function's module, where the snapshot names it.</summary>
    public FileSystemPath ModulePath { get; private set; }

    /// <summary>The signature of the function's class: what stands before the method's name.</summary>
    public FunctionSignature ClassSignature
    {
      get
      {
        var paren = myText.IndexOf('(');
        var dot = myText.Substring(0, paren < 0 ? myText.Length : paren).LastIndexOf('.');
        return new FunctionSignature(dot < 0 ? "" : myText.Substring(0, dot));
      }
    }

    public string ToString(Options options) { return myText; }
    public override string ToString() { return myText; }
  }
}
