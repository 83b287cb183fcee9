// Imported by ICISystem.cs and CISystem.cs; it holds no type.
namespace CI.Shared.Extensions { }
