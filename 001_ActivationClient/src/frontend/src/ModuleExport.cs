namespace VulnerabilityFeeds;

/// <summary>
/// A function exported by a module, with the family it belongs to and a note on the module at
/// run time.
/// </summary>
public sealed record ModuleExport(string Module, string Function, string Family, string RuntimeModuleNote);
