/*
 * Names the viewer subplatform by its relative path "dotTrace/Standalone".
 */
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Util;


namespace JetBrains.dotTrace.BuildScript
{ 
  public static class DotTraceViewSubplatform
  {
    public static SubplatformName Name = new SubplatformName((RelativePath)"dotTrace/Standalone");
  }
}
