using System;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>Immutable pairing of a desktop control and the localization key of its outcome.</summary>
internal sealed class DesktopCommandTarget
{
    internal DesktopCommandTarget(Selectable control, string localizationKey)
    {
        Control = control ?? throw new ArgumentNullException(nameof(control));
        LocalizationKey = !string.IsNullOrWhiteSpace(localizationKey)
            ? localizationKey
            : throw new ArgumentException(nameof(localizationKey));
    }

    internal Selectable Control { get; }

    internal string LocalizationKey { get; }
}
