/*
 * Connects the settings screen and its controls to the settings accessibility module held in
 * SettingsLifecyclePatch. Enabling the settings controller activates the module, and OnClose
 * deactivates it afterwards. Each dropdown, music slider, sound slider, toggle group and key map
 * reports itself when it is enabled or starts. Toggle changes are reported along with the specific
 * toggle that changed. The module can consume moves on any Selectable. Opening a TMP dropdown by
 * submit, and hiding it, bracket the open list. Every hook does nothing while no module is
 * configured.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches
{
    internal static class SettingsLifecyclePatch
    {
        private static SettingsAccessibilityModule? _module;

        internal static void Configure(SettingsAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static SettingsAccessibilityModule? GetModule() => _module;
    }

    [HarmonyPatch(typeof(SettingsController), nameof(SettingsController.OnEnable))]
    internal static class SettingsEnablePatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingsController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.Activate(__instance);
        }
    }

    [HarmonyPatch(typeof(SettingsController), nameof(SettingsController.OnClose))]
    internal static class SettingsClosePatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingsController __instance)
        {
            // A postfix, unlike the rite panel's close hook, so Deactivate runs after the
            // controller has finished closing.
            SettingsLifecyclePatch.GetModule()?.Deactivate(__instance);
        }
    }

    [HarmonyPatch(typeof(SettingDropDownController), nameof(SettingDropDownController.OnEnable))]
    internal static class SettingsDropdownEnablePatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingDropDownController __instance)
        {
            // Dropdowns report both OnEnable and Start. In Unity, Start runs once per component
            // before its first Update, while OnEnable runs on every enable.
            SettingsLifecyclePatch.GetModule()?.HandleDropdownEnabled(__instance);
        }
    }

    [HarmonyPatch(typeof(SettingDropDownController), "Start")]
    internal static class SettingsDropdownStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingDropDownController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleDropdownStarted(__instance);
        }
    }

    [HarmonyPatch(typeof(MusicSliderController), "Start")]
    internal static class SettingsMusicStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(MusicSliderController __instance)
        {
            // Start is named by string. Like the dropdown and toggle Start hooks, it fires once
            // per component.
            SettingsLifecyclePatch.GetModule()?.HandleMusicStarted(__instance);
        }
    }

    [HarmonyPatch(typeof(SoundSliderController), "Start")]
    internal static class SettingsSoundStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SoundSliderController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleSoundStarted(__instance);
        }
    }

    [HarmonyPatch(typeof(SettingToggleGroupsController), "Start")]
    internal static class SettingsToggleStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingToggleGroupsController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleTogglesStarted(__instance);
        }
    }

    [HarmonyPatch(typeof(SettingToggleGroupsController), nameof(SettingToggleGroupsController.OnDataCollectChanged))]
    internal static class SettingsDataCollectChangedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingToggleGroupsController __instance)
        {
            // The three change hooks share HandleToggleChanged and tell it which toggle changed by
            // passing that field: dataCollect, harmonious or mobile_ui.
            SettingsLifecyclePatch.GetModule()?.HandleToggleChanged(__instance.dataCollect);
        }
    }

    [HarmonyPatch(typeof(SettingToggleGroupsController), nameof(SettingToggleGroupsController.OnHarmoniousChanged))]
    internal static class SettingsHarmoniousChangedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingToggleGroupsController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleToggleChanged(__instance.harmonious);
        }
    }

    [HarmonyPatch(typeof(SettingToggleGroupsController), nameof(SettingToggleGroupsController.OnMobileUIChanged))]
    internal static class SettingsMobileUiChangedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SettingToggleGroupsController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleToggleChanged(__instance.mobile_ui);
        }
    }

    [HarmonyPatch(typeof(KeyMapController), nameof(KeyMapController.OnEnable))]
    internal static class SettingsKeyMapEnablePatch
    {
        [HarmonyPostfix]
        private static void Postfix(KeyMapController __instance)
        {
            SettingsLifecyclePatch.GetModule()?.HandleKeyMapEnabled(__instance);
        }
    }

    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
    internal static class SettingsKeyMapMovePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Selectable __instance, AxisEventData eventData)
        {
            // Returns false, skipping the native OnMove, only when the module handles the move.
            // The rite panel and dice modules each add their own prefix to Selectable.OnMove as
            // well.
            return !(SettingsLifecyclePatch.GetModule()?.HandleMove(__instance, eventData) ?? false);
        }
    }

    [HarmonyPatch(typeof(TMP_Dropdown), nameof(TMP_Dropdown.OnSubmit))]
    internal static class SettingsDropdownSubmitPatch
    {
        [HarmonyPrefix]
        private static void Prefix(TMP_Dropdown __instance)
        {
            // Both dropdown hooks patch TMP_Dropdown itself, so they fire for every TMP dropdown
            // in the game, not only those in settings.
            SettingsLifecyclePatch.GetModule()?.BeginDropdown(__instance);
        }
    }

    [HarmonyPatch(typeof(TMP_Dropdown), nameof(TMP_Dropdown.Hide))]
    internal static class SettingsDropdownHidePatch
    {
        [HarmonyPostfix]
        private static void Postfix(TMP_Dropdown __instance)
        {
            // Only submit is patched on the opening side, so a dropdown shown by a pointer click
            // reaches EndDropdown without a BeginDropdown first.
            SettingsLifecyclePatch.GetModule()?.EndDropdown(__instance);
        }
    }
}
