using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Context bar menu that swaps its button set per context; most behaviour is forwarded to
/// luaReplacement, this class keeps the button lists, the tweens and the disabled flag.
/// </summary>
public class ContextBarScript : MenuDefinition
{
  public const int DEFAULT_WIDTH = 200;

  //Percentage offscreen beneath parent the the menu should be after transtioning offscreen.
  private const float OFFSCREEN_OFFSET = 0.15f;
  private const float RESIZE_TIME = 0.3f; //Seconds it should take to resize the menu once.
  private const float OFFSCREEN_TIME = 0.18f; //Seconds it should take to move the contextbar offscreen
  public const float BUTTON_OFFSET = -8f;//Offset from the top-left corner where the buttons should display.

  private UIWidget widget_;
  public UIPanel clippingPanel_; //NGUI panel to clip buttons which are off screen.
  public bool showLabels = false;
  Game.ContextStatic activeContext = null;
  Game.ContextStatic queuedContext = null;
  private bool expanded = false;
  private bool disabled = false;

  //List of GameObjects representing visible buttons.
  private List<GameObject> visibleButtons_;
  //List of GameObjects representing hidden buttons.
  private List<GameObject> hiddenButtons_;
  //Button dictionary, with buttonids as keys.
  private Dictionary<string, ContextBarButtonScript> buttonDictionary = null;
  //List of delayed inbound SetButtonEnabled actions which will be cleared out at Show time
  private Dictionary<string, bool> delayedSetButtonEnabled = null;

  //Children of this menu containing objects useful for animation.

  private TweenWidth widthTween_; //Animates the contextbar widening.
  private TweenPosition positionTween_; //Anmiates the contextbar moving offscreen, to the right and back.
  private TweenRotation rotationTween_; //Animates the expandbutton rotating as the contextbar opens and closes.

  //Contextual button prefab.  A copy of this garbage collected subelement will be generated for each button the
  //menu displays.
  public Transform buttonPrefab_;
  //The button that toggles expanding and collapsing of the menu.
  public GameObject expandBtn_;

  //NGUI grid at the base of the menu which holds all the buttons as they're added and maintains positioning and
  //padding.
  public UIGrid buttonGrid;

  //Default context for islands
  public Game.ContextStatic defaultContext = null;

  //Default context for visiting players
  public Game.ContextStatic friendDefaultContext = null;

  //Default context for overrided admin console 
  public Game.ContextStatic adminDefaultContext = null;

  //Backing of context bar
  public UI2DSprite backing;

  public Game.ContextButtonStatic confirmButtonStatic = null;

  public AudioClip contextBarExpand;
  public AudioClip contextBarContract;

  public UIWidget[] updateWidgets;

  public Game.ContextStatic ActiveContext {
    get { return activeContext; }
    set { activeContext = value; }
  }

  public Game.ContextStatic QueuedContext {
    get { return queuedContext; }
    set { queuedContext = value; }
  }

  public Dictionary<string, ContextBarButtonScript> ButtonDictionary {
    get { return buttonDictionary; }
  }

  public List<GameObject> VisibleButtons {
    get { return visibleButtons_; }
  }

  public List<GameObject> HiddenButtons {
    get { return hiddenButtons_; }
  }

  public TweenPosition PositionTween {
    get {
      // Lazily fetched, so the tween is available even when read before Awake.
      if (ReferenceEquals(positionTween_, null))
        positionTween_ = GetComponent<TweenPosition>();

      return positionTween_;
    }
  }

  public TweenWidth WidthTween {
    get { return widthTween_; }
  }

  public TweenRotation RotationTween {
    get { return rotationTween_; }
  }

  public UIPanel ClippingPanel {
    get { return clippingPanel_; }
  }

  public UIGrid ButtonGrid {
    get { return buttonGrid; }
  }

  //Accessors for sub-elementsand the state of their animation.
  public bool Expanded {
    get { return expanded; }
    set { expanded = value; }
  }

  public bool Disabled {
    get { return disabled; }
  }

  public bool ContextBarOpen { get { return Game.GameServerState.Instance.getPlayerOptions().ContextBarOpen; } }

  //Initially we want the offscreenTween to be applied when the app starts, so the rest of the context bar can't be
  //seen.  Using the Transition delegates on the tweens causes the tween to be immediately triggered and for it's
  //Update function to never be called.
  //
  //Instead, we're initializing the offscreenTween at Start time, and simply don't apply it anywhere else.
  void Start()
  {
    widthTween_.enabled = false;
    rotationTween_.enabled = false;
    // The rotation to apply once the context bar is expanded.
    rotationTween_.to.z = 180;
    rotationTween_.ResetToBeginning();
    positionTween_.enabled = false;
    // Starts one panel width to the right so the bar is fully offscreen before sliding in to zero.
    positionTween_.from =
        new Vector3(UIManager.Instance.GetComponent<UIPanel>().width, 0, 0);
    positionTween_.to = Vector3.zero;
    positionTween_.ResetToBeginning();
  }

  //Grabs the component references and sets up initial lists and dictionaries.
  protected override void Awake()
  {
    base.Awake();

    visibleButtons_ = new List<GameObject>();
    hiddenButtons_ = new List<GameObject>();
    buttonDictionary = new Dictionary<string, ContextBarButtonScript>();
    delayedSetButtonEnabled = new Dictionary<string, bool>();

    //Attempt to obtain required NGUI/NGUI Animations components.
    widget_ = GetComponent<UIWidget>();
    widthTween_ = GetComponent<TweenWidth>();
    rotationTween_ = expandBtn_.GetComponent<TweenRotation>();
    positionTween_ = GetComponent<TweenPosition>();

    // Anchors of the clipping panel and updateWidgets follow this widget on every change.
    GetComponent<UIWidget>().onChange += WidgetUpdated;
  }

  public event ContextButtonClickedDelegate ContextButtonClicked;

  private void Populate(Game.ContextStatic contextStatic)
  {
    luaReplacement.Populate(contextStatic, null);

    if (ContextInitialized != null) {
      ContextInitialized();
    }
  }

  //Add specified gameobject to this, as a child.
  public GameObject AddChild(GameObject parent, GameObject child)
  {
    return NGUITools.AddChild(parent, child);
  }

  //Add a new button to this menu
  public void AddButton(GameObject newBtn, bool visible)
  {
    if (visible) {
      //Add new button to list of visible buttons
      visibleButtons_.Add(newBtn);
    } else {
      //Add new button to list of hidden buttons
      hiddenButtons_.Add(newBtn);
    }
  }

  //Hide the context bar.
  public void Hide()
  {
    luaReplacement.Hide(this);
  }

  public void Disable()
  {
    disabled = true;
    Hide();
  }

  public void Enable()
  {
    disabled = false;
    Show();
  }

  //Show the context bar.
  public void Show()
  {
    //Don't allow the context bar to show when it's disabled.
    if (IsDisabled())
      return;

    luaReplacement.Show(this);

    //Process all of the delayed inbound calls since the last hide.
    if (delayedSetButtonEnabled != null && delayedSetButtonEnabled.Count > 0) {
      //Work on a copy, since SetButtonEnabled may write to the buffer.
      Dictionary<string, bool> actions = new Dictionary<string, bool>(delayedSetButtonEnabled);

      foreach (KeyValuePair<string, bool> entry in actions) {
        SetButtonEnabled(entry.Key, entry.Value);
      }

      //Clear out the buffer of delayed actions.
      delayedSetButtonEnabled.Clear();
    }

    //Determine if the context bar should be expanded or not.
    if (Game.GameServerState.Instance.getPlayerOptions().ContextBarOpen) {
      Expand(true);
    }
  }

  //Expand the context bar
  public void Expand(bool saveState = true)
  {
    AudioManager.PlaySound(contextBarExpand, AudioManager.SoundContext.ANY);
    luaReplacement.Expand(this);

    // The option is written only when it changes, avoiding a redundant save on every expand.
    if (saveState && !Game.GameServerState.Instance.getPlayerOptions().ContextBarOpen)
      Game.GameServerState.Instance.getPlayerOptions().SetContextBarState(true);
  }

  //Contract the context bar
  public void Contract(bool saveState = true)
  {
    AudioManager.PlaySound(contextBarContract, AudioManager.SoundContext.ANY);
    luaReplacement.Contract(this);

    if (saveState && Game.GameServerState.Instance.getPlayerOptions().ContextBarOpen)
      Game.GameServerState.Instance.getPlayerOptions().SetContextBarState(false);
  }

  //Tween event handler, fires when the offscreen tween reaches it's ending points.
  public void OffscreenTransitionComplete()
  {
    if (queuedContext != null) {
      //Populate the new Context Bar using the new context.
      luaReplacement.Populate(queuedContext, this);
    }
  }

  //Tween event handler, fires when the width tween reaches it's ending points.
  void UpdateWidthComplete()
  {
    //For the widthTween, we don't actually need to do anything at onfinished.
  }

  //Called when the expand button is pressed (starts the offscreenTween, expanding the context bar.)
  public void ResizeButtonPressed()
  {
    luaReplacement.ResizeButtonPressed(this);
  }

  //Destroy GameObject instance of each button and clear their reference from visibleButtons_ and hiddenButtons_
  //Also set the width of the context bar to 0 so they turn into bakground chrome.
  public void DestroyButtonInstances()
  {
    //If ContextBar is expanded, contract it.
    if (Expanded) {
      Contract(false);
    }

    //Cleanup all child attachments that are relying on this button existing
    foreach (GameObject button in visibleButtons_) {
      button.GetComponent<ContextBarButtonScript>().CleanupAttachments();
      NGUITools.Destroy(button);
    }
    //Destroy object instance and cleanup any reference.
    foreach (GameObject button in hiddenButtons_) {
      button.GetComponent<ContextBarButtonScript>().CleanupAttachments();
      NGUITools.Destroy(button);
    }

    //Clear out reference and lookup tables.
    buttonDictionary.Clear();
    visibleButtons_.Clear();
    hiddenButtons_.Clear();

    // Zero width leaves only the bar's chrome until a new button set widens it again.
    GetComponent<UIWidget>().width = 0;
  }

  public GameObject contextSource { get; private set; }
  public UIGameEntity contextEntity { get; private set; }

  //Queue a context/state to be loaded
  public void QueueContext(GameObject source, UIGameEntity entity, Game.ContextStatic context)
  {
    if (context == null) {
      Debug.LogError("ContextBarScript: Attempting to queue null context.  Aborting.");
      return;
    }

    // Skips a context already queued, or already active with nothing pending; an active context is
    // accepted again once a different one is queued.
    if (QueuedContext == context || (ActiveContext == context && QueuedContext == null))
      return; //Don't load the same context twice in a row.

    contextSource = source;
    contextEntity = entity;

    // Pending enable states belong to the outgoing context's buttons, so they are dropped before
    // the new set is built.
    delayedSetButtonEnabled.Clear();

    //Remember if the context bar is currently disabled.
    bool stateDisabled = IsDisabled();

    //Trigger fade out of current context
    luaReplacement.QueueContext(context, this);

    //If context bar is disabled, we're still expected to load the new context.
    if (Disabled) {
      luaReplacement.Populate(context, this);
    }

    if (stateDisabled) {
      Disable();
    }
  }

  //Queue a context with no source object or entity.
  public void QueueContext(Game.ContextStatic context)
  {
    QueueContext(null, null, context);
  }

  //Queue the default context for whatever is appropriate here.
  public void ShowDefault()
  {
    QueueContext(null, null, DefaultContext());
  }

  //Accessor for the disabled state of the context bar.
  public bool IsDisabled()
  {
    return disabled;
  }

  //Enabled or disable the specified button, using the 'buttonName' as a lookup in the buttonDictionary.
  public void SetButtonEnabled(string buttonName, bool enabled)
  {
    ContextBarButtonScript button = null;

    //Attempt to look up the button specified.
    if (buttonDictionary.TryGetValue(buttonName, out button)) {
      //Change the active state of the button if its state is different.
      if (button.Enabled != enabled) {
        button.SetEnabled(enabled);
      }
    } else if (!delayedSetButtonEnabled.ContainsKey(buttonName)) {
      //If the button doesn't exist yet, save the call off in the delayed actions list.
      //This lets Lua maintain existing working behavior when button prototypes are dispatched in the wrong order,
      //without introducing race conditions.
      delayedSetButtonEnabled.Add(buttonName, enabled);
    } else {
      //If we've encountered dupes, keep the latest requested state.
      delayedSetButtonEnabled[buttonName] = enabled;
    }
  }

  //Find and return GameObject of the specified button by it's id.
  public GameObject GetButtonObject(string buttonName)
  {
    ContextBarButtonScript button = null;

    //Attempt to look up the button specified.
    if (buttonDictionary.TryGetValue(buttonName, out button)) {
      return button.gameObject;
    } else {
      return null;
    }
  }

  //Expand or contract the context bar depending on it's current state.
  public void Resize()
  {
    //Only allow a single use of this at a time.
    widthTween_.enabled = false;

    //Call Lua method associated with method.
    luaReplacement.Resize(this);
  }

  //Disable/Enable input according to whether or not a tween is running.
  //We're checking the expand button's rotation tween because it's the last one to run when the context bar enables
  //or disables itself.  The input checks are based on this menu being live, so checking the last one
  //gives the most accurate reflection of the state that input would have.
  public bool Tweening()
  {
    // The rotation tween counts only while the expand button is active, since a hidden button's
    // tween never blocks input.
    return positionTween_.enabled || (rotationTween_.enabled && expandBtn_.gameObject.activeSelf);
  }

  //Handler for when a button in the context bar is pressed.
  public void ButtonPressed(Game.ContextButtonStatic button)
  {
    //Suppress interactions while the context bar is tweening.
    if (Tweening())
      return;

    //Because we can't guarantee a static reference to the Lua context, attempt to invoke the method on this script.
    //Script must have this method.
    if (button.LuaFunction != string.Empty) {
      // LuaFunction names a public instance method on luaReplacement, looked up by reflection at
      // press time.
      var method = luaReplacement.GetType().GetMethod(button.LuaFunction, BindingFlags.Instance
          | BindingFlags.Public);

      // Methods taking no parameters are called bare; any others receive this bar as their single
      // argument.
      if (method.GetParameters().Length == 0) {
        method.Invoke(luaReplacement, null);
      } else {
        method.Invoke(luaReplacement, new object[] { this });
      }
    }

    //If someone is listening to us, broadcast this even out
    if (ContextButtonClicked != null) {
      ContextButtonClickedArgs args = new ContextButtonClickedArgs();
      args.button = button;

      ContextButtonClicked(args);
    }
  }

  //Return the default context given the current state (minigame, visiting or not.)
  public Game.ContextStatic DefaultContext()
  {
    Game.ContextStatic context = defaultContext;

    ZodiacStarChartMenuScript minigameMenu =
        UIManager.Instance.FindActiveMenuOfType<ZodiacStarChartMenuScript>();
    // An active zodiac minigame menu overrides both the visiting and the island defaults.
    if (minigameMenu != null) {
      return minigameMenu.zodiacMinigame.DefaultContext();
    }

    // Visiting uses the friend context; otherwise the current island's context replaces
    // defaultContext when an island exists.
    if (Game.GameServerState.Instance.isVisiting()) {
      context = friendDefaultContext;
    } else {
      //Determine if an island is currently rendering, we need to set the context to that island's context.
      IslandDataContainer currIsland = GameStateManager.Instance.GetCurrentIsland();

      if (currIsland != null) {
        context = currIsland.defaultContext;
      }
    }

    return context;
  }

  void WidgetUpdated()
  {
    //UIManager takes care of updating anchors for the context bar - but not the contents of it
    clippingPanel_.GetComponent<UIPanel>().UpdateAnchors();

    for (int i = 0; i < updateWidgets.Length; i++) {
      updateWidgets[i].UpdateAnchors();
    }
  }

  //Event structure to pass context button data in.
  public class ContextButtonClickedArgs : EventArgs
  {
    public Game.ContextButtonStatic button;
  }
  public delegate void ContextButtonClickedDelegate(ContextButtonClickedArgs args);

  public event ContextInitializedDelegate ContextInitialized;
  public delegate void ContextInitializedDelegate();
}
