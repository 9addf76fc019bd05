using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Connects the history panel to a desktop gameplay lifecycle.
/// </summary>
internal static class NotificationLifecyclePatch
{
    /// <summary>
    /// Null until Configure and after Reset; all notification hooks are inert without it.
    /// </summary>
    private static NotificationAccessibilityModule _module;

    internal static void Configure(NotificationAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static NotificationAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Captures ordinary history after the stock desktop controller enables it.
/// </summary>
[HarmonyPatch(typeof(GameController), "Start")]
internal static class NotificationDesktopStartPatch
{
    [HarmonyPostfix]
    private static void Postfix(GameController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
/// Removes the ordinary history hooks before desktop objects are destroyed.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnDestroy")]
internal static class NotificationDesktopDestroyPatch
{
    [HarmonyPrefix]
    private static void Prefix(GameController __instance)
    {
        // Prefix so the history hooks come off before desktop objects are destroyed.
        NotificationLifecyclePatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
/// Announces history through the game's own unfold transition.
/// </summary>
[HarmonyPatch(typeof(NoteListController), "Unfold")]
internal static class NotificationUnfoldPatch
{
    [HarmonyPostfix]
    private static void Postfix(NoteListController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleHistoryOpened(__instance);
    }
}

/// <summary>
/// Settles before the stock controller clears its animation tween and inputs.
/// </summary>
[HarmonyPatch(typeof(NoteListController), "Fold")]
internal static class NotificationFoldPatch
{
    /// <summary>
    /// Prefix so the module settles before Fold clears its tween and inputs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(NoteListController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleHistoryClosed(__instance);
    }
}

/// <summary>
/// Repairs the stock history list after its runtime has rebuilt notifications.
/// </summary>
[HarmonyPatch(typeof(NoteListController), "Show")]
internal static class NotificationShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(NoteListController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleShowCompleted(__instance);
    }
}

/// <summary>
/// Keeps every code path that stores history on the same normalized event.
/// </summary>
[HarmonyPatch(typeof(PlayerExtensions), "AddNote")]
internal static class NotificationAddedPatch
{
    [HarmonyPrefix]
    private static void Prefix(
        NoteType noteType, int id, int uid, int count, out string __state)
    {
        // The prefix's token goes to the postfix through __state; an empty string stands in when
        // no module is set.
        __state = NotificationLifecyclePatch.GetModule()
            ?.BeginNotification(noteType, id, uid, count) ?? string.Empty;
    }

    [HarmonyPostfix]
    private static void Postfix(string __state)
    {
        // Runs after AddNote has stored the note, so the module completes the same notification it
        // began.
        NotificationLifecyclePatch.GetModule()?.CompleteNotification(__state);
    }
}

/// <summary>
/// Reads the stock controller's completed subtitle or reward text.
/// </summary>
[HarmonyPatch(typeof(NoteItemController), "FormatText")]
internal static class NotificationItemFormatPatch
{
    [HarmonyPostfix]
    private static void Postfix(NoteItemController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleItemTextReady(__instance);
    }
}

/// <summary>
/// Announces exact visual story notifications after the original rolling text and
/// dimensional-landing animation have reached their ordinary end states.
/// </summary>
[HarmonyPatch(typeof(StoryNotifyController), "Show")]
internal static class StoryVisualNotificationShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(StoryNotifyController __instance)
    {
        // Called from both Show and OnAnimationDone; the handler sees each notification twice and
        // must tolerate that.
        NotificationLifecyclePatch.GetModule()?.HandleStoryVisualNotification(__instance);
    }
}

[HarmonyPatch(typeof(StoryNotifyController), "OnAnimationDone")]
internal static class StoryVisualNotificationAnimationDonePatch
{
    [HarmonyPostfix]
    private static void Postfix(StoryNotifyController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleStoryVisualNotification(__instance);
    }
}

/// <summary>
/// Shares the same terminal-animation boundary with achievement aggregation.
/// </summary>
[HarmonyPatch(typeof(AchievementNotifyController), "Show")]
internal static class AchievementVisualNotificationShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(AchievementNotifyController __instance)
    {
        // Called from both Show and OnAnimationDone, like story notifications.
        NotificationLifecyclePatch.GetModule()?.HandleAchievementVisualNotification(__instance);
    }
}

[HarmonyPatch(typeof(AchievementNotifyController), "OnAnimationDone")]
internal static class AchievementVisualNotificationAnimationDonePatch
{
    [HarmonyPostfix]
    private static void Postfix(AchievementNotifyController __instance)
    {
        NotificationLifecyclePatch.GetModule()?.HandleAchievementVisualNotification(__instance);
    }
}
