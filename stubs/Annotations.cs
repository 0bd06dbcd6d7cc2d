namespace JetBrains.Annotations { public sealed class NotNullAttribute : System.Attribute { } }
