namespace SultansGameAccessibility.Modules;

/// <summary>Desktop regions in Page Up/Page Down order.</summary>
internal enum DesktopRegion
{
    Overview = 0,
    Status = 1,
    Rites = 2,
    Hand = 3,
    Commands = 4,
}
