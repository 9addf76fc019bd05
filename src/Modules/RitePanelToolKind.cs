namespace SultansGameAccessibility.Modules;

/// <summary>The rite panel's tools, in the tool rail's order.</summary>
internal enum RitePanelToolKind
{
    LastState,
    AutoResult,
    Stop,
    Start,
    Help,
    Close
}
