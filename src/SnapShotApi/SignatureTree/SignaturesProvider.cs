/*
 * Builds the namespace tree once, in the constructor, and serves it both as the provider and as
 * the tree itself. The nodes are created in the order of the snapshot's functions, and functions
 * of one class share their inner nodes.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Common.Util.Metadata;
using JetBrains.Common.Util.SignatureTree;
using JetBrains.dotTrace.SnapShotApi.Performance;

namespace JetBrains.dotTrace.SnapShotApi.SignatureTree
{
  public interface ISnapshotNamespaceTree
  {
    INamespaceTreeNode Root { get; }
  }

  public interface ISignaturesProvider
  {
    ISnapshotNamespaceTree Tree { get; }
  }

  /// <summary>The snapshot's functions as a tree of namespaces and classes, each method a leaf: the signature's name (up to its
  /// parameters) split at its dots, its last part the method, the part before it the class.</summary>
  [SnapshotComponent]
  public class SignaturesProvider : ISignaturesProvider, ISnapshotNamespaceTree
  {
    public SignaturesProvider(PerformanceSnapshot snapshot)
    {
      var root = new Node("");
      foreach (var function in snapshot.Functions)
      {
        var signature = snapshot.GetSignature(function).ToString();
        var parameters = signature.IndexOf('(');
        // The signature is cut at its first '(', so dots inside the parameters never split it. For
        // example, "Sample.Program.Work(int)" gives the parts Sample, Program and Work.
        var parts = (parameters < 0 ? signature : signature.Substring(0, parameters)).Split('.');
        var node = root;
        // Every part but the last finds or creates an inner node, so the example passes through
        // "Sample" and then "Sample.Program". A signature without dots gets no inner node and puts
        // its leaf under the root.
        foreach (var part in parts.Take(parts.Length - 1))
          node = node.Child(part) ?? node.Add(new Node(node.FullName.Length == 0 ? part : node.FullName + "." + part));
        // The leaf keeps the whole signature, parameters included, and each function adds its own
        // leaf even when its signature repeats.
        node.Add(new Node(signature) {MethodViewData = new MethodViewData((uint) function.Value)});
      }
      Root = root;
    }

    public ISnapshotNamespaceTree Tree { get { return this; } }
    public INamespaceTreeNode Root { get; private set; }

    private sealed class Node : INamespaceTreeNode
    {
      private readonly List<Node> myChildren = new List<Node>();

      public Node(string fullName) { FullName = fullName; }

      public string FullName { get; private set; }
      public MethodViewData MethodViewData { get; set; }
      public bool IsLeaf { get { return MethodViewData != null; } }
      public bool IsClass { get { return myChildren.Any(child => child.IsLeaf); } }
      public IEnumerable<INamespaceTreeNode> Children { get { return myChildren; } }

      /// <summary>
      /// An inner child matches when its full name is this node's name plus a dot plus the name, or
      /// just the name under the root. For example, under "Sample" the name Program matches only a
      /// child whose full name is 6+1+7=14 characters long.
      /// </summary>
      public Node Child(string name) { return myChildren.FirstOrDefault(child => !child.IsLeaf && child.FullName.EndsWith(name) && child.FullName.Length == (FullName.Length == 0 ? 0 : FullName.Length + 1) + name.Length); }
      public Node Add(Node child) { myChildren.Add(child); return child; }
    }
  }
}
