using System.Collections.Generic;
using System.Globalization;
using System.IO;
using JetBrains.dotTrace.SnapShotApi.Nodes;
using JetBrains.dotTrace.SnapShotApi.Performance;
using JetBrains.Profiler.Snapshot.Interface;

namespace JetBrains.dotTrace.Snapshot.Performance.Section
{
  /// <summary>The call tree of one thread: each line is <c>function-id time-ms calls</c>, indented two spaces a level under its caller.</summary>
  public class CallTreeSection
  {
    private struct Call
    {
      public int Depth;
      public FunctionId Function;
      public double Time;
      public long Calls;
    }

    private readonly List<Call> myCalls = new List<Call>();

    public CallTreeSection(Profiler.Snapshot.Interface.SnapshotSection section, int index)
    {
      Index = index;
      ThreadName = string.IsNullOrEmpty(section.Title) ? "Thread " + index : section.Title;
      int previousDepth = -1;
      foreach (var line in section.Lines)
      {
        var text = line.TrimStart(' ');
        var indent = line.Length - text.Length;
        var words = text.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries);
        int id;
        double time;
        long calls;
        if (indent % 2 != 0 || indent / 2 > previousDepth + 1 || words.Length != 3 || !int.TryParse(words[0], out id) ||
            !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time) || !long.TryParse(words[2], out calls))
          throw new System.NotSupportedException("Bad call-tree line in '" + ThreadName + "': '" + line + "'");
        previousDepth = indent / 2;
        myCalls.Add(new Call {Depth = previousDepth, Function = new FunctionId(id), Time = time, Calls = calls});
      }
    }

    public int Index { get; private set; }
    public string ThreadName { get; private set; }

    /// <summary>Adds the thread, with its calls, under the root; the thread's time is that of its top-level calls.</summary>
    public void AddTo(CallTreeNode root, PerformanceSnapshot snapshot)
    {
      double threadTime = 0;
      foreach (var call in myCalls)
        if (call.Depth == 0) threadTime += call.Time;
      var thread = new CallTreeNode(root, new FunctionId(), ThreadName, threadTime, 1);
      var path = new List<CallTreeNode> {thread};
      foreach (var call in myCalls)
      {
        path.RemoveRange(call.Depth + 1, path.Count - call.Depth - 1);
        path.Add(new CallTreeNode(path[call.Depth], call.Function, snapshot.GetSignature(call.Function), call.Time, call.Calls));
      }
    }
  }
}
