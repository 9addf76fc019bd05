/*
 * Speaks the localized startup message, optionally followed on a new line by a compatibility
 * warning. It logs whether the speech was accepted and returns that result to the caller.
 */
using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;

namespace SultansGameAccessibility.Modules
{
    public sealed class StartupAnnouncementModule
    {
        private const string StartupLoadedKey = "startup.loaded";
        private const string StartupCompatibilityWarningKey = "startup.compatibility_warning";
        private readonly LocalizationCatalog _localization;
        private readonly ISpeechOutput _speech;
        private readonly Action<string> _diagnostic;

        public StartupAnnouncementModule(LocalizationCatalog localization, ISpeechOutput speech, Action<string> diagnostic)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _speech = speech ?? throw new ArgumentNullException(nameof(speech));
            _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        }

        /// <summary>
        /// The return value reflects only the speech call; a throwing localization lookup or
        /// diagnostic sink propagates out of Start.
        /// </summary>
        public bool Start(bool compatibilityWarning = false)
        {
            string text = _localization.Get(StartupLoadedKey);
            if (compatibilityWarning)
                text += Environment.NewLine + _localization.Get(StartupCompatibilityWarningKey);

            bool sent = _speech.Speak(text, true);
            _diagnostic(sent ? "STARTUP_ANNOUNCEMENT_OK" : "STARTUP_ANNOUNCEMENT_FAILED");
            // The warning is logged whether or not the speech succeeded.
            if (compatibilityWarning)
                _diagnostic("STARTUP_COMPATIBILITY_WARNING");
            return sent;
        }
    }
}
