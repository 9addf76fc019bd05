/*
 * Turns events from the gallery screen and its sub-pages into spoken announcements while one
 * gallery panel is bound. Activate binds the module to a single panel controller by instance id,
 * enables help input and navigation, and speaks the opening text; Deactivate clears all of that
 * state again. The Handle methods each check that their source object sits under the bound panel,
 * then read text through the text reader and speak it. Repeated focus announcements are filtered
 * by remembering the last spoken selection id and message, which page and result changes reset.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;
namespace SultansGameAccessibility.Modules;
public sealed class GalleryAccessibilityModule : IDisposable {
 private readonly ISpeechOutput _speech;private readonly Action<string> _diagnostic;
 private readonly GalleryTextReader _textReader;private readonly PanelHelpInput _helpInput;
 private readonly GalleryCardDetailCancelInput _cardDetailCancelInput;
 private readonly GalleryNavigationModule _navigation;private GalleryPanelController? _controller;
 /// <summary>
 /// Holds the control already covered by the opening speech, so that its first selection event can
 /// be dropped once.
 /// </summary>
 private GalleryCardInfo? _cardDetail;private int _controllerId;private int _initialSelectionToSuppressId;
 private int _lastSelectionId;
 private string _lastAnnouncement=string.Empty;
 /// <summary>
 /// Ids of intermediate controls passed through during a bridged card-up move; each one is silenced
 /// once, and the set is emptied when the move ends.
 /// </summary>
 private readonly HashSet<int> _bridgeSelectionsToSuppress=[];
 /// <summary>
 /// True only while TryBridgeCardUp runs; HandleHistoryOpened reads it to mute the empty-history
 /// speech during a bridged move.
 /// </summary>
 private bool _cardUpBridgeInProgress;private bool _disposed;
 public GalleryAccessibilityModule(LocalizationCatalog localization,ISpeechOutput speech,Action<string> diagnostic){
  _speech=speech??throw new ArgumentNullException(nameof(speech));
  _diagnostic=diagnostic??throw new ArgumentNullException(nameof(diagnostic));
  _textReader=new GalleryTextReader(localization??throw new ArgumentNullException(nameof(localization)));
  _helpInput=new PanelHelpInput(diagnostic);_helpInput.HelpRequested+=OnHelpRequested;
  _cardDetailCancelInput=new GalleryCardDetailCancelInput(diagnostic);_cardDetailCancelInput.CancelRequested+=OnCardDetailCancelRequested;
  _navigation=new GalleryNavigationModule(diagnostic);
 }
 /// <summary>
 /// Re-reads the controller from its own GameObject and requires it to be active in the hierarchy.
 /// Deactivate runs first so a previously bound panel releases its inputs. If any step throws,
 /// Deactivate(controller) rolls back, and the id check there matches the panel that was just
 /// bound.
 /// </summary>
 internal void Activate(GalleryPanelController controller){
  ArgumentNullException.ThrowIfNull(controller);
  if(_disposed||controller.gameObject is null)return;
  try{
   var active=controller.gameObject.GetComponent<GalleryPanelController>();
   if(active?.gameObject is null||!active.gameObject.activeInHierarchy)return;
   Deactivate();_controller=active;_controllerId=active.GetInstanceID();_helpInput.Enable();
   _navigation.Activate(active);
   var selected=CurrentSelection();
   string initial=_textReader.ReadInitial(active);
   var native=selected?.GetComponent<Selectable>();
   if(native is not null)_navigation.ObserveSelection(native);
   // The focused control is stored both as the last selection and as the id to suppress, so a
   // following HandleSelection for that same control is skipped rather than repeating the opening
   // speech.
   _lastSelectionId=native?.GetInstanceID()??0;_initialSelectionToSuppressId=_lastSelectionId;
   _lastAnnouncement=initial;
   Speak(initial,"GALLERY_INITIAL_SPEECH");
   Log($"GALLERY_MODULE_ACTIVE controller={_controllerId}");
  }catch(Exception error){Log($"GALLERY_MODULE_ACTIVATE_FAILED:{error.GetType().Name}");Deactivate(controller);}
 }
 internal void Deactivate(GalleryPanelController? controller=null){
  // A call naming another panel than the bound one is ignored; a null argument, or no bound panel,
  // always resets.
  if(controller is not null&&_controllerId!=0&&controller.GetInstanceID()!=_controllerId)return;
  if(_controllerId!=0)Log("GALLERY_MODULE_INACTIVE controller="+_controllerId);
  _helpInput.Disable();_cardDetailCancelInput.Disable();_navigation.Deactivate();
  _cardDetail=null;_controller=null;_controllerId=0;_initialSelectionToSuppressId=0;
  _bridgeSelectionsToSuppress.Clear();_cardUpBridgeInProgress=false;
  ResetFocusState();
 }
 /// <summary>
 /// Returns the navigation module's answer on whether the move was bridged, or false when disposed
 /// or unbound. The finally block clears the flag and the suppression set, so suppressions only
 /// apply to selections reported while TryBridgeCardUp is running.
 /// </summary>
 internal bool HandlePageMove(Selectable selectable,UnityEngine.EventSystems.AxisEventData eventData){
  try{
   if(_disposed||_controller is null)return false;
   try{
    _cardUpBridgeInProgress=true;
    return _navigation.TryBridgeCardUp(selectable,eventData,
     intermediate=>_bridgeSelectionsToSuppress.Add(intermediate.GetInstanceID()));
   }finally{
    _cardUpBridgeInProgress=false;
    _bridgeSelectionsToSuppress.Clear();
   }
  }catch(Exception error){_bridgeSelectionsToSuppress.Clear();Log("GALLERY_PAGE_MOVE_FAILED:"+error.GetType().Name);return false;}
 }
 internal void HandleSelection(Selectable selectable){
  try{
   // While any replay view under the panel is active, selection speech is skipped here.
   var host=_controller?.gameObject;if(host is not null&&FindActive<OverNewController>(host) is not null){Log("GALLERY_REPLAY_SELECTION_DELEGATED");return;}
   if(!TryResolveSelection(selectable,out var active))return;
   _navigation.ObserveSelection(active);
   // Remove both tests for the id and consumes it, so each intermediate control is silenced only
   // once.
   if(_bridgeSelectionsToSuppress.Remove(active.GetInstanceID())){Log("GALLERY_CARD_UP_INTERMEDIATE_SUPPRESSED");return;}
   // The initial id is cleared on the first resolved selection whether or not it matches, so only
   // that next selection can count as a duplicate.
   if(_initialSelectionToSuppressId!=0){
    bool duplicate=active.GetInstanceID()==_initialSelectionToSuppressId;
    _initialSelectionToSuppressId=0;
    if(duplicate){Log("GALLERY_INITIAL_FOCUS_DUPLICATE_SUPPRESSED");return;}
   }
   string message=_textReader.ReadSelection(active,_controller!);
   // Empty text is skipped, and so is a control whose id and message both equal the last spoken
   // pair; the same control with different text is still spoken.
   if(message.Length==0||_lastSelectionId==active.GetInstanceID()&&string.Equals(_lastAnnouncement,message,StringComparison.Ordinal))return;
   _lastSelectionId=active.GetInstanceID();_lastAnnouncement=message;
   Speak(message,"GALLERY_FOCUS_SPEECH");
  }catch(Exception error){Log("GALLERY_SELECTION_FAILED:"+error.GetType().Name);}
 }
 internal void HandleHistoryOpened(OverRecordController controller){
  try{
   if(!IsCurrentSource(controller)||!controller.gameObject.activeInHierarchy)return;
   ResetFocusState();_navigation.RefreshHistory(controller);
   string announcement=_textReader.ReadHistoryPage(controller);
   // Speech happens only for an empty history and never during a card-up bridge; a non-empty
   // history speaks nothing here.
   if(controller.Count==0&&!_cardUpBridgeInProgress)Speak(announcement,"GALLERY_HISTORY_EMPTY_SPEECH");
   else if(controller.Count==0)Log("GALLERY_CARD_UP_HISTORY_SPEECH_SUPPRESSED");
  }catch(Exception error){Log("GALLERY_HISTORY_OPEN_FAILED:"+error.GetType().Name);}
 }
 internal void HandleCgOpened(GalleryCGPanelController controller){
  if(!PreparePage(controller,"GALLERY_CG_PAGE_READY"))return;
  _navigation.RefreshCg(controller);
 }
 internal void HandleCardsOpened(GalleryCardPanel controller){
  if(!PreparePage(controller,"GALLERY_CARD_PAGE_READY"))return;
  _navigation.RefreshCards(controller);
 }
 internal void HandleCardNavigationBuilt(GalleryCardPanel controller){
  if(!IsCurrentSource(controller)||!controller.gameObject.activeInHierarchy)return;
  _navigation.RefreshCards(controller);Log("GALLERY_CARD_NAVIGATION_REAPPLIED");
 }
 internal void HandleCardResultsChanged(GalleryCardPanel controller){
  try{if(!IsCurrentSource(controller)||!controller.gameObject.activeInHierarchy)return;ResetFocusState();Speak(_textReader.ReadCardResultCount(controller),"GALLERY_CARD_RESULTS_SPEECH");}
  catch(Exception error){Log("GALLERY_CARD_RESULTS_FAILED:"+error.GetType().Name);}
 }
 internal void HandleCardInfoShown(GalleryCardInfo controller){
  try{
   if(!IsCurrentSource(controller)||!controller.gameObject.activeInHierarchy)return;
   // Keeps the detail component so the cancel input can close it later.
   ResetFocusState();_cardDetail=controller.gameObject.GetComponent<GalleryCardInfo>()??controller;_cardDetailCancelInput.Enable();
   Speak(_textReader.ReadCardDetail(controller),"GALLERY_CARD_DETAIL_SPEECH");
  }catch(Exception error){Log("GALLERY_CARD_DETAIL_FAILED:"+error.GetType().Name);}
 }
 internal void HandleCardInfoClosing(GalleryCardInfo controller){if(!IsCurrentSource(controller))return;_cardDetailCancelInput.Disable();_cardDetail=null;ResetFocusState();}
 internal void HandlePlotSelected(GalleryCardInfo controller){
  try{
   if(!IsCurrentSource(controller)||!controller.gameObject.activeInHierarchy)return;
   // While PlotMask is showing, the prompt is read instead of the plot text;
   // HandleSpoilerConfirmed reads the content afterwards.
   string message=controller.PlotMask?.activeInHierarchy==true?_textReader.ReadPlotPrompt(controller):_textReader.ReadPlotContent(controller);
   if(message.Length>0)Speak(message,"GALLERY_PLOT_SPEECH");
  }catch(Exception error){Log("GALLERY_PLOT_FAILED:"+error.GetType().Name);}
 }
 internal void HandleSpoilerConfirmed(GalleryCardInfo controller){
  try{
   if(!IsCurrentSource(controller))return;string message=_textReader.ReadPlotContent(controller);
   if(message.Length>0)Speak(message,"GALLERY_PLOT_CONFIRMED_SPEECH");
  }catch(Exception error){Log("GALLERY_PLOT_CONFIRM_FAILED:"+error.GetType().Name);}
 }
 internal void HandleBigCg(GalleryCGPanelController controller){
  try{
   if(!IsCurrentSource(controller)||controller.BigCGContainer?.gameObject?.activeInHierarchy!=true)return;
   Speak(_textReader.ReadBigCg(controller),"GALLERY_BIG_CG_SPEECH");
  }catch(Exception error){Log("GALLERY_BIG_CG_FAILED:"+error.GetType().Name);}
 }
 /// <summary>
 /// A second call does nothing. Handlers are unsubscribed before their inputs are disposed, and
 /// once _disposed is set, Activate refuses to bind again.
 /// </summary>
 public void Dispose(){
  if(_disposed)return;Deactivate();
  _helpInput.HelpRequested-=OnHelpRequested;_helpInput.Dispose();
  _cardDetailCancelInput.CancelRequested-=OnCardDetailCancelRequested;_cardDetailCancelInput.Dispose();
  _navigation.Dispose();_disposed=true;
 }
 private void OnHelpRequested(){
  try{
   var host=_controller;if(host?.gameObject is null||!host.gameObject.activeInHierarchy)return;
   Speak(_textReader.ReadOverview(host),"GALLERY_HELP_SPEECH");
  }catch(Exception error){Log("GALLERY_HELP_FAILED:"+error.GetType().Name);}
 }
 /// <summary>
 /// Shared guard for page openings; resetting the focus filter lets the first selection on the new
 /// page be spoken even if its id matches the last one.
 /// </summary>
 private bool PreparePage(Component? source,string marker){
  try{
   if(!IsCurrentSource(source)||!source!.gameObject.activeInHierarchy)return false;
   ResetFocusState();Log(marker);return true;
  }catch(Exception error){Log(marker+"_FAILED:"+error.GetType().Name);return false;}
 }
 private void OnCardDetailCancelRequested(){
  var detail=_cardDetail;
  // A detail that is gone, hidden or outside the panel only turns off the cancel input and is
  // forgotten.
  if(detail?.gameObject is null||!detail.gameObject.activeInHierarchy||!IsCurrentSource(detail)){_cardDetailCancelInput.Disable();_cardDetail=null;return;}
  _cardDetailCancelInput.Disable();
  try{
   detail.OnClose();
   Log("GALLERY_CARD_DETAIL_CANCEL_OK selection="+(CurrentSelection()?.GetInstanceID()??0));
  }catch(Exception error){Log("GALLERY_CARD_DETAIL_CANCEL_FAILED:"+error.GetType().Name);if(detail.gameObject.activeInHierarchy)_cardDetailCancelInput.Enable();}
 }
 /// <summary>
 /// Accepts a selection only when it is active, under the panel, allowed by any open modal, and is
 /// the GameObject currently reported as selected; native is the Selectable fetched from that
 /// GameObject.
 /// </summary>
 private bool TryResolveSelection(Selectable? selectable,out Selectable native){
  native=null!;
  if(selectable?.gameObject is null||!selectable.gameObject.activeInHierarchy||!IsCurrentSource(selectable)||!IsAllowedByActiveModal(selectable.gameObject))return false;
  var component=selectable.gameObject.GetComponent<Selectable>();
  var selected=CurrentSelection();
  if(component is null||selected is null||selected.GetInstanceID()!=selectable.gameObject.GetInstanceID())return false;
  native=component;return true;
 }
 /// <summary>
 /// The first active modal found decides, in this order: replay view, card detail (limited to
 /// PlotMask while it shows), then big CG. With none open, every control is allowed; with no bound
 /// panel, none is.
 /// </summary>
 private bool IsAllowedByActiveModal(GameObject selected){
  var host=_controller?.gameObject;if(host is null)return false;
  var replay=FindActive<OverNewController>(host);
  if(replay?.gameObject is not null)return IsWithin(selected,replay.gameObject);
  var card=FindActive<GalleryCardInfo>(host);
  if(card?.gameObject is not null)return card.PlotMask?.activeInHierarchy==true?IsWithin(selected,card.PlotMask!):IsWithin(selected,card.gameObject);
  var cg=FindActive<GalleryCGPanelController>(host);
  if(cg is not null&&cg.BigCGContainer?.gameObject?.activeInHierarchy==true)return IsWithin(selected,cg.BigCGContainer.gameObject);
  return true;
 }
 private bool IsCurrentSource(Component? source){var host=_controller?.gameObject;return source?.gameObject is not null&&host is not null&&host.activeInHierarchy&&IsWithin(source.gameObject,host);}
 /// <summary>
 /// Searches inactive children too and returns the first component whose GameObject is active in
 /// the hierarchy, or null.
 /// </summary>
 private static T? FindActive<T>(GameObject root)where T:Component{Il2CppArrayBase<T>? components=root.GetComponentsInChildren<T>(true);if(components is null)return null;for(int index=0;index<components.Length;index++){var component=components[index];if(component?.gameObject?.activeInHierarchy==true)return component;}return null;}
 private static bool IsWithin(GameObject candidate,GameObject root)=>candidate.GetInstanceID()==root.GetInstanceID()||candidate.transform.IsChildOf(root.transform);
 /// <summary>
 /// Tries the game's input selection first, then the game's event system, then Unity's current
 /// EventSystem.
 /// </summary>
 private static GameObject? CurrentSelection()=>GameApplication.input?.currentSelectionGameObject??GameApplication.selection?.eventSystem?.currentSelectedGameObject??UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
 private void ResetFocusState(){_lastSelectionId=0;_lastAnnouncement=string.Empty;}
 /// <summary>
 /// Empty text is never sent; each spoken message interrupts the one before it, and the result is
 /// logged with the message length.
 /// </summary>
 private void Speak(string announcement,string marker){
  if(announcement.Length==0)return;
  bool spoke=_speech.Speak(announcement,interrupt:true);
  Log(spoke?marker+"_OK length="+announcement.Length:marker+"_FAILED");
 }
 /// <summary>
 /// Any failure from the diagnostic callback is swallowed, so logging cannot break a handler.
 /// </summary>
 private void Log(string message){try{_diagnostic(message);}catch{}}
}
