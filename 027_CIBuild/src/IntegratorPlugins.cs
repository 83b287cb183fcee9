// Imported by IBuildServer.cs; it holds no type.
namespace CI.Build.IntegratorPlugins { }
