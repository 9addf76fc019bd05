namespace SultansGameAccessibility.Modules;

/// <summary>Kinds of control that can hold focus in the card bag.</summary>
internal enum CardBagFocusKind
{
    Card,
    Category,
    FilterButton,
    Filter,
    CardRegion,
    Tool,
}
