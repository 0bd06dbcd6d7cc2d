// Stand-in for JetBrains.Annotations: the code-analysis attributes the program marks its code with.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class InstantHandleAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class UsedImplicitlyAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class PublicAPIAttribute : Attribute { }
}
