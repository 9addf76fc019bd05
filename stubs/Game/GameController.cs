// Stand-in for the game's GameController (the table: hand, rites, status, round commands and the panels over them): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameController : PanelBase
{
    /// <summary>The desk now in play.</summary>
    public static GameController Inst;

    /// <summary>Parent of the hand's cards.</summary>
    public Transform hand;
    /// <summary>Parent of the status (prestige) items.</summary>
    public Transform prestigeContainer;
    /// <summary>The desk's first focus (its overview element).</summary>
    public GameObject firstFocusGameObject;
    /// <summary>The thinking rite's object (holds a ThinkController).</summary>
    public GameObject IThink;
    public TMP_Text roundNumber;
    public TMP_Text NumberSprite;
    public int CurrentRoundNumber;

    // Round and desk command buttons.
    public GameObject StoryEntry;
    public GameObject SudanBox;
    public GameObject CardBagPanel;
    public GameObject HelpBtn;
    public GameObject NextDay_Day;
    public GameObject NextDay_Night;
    public Button prev_ui;

    public MapController mapController;
    public CardDropManager cardDropManager;
    /// <summary>The desk's input binders (Bag1..Bag4 and the rest).</summary>
    public List<ActionBinder> actionBinders = new List<ActionBinder>();
    /// <summary>The Sultan cards drawn this round.</summary>
    public List<Card> currentSudanCards = new List<Card>();

    // Panels and overlays the desk opens.
    public HandBagPanelController handBagPanel;
    /// <summary>The card details panel.</summary>
    public CardInfoNewController cardInfo;
    public RitePanelShowController ritePanel;
    public NoteListController noteListController;
    public PromptController promptController;
    public ConfirmController confirmController;
    public OptionController optionController;
    public WizardController wizardController;
    public SlideController slideController;
    public PromptChangeNameController promptChangeNameController;
    public DifficultyPanelController difficultyPanelController;
    public RiteResultPanelController riteResultPanel;
    public ESCGameController escGameController;
    public StoryController storyController;

    public sealed class __c__DisplayClass0_0
    {
        public GameController __4__this { get; set; }
    }

    public sealed class __c__DisplayClass0_1
    {
        public bool need_save { get; set; }
        public __c__DisplayClass0_0 CS___8__locals1 { get; set; }

        /// <summary>The continuation that runs when the desk's load completes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void _Start_b__0()
        {
        }
    }

    /// <summary>Unity's start message: loads the desk, then runs the load continuation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start()
    {
        Inst = this;
        var outer = new __c__DisplayClass0_0 { __4__this = this };
        var closure = new __c__DisplayClass0_1 { need_save = false, CS___8__locals1 = outer };
        closure._Start_b__0();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnActive()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeactive()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDestroy()
    {
        if (Inst == this) Inst = null;
    }

    public bool HasCardInfoShow() => cardInfo != null && cardInfo.gameObject.activeInHierarchy;

    public bool HasBagPanelShow() => handBagPanel != null && handBagPanel.gameObject.activeInHierarchy;

    public bool HasRitePanelShow() => ritePanel != null && ritePanel.gameObject.activeInHierarchy;

    public List<Card> GetCurrentSudanCard() => currentSudanCards;

    /// <summary>Selects the hand's first active card; false when the hand has none.</summary>
    public bool SelectFirstCard()
    {
        if (hand == null) return false;
        var cards = hand.GetComponentsInChildren<CardController>(false);
        for (int i = 0; i < cards.Length; i++)
        {
            if (cards[i] != null && cards[i].enabled && cards[i].gameObject.activeInHierarchy)
            {
                if (GameApplication.input != null) GameApplication.input.SetSelectionGameObject(cards[i].gameObject);
                else cards[i].Select();
                return true;
            }
        }
        return false;
    }

    /// <summary>Shows the hand cards of the player's current bag and hides the others.</summary>
    public void UpdateHandCards(bool animate)
    {
        if (hand == null) return;
        int bagIndex = GameApplication.player?.BagIndex ?? 0;
        var cards = hand.GetComponentsInChildren<CardController>(true);
        for (int i = 0; i < cards.Length; i++)
        {
            if (cards[i]?.card != null) cards[i].gameObject.SetActive(cards[i].card.bag == bagIndex);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowMenu()
    {
        if (escGameController != null) escGameController.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowDifficulty()
    {
        if (difficultyPanelController != null) difficultyPanelController.gameObject.SetActive(true);
    }

    public void ShowStory()
    {
        if (storyController != null) storyController.gameObject.SetActive(true);
    }

    public void ShowSudanBox()
    {
    }

    /// <summary>Goes back to the previous round.</summary>
    public void OnPrevRound()
    {
        if (CurrentRoundNumber > 0) CurrentRoundNumber--;
    }

    /// <summary>Ends the day and starts the next round.</summary>
    public void OnNextRound()
    {
        CurrentRoundNumber++;
    }
}
