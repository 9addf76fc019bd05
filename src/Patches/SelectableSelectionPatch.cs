/*
 * Fans each Selectable.OnSelect out to every screen's accessibility module, so one Harmony postfix
 * serves all of them. Configure stores the modules in static fields and Reset clears them. Before
 * Configure or after Reset, the null checks skip each call. Every configured module receives every
 * selection, whatever screen the selectable is on, and the call order in AfterSelect decides which
 * module acts first.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches
{
    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnSelect))]
    internal static class SelectableSelectionPatch
    {
        /// <summary>
        /// Twenty-one module slots; each is null until Configure runs and null again after Reset.
        /// </summary>
        private static MainMenuAccessibilityModule? _mainMenu;
        private static SettingsAccessibilityModule? _settings;
        private static WizardNarrationModule? _wizard;
        private static SudanRedrawAccessibilityModule? _sudanRedraw;
        private static OptionNarrationModule? _option;
        private static ChangeNameAccessibilityModule? _changeName;
        private static DifficultyAccessibilityModule? _difficulty;
        private static DesktopAccessibilityModule? _desktop;
        private static CardBagAccessibilityModule? _cardBag;
        private static RitePanelAccessibilityModule? _ritePanel;
        private static RiteResultAccessibilityModule? _riteResult;
        private static RiteResultDiceAccessibilityModule? _riteResultDice;
        private static NotificationAccessibilityModule? _notification;
        private static EscGameMenuAccessibilityModule? _escGameMenu;
        private static UserArchiveAccessibilityModule? _userArchive;
        private static ConfirmDialogAccessibilityModule? _confirmDialog;
        private static PointShopAccessibilityModule? _pointShop;
        private static ModPanelAccessibilityModule? _modPanel;
        private static GalleryAccessibilityModule? _gallery;
        private static GameEndAccessibilityModule? _gameEnd;
        private static CardEquipmentAccessibilityModule? _cardEquipment;

        /// <summary>
        /// Takes every module at once. Adding a screen therefore needs a new field, a parameter, an
        /// assignment here, a line in Reset and a call in AfterSelect.
        /// </summary>
        internal static void Configure(
            MainMenuAccessibilityModule mainMenu,
            SettingsAccessibilityModule settings,
            WizardNarrationModule wizard,
            SudanRedrawAccessibilityModule sudanRedraw,
            OptionNarrationModule option,
            ChangeNameAccessibilityModule changeName,
            DifficultyAccessibilityModule difficulty,
            DesktopAccessibilityModule desktop,
            CardBagAccessibilityModule cardBag,
            RitePanelAccessibilityModule ritePanel,
            RiteResultAccessibilityModule riteResult,
            RiteResultDiceAccessibilityModule riteResultDice,
            NotificationAccessibilityModule notification,
            EscGameMenuAccessibilityModule escGameMenu,
            UserArchiveAccessibilityModule userArchive,
            ConfirmDialogAccessibilityModule confirmDialog,
            PointShopAccessibilityModule pointShop,
            ModPanelAccessibilityModule modPanel,
            GalleryAccessibilityModule gallery,
            GameEndAccessibilityModule gameEnd,
            CardEquipmentAccessibilityModule cardEquipment)
        {
            _mainMenu = mainMenu;
            _settings = settings;
            _wizard = wizard;
            _sudanRedraw = sudanRedraw;
            _option = option;
            _changeName = changeName;
            _difficulty = difficulty;
            _desktop = desktop;
            _cardBag = cardBag;
            _ritePanel = ritePanel;
            _riteResult = riteResult;
            _riteResultDice = riteResultDice;
            _notification = notification;
            _escGameMenu = escGameMenu;
            _userArchive = userArchive;
            _confirmDialog = confirmDialog;
            _pointShop = pointShop;
            _modPanel = modPanel;
            _gallery = gallery;
            _gameEnd = gameEnd;
            _cardEquipment = cardEquipment;
        }

        /// <summary>
        /// Nulls all twenty-one slots. After that, AfterSelect still runs but calls nothing.
        /// </summary>
        internal static void Reset()
        {
            _mainMenu = null;
            _settings = null;
            _wizard = null;
            _sudanRedraw = null;
            _option = null;
            _changeName = null;
            _difficulty = null;
            _desktop = null;
            _cardBag = null;
            _ritePanel = null;
            _riteResult = null;
            _riteResultDice = null;
            _notification = null;
            _escGameMenu = null;
            _userArchive = null;
            _confirmDialog = null;
            _pointShop = null;
            _modPanel = null;
            _gallery = null;
            _gameEnd = null;
            _cardEquipment = null;
        }

        /// <summary>
        /// The attribute marks this method as the postfix, so its name can be AfterSelect; it runs
        /// after the selectable's own OnSelect.
        /// </summary>
        [HarmonyPostfix]
        private static void AfterSelect(Selectable __instance)
        {
            // The calls go in this fixed order, which differs from the field order: card equipment
            // first, desktop last. If one handler throws, the handlers after it do not run for
            // that selection.
            _cardEquipment?.HandleSelection(__instance);
            _mainMenu?.HandleSelection(__instance);
            _settings?.HandleSelection(__instance);
            _sudanRedraw?.HandleSelection(__instance);
            _wizard?.HandleSelection(__instance);
            _option?.HandleSelection(__instance);
            _changeName?.HandleSelection(__instance);
            _difficulty?.HandleSelection(__instance);
            _cardBag?.HandleSelection(__instance);
            _ritePanel?.HandleSelection(__instance);
            // The dice module is called before the rite result module, so for a single selection
            // the dice handler acts first.
            _riteResultDice?.HandleSelection(__instance);
            _riteResult?.HandleSelection(__instance);
            _notification?.HandleSelection(__instance);
            _escGameMenu?.HandleSelection(__instance);
            _userArchive?.HandleSelection(__instance);
            _confirmDialog?.HandleSelection(__instance);
            _modPanel?.HandleSelection(__instance);
            _pointShop?.HandleSelection(__instance);
            _gameEnd?.HandleSelection(__instance);
            _gallery?.HandleSelection(__instance);
            // Desktop is called last, after all twenty other modules.
            _desktop?.HandleSelection(__instance);
        }
    }
}
