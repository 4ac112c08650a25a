/*
 * Tracks a player's onboarding stage and per-hint counters in PlayerPrefs, and decides which
 * tutorial overlay follows a combo. Init loads the saved progression and marks it Done unless the
 * arena is "academy-room" or a development flag forces it. When not Done, Init loads the counters
 * and advances the stage through UpdateProgression. In bot matches, SetStateForCombo picks a
 * current counter through SetState, which also derives the extra-move and create-special variants
 * from that counter's count. ShowComboOverlay then builds a positioned, timed overlay sequence,
 * and Increment bumps and saves the current counter. ShowHelperOverlay separately shows an overlay
 * named by a stored key and deletes the key at three seconds.
 */
using System.Collections.Generic;
using System.Linq;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using utils;
using view;
using services;
using UnityEngine;
using UnityEngine.UI;

public class UIOnboarding
{
  /// <summary>
  /// Progression is saved as the enum's int value under this key.
  /// </summary>
  private const string PROGRESSION_KEY = "UIOnboarding_Progression";
  private const string EXTRA_MOVE_KEY = "UIOnboarding_ExtraMove";
  private const string CREATE_SPECIALS_KEY = "UIOnboarding_CreateSpecials";

  /// <summary>
  /// Each counter is saved under this prefix plus the enum name, e.g. the prefix followed by
  /// "ComboCreated".
  /// </summary>
  private const string COUNTER_KEY_PREFIX = "UIOnboardingCounter_";
  private const string HELPER_KEY = "Onboarding_ShowHelperOverlay";

  public UIOnboardingProgression Progression;
  public bool IsDone => Progression == UIOnboardingProgression.Done;

  private Dictionary<UIOnboardingCounter, int> counters;
  private CanvasGroup currOverlay;

  private static UIOnboarding instance;
  /// <summary>
  /// Lazily creates the single instance on first access and returns the same one afterwards.
  /// </summary>
  public static UIOnboarding Instance
  {
    get
    {
      instance = instance ?? new UIOnboarding();
      return instance;
    }
  }

  public void Init(ArenaItemConfig arenaConfig)
  {
    bool showOnboarding = arenaConfig.id == "academy-room";
    bool showOnboarding2 = arenaConfig.id == "spotlight-stars";

    // The reset flag rewinds to FirstGame and zeroes every saved counter before anything is
    // loaded.
    if (Configurations.ENABLED(DEVELOPMENT_FLAG.RESET_ONBOARDING))
    {
      SetProgression(UIOnboardingProgression.FirstGame);
      foreach (UIOnboardingCounter k in System.Enum.GetValues(typeof(UIOnboardingCounter)))
        PlayerPrefs.SetInt($"{COUNTER_KEY_PREFIX}{k}", 0);
    }

    if (Configurations.ENABLED(DEVELOPMENT_FLAG.FORCE_ENABLE_ONBOARDING))
      showOnboarding = true;

    int progressionNo = PlayerPrefs.GetInt(PROGRESSION_KEY, 0);
    // A saved number outside the enum is ignored, leaving Progression at its current value.
    if (System.Enum.IsDefined(typeof(UIOnboardingProgression), progressionNo))
      Progression = (UIOnboardingProgression)progressionNo;

    // Outside the onboarding arena, unfinished progression is saved as Done. Later Init calls then
    // skip onboarding even in "academy-room" unless the reset flag is on.
    if (Progression < UIOnboardingProgression.Done && !showOnboarding)
      SetProgression(UIOnboardingProgression.Done);

    Debug.Log("Onboarding::Progression " + Progression);

    // The overlay root is visible only while onboarding is unfinished, and every child container
    // starts hidden.
    GameUI.Elements.Onboarding.gameObject.SetActive(!IsDone);

    foreach (Transform overlayContainer in GameUI.Elements.Onboarding)
      overlayContainer.gameObject.SetActive(false);

    currExtraMoveVariant = ExtraMoveVariant.Normal;

    // Once Done, counters is never loaded.
    if (IsDone) return;

    counters = new Dictionary<UIOnboardingCounter, int>();
    foreach (UIOnboardingCounter k in System.Enum.GetValues(typeof(UIOnboardingCounter)))
    {
      counters[k] = PlayerPrefs.GetInt($"{COUNTER_KEY_PREFIX}{k}", 0);
      Debug.LogFormat("Onboarding::Counter {0}={1}", k, counters[k]);
    }

    var rules = arenaConfig.matchRules;
    UpdateProgression(rules);
  }

  public int GetCounterValue(UIOnboardingCounter counter)
  {
    // Returns int.MaxValue instead of reading counters, which is not loaded once Done.
    if (IsDone) return int.MaxValue;
    return counters[counter];
  }

  public void Increment()
  {
    // Does nothing unless SetState last picked a counter.
    if (currCounter == null) return;

    Debug.Log("Onboarding::Increment " + currCounter);

    counters[currCounter.Value]++;
    PlayerPrefs.SetInt($"{COUNTER_KEY_PREFIX}{currCounter}", counters[currCounter.Value]);
  }

  public void SetShowHelperOverlay(string helper)
  {
    PlayerPrefs.SetString(HELPER_KEY, helper);
  }

  private ExtraMoveVariant currExtraMoveVariant;
  private CreateSpecialVariant currCreateSpecialVariant;

  public ExtraMoveVariant GetExtraMoveVariant()
  {
    return currExtraMoveVariant;
  }

  public CreateSpecialVariant GetCreateSpecialVariant()
  {
    return currCreateSpecialVariant;
  }

  public bool IsShortBlueOverlay()
  {
    // True for BlueComboCreated when that counter is between 1 and 4.
    return currCounter == UIOnboardingCounter.BlueComboCreated && currCounter != null && counters[currCounter.Value] > 0 && counters[currCounter.Value] < 5;
  }
  
  public void SetStateForCombo(ComboModel combo, bool isLeft, BoardView board)
  {
    // Clears state first, so non-bot matches, finished onboarding and ability combos leave no
    // counter set.
    SetState(null);

    if (!GameClientSide.IsBots(AppManager.Instance.activeGame.gameData.MatchType))
      return;

    if (IsDone) return;
    if (combo.isAbility) return;

    // The colour comes from the first combo position only.
    var slot = board.GetSlotView(combo.positions[0]);
    var slotColor = slot.Slot.color.GetSlotColor();

    // Branch order sets priority: first-ever combo, first blue (left), first red (right), special
    // created on an extra move, then repeat blue hints. Example: a left blue combo with
    // BlueComboCreated = 2 fails the first-blue test, so it reaches the last branch unless it is
    // an extra move that created a special.
    if (Progression == UIOnboardingProgression.FirstGame && isLeft && counters[UIOnboardingCounter.ComboCreated] == 0)
    {
      SetState(UIOnboardingCounter.ComboCreated);
    }
    else if (Progression >= UIOnboardingProgression.FirstBooster && isLeft && slotColor == SlotColor.Blue && counters[UIOnboardingCounter.BlueComboCreated] == 0)
    {
      SetState(UIOnboardingCounter.BlueComboCreated);
    }
    else if (Progression >= UIOnboardingProgression.FirstBooster && !isLeft && slotColor == SlotColor.Red && counters[UIOnboardingCounter.RedComboCreated] == 0)
    {
      SetState(UIOnboardingCounter.RedComboCreated);
    }
    else if(combo.isExtraMove && combo.specialValueCreated != null){
      var special = combo.specialValueCreated.Value.value;
      if (special <= SlotValueType.Fireworks)
      {
        string counterName = $"SpecialCreated{special}";
        if (System.Enum.IsDefined(typeof(UIOnboardingCounter), counterName))
        {
          var counter = (UIOnboardingCounter)System.Enum.Parse(typeof(UIOnboardingCounter), counterName);
          SetState(counter);
        }
      }
    }
    else if (Progression >= UIOnboardingProgression.FirstBooster && isLeft && slotColor == SlotColor.Blue && counters[UIOnboardingCounter.BlueComboCreated] < 5)
    {
      SetState(UIOnboardingCounter.BlueComboCreated);
    }
  }

  private void SetState(UIOnboardingCounter? counter)
  {
    currCounter = counter;

    currExtraMoveVariant = ExtraMoveVariant.Normal;
    currCreateSpecialVariant = CreateSpecialVariant.Short;

    if (counter == null) return;

    Debug.Log("Onboarding::SetState counter " + counter);

    // Only the special counters change variants; the others keep Normal/Short from the reset
    // above.
    switch (counter.Value)
    {
      case UIOnboardingCounter.SpecialCreatedRow:
      case UIOnboardingCounter.SpecialCreatedColumn:
        case UIOnboardingCounter.SpecialCreatedBomb:
        case UIOnboardingCounter.SpecialCreatedFireworks:
        // By count: 0 gives First/Long, 1 gives Onboarding/Onboarding, 2 gives Onboarding/Long, 3
        // to 5 give Long/Long, and 6 or more give Long/Short.
        var cnt = counters[counter.Value];
        if (cnt == 0)
        {
          currExtraMoveVariant = ExtraMoveVariant.First;
          currCreateSpecialVariant = CreateSpecialVariant.Long;
        }
        else if (cnt == 1)
        {
          currExtraMoveVariant = ExtraMoveVariant.Onboarding;
          currCreateSpecialVariant = CreateSpecialVariant.Onboarding;
        }
        else if (cnt == 2)
        {
          currExtraMoveVariant = ExtraMoveVariant.Onboarding;
          currCreateSpecialVariant = CreateSpecialVariant.Long;
        }
        else if (cnt <= 5)
        {
          currExtraMoveVariant = ExtraMoveVariant.Long;
          currCreateSpecialVariant = CreateSpecialVariant.Long;
        }
        else
        {
          currExtraMoveVariant = ExtraMoveVariant.Long;
          currCreateSpecialVariant = CreateSpecialVariant.Short;
        }
        break;
    }
  }

  public Tween ShowComboOverlay(ComboModel combo, BoardView board, out float delay)
  {
    delay = 0f;

    if (currCounter == null) return null;

    // The short blue case yields an empty sequence and a fixed 0.7 s delay instead of an overlay.
    if (IsShortBlueOverlay()) {
      delay = 0.7f;
      // show the blue short combo but with empty effect (just wait 0.7 seconds)
      return DOTween.Sequence().AppendCallback(() => {});
    }

    bool showSpecial = currCounter.ToString().StartsWith("SpecialCreated");
    bool showLongBlueOrRed = (currCounter == UIOnboardingCounter.BlueComboCreated || currCounter == UIOnboardingCounter.RedComboCreated);

    // Special overlays appear only with the Long variant, which SetState picks at counts 0 and 2
    // to 5.
    if (showSpecial && currCreateSpecialVariant != CreateSpecialVariant.Long)
      return null;

    // The container is the child named after the counter; a missing child means no overlay.
    var overlayContainer = GameUI.Elements.Onboarding.Find(currCounter.ToString());
    if (overlayContainer == null)
      return null;

    currOverlay = overlayContainer.GetComponent<CanvasGroup>();
    
    // Takes the bounding box of the combo cells. Horizontal or square combos use the "Wide" child,
    // taller ones use "Narrow".
    int minX = combo.positions.Min(p => p.x);
    int minY = combo.positions.Min(p => p.y);
    int maxX = combo.positions.Max(p => p.x);
    int maxY = combo.positions.Max(p => p.y);

    int deltaX = maxX - minX;
    int deltaY = maxY - minY;

    string variantName = deltaX >= deltaY ? "Wide" : "Narrow";

    var overlay = currOverlay.transform.Find(variantName).GetComponent<RectTransform>();

    float overlayMinX = board.GetBoardWorldRect().xMin;
    float overlayMaxX = board.GetBoardWorldRect().xMax;

    var worldMin = board.GetBoardCellWorldPosition(minX, minY);
    var worldMax = board.GetBoardCellWorldPosition(maxX, maxY);

    // width of overlay in world points at 100% scale
    float overlayWorldWidth = 0.01f * overlay.sizeDelta.x;

    if (deltaX >= deltaY)
    {
      // Centred on the combo and clamped so the overlay's half width stays inside the board. It
      // sits on row minY-1, or on row maxY+1 when the combo touches row 0; e.g. cells x 2..4 at y
      // 0 centre between cells 2 and 4 on row 1.
      float overlayX = 0.5f * (worldMin.x + worldMax.x);
      overlayX = Mathf.Clamp(overlayX, overlayMinX + 0.5f * overlayWorldWidth, overlayMaxX - 0.5f * overlayWorldWidth);
      float overlayY = minY == 0 ? board.GetBoardCellWorldPosition(0, maxY + 1).y : board.GetBoardCellWorldPosition(0, minY - 1).y;

      overlay.position = new Vector3(overlayX, overlayY);
    }
    else
    {
      // When maxX > 3 the overlay sits half its width left of column minX-1, otherwise half its
      // width right of column maxX+1. It is vertically centred on the combo.
      float overlayX = maxX > 3 ? board.GetBoardCellWorldPosition(minX - 1, 0).x - 0.5f * overlayWorldWidth : board.GetBoardCellWorldPosition(maxX+1, 0).x + 0.5f * overlayWorldWidth;
      float overlayY = 0.5f * (worldMin.y + worldMax.y);

      overlay.position = new Vector3(overlayX, overlayY);
    }
    
    if (showSpecial)
    {
      // Shows the created special's sprite for its colour and type.
      overlay.GetComponentInChildren<Image>().sprite = GemsSpriteMap.GetSprite(combo.specialValueCreated.Value.color, combo.specialValueCreated.Value.value);
    }

    overlay.transform.localScale = Vector3.zero;
    currOverlay.alpha = 0f;

    float scale = showSpecial ? 1.2f : 1f;

    // search for overlay highlighted objects
    Transform overlayHighlightedObject = currCounter == UIOnboardingCounter.BlueComboCreated ? GameUI.PlayerLeft.Booster.transform :
      currCounter == UIOnboardingCounter.RedComboCreated ? GameUI.PlayerRight.Booster.transform : null;

    // Non-booster hints fade at 2.0 s, deactivate at 2.3 s and hide the dim overlay at 1.8 s.
    // Blue/red hints fade at 2.5 s, deactivate at 2.8 s, hide at 4.2 s and restore sorting at 4.5
    // s.
    float timeoutToFade = showLongBlueOrRed ? 2.5f : 2;
    float timeoutToHide = showLongBlueOrRed ? 4.2f : 1.8f;

    var seq = DOTween.Sequence();
    seq.InsertCallback(0, () =>
    {
      currOverlay.gameObject.SetActive(true);

      foreach (Transform cnt in currOverlay.transform)
        cnt.gameObject.SetActive(cnt.name == variantName);
    });
    seq.Insert(0, currOverlay.DOFade(1, 0.3f));
    seq.Insert(0, overlay.transform.DOScale(scale, 0.3f).SetEase(Ease.OutBack));
    seq.InsertCallback(0, () =>
    {
      GameUI.Elements.Overlay.Show(UIOverlay.Mode.All, 0.8f, overlayHighlightedObject);
      if (overlayHighlightedObject != null) {
        foreach(var r in overlayHighlightedObject.GetComponentsInChildren<Renderer>()) {
          // Raises the highlighted booster's renderers by 100; the callback at timeoutToHide + 0.3
          // lowers them by the same 100.
          r.sortingOrder += 100;
        }
      }
    });
    seq.Insert(timeoutToFade, currOverlay.DOFade(0, 0.3f));
    seq.InsertCallback(timeoutToFade + 0.3f, () =>
    {
      currOverlay.gameObject.SetActive(false);
      currOverlay = null;
    });

    // Measured before the hide callbacks are added, so for blue/red the delay is 2.8 s while the
    // sequence runs on to 4.5 s.
    delay = seq.Duration();

    seq.InsertCallback(timeoutToHide, () => GameUI.Elements.Overlay.Hide());
    
    if (overlayHighlightedObject != null)
    seq.InsertCallback(timeoutToHide + 0.3f, () => {
      foreach(var r in overlayHighlightedObject.GetComponentsInChildren<Renderer>()) {
        r.sortingOrder -= 100;
      }
    });

    return seq;
  }

  public Tween ShowHelperOverlay()
  {
    // The name comes from SetShowHelperOverlay; an empty or unset key shows nothing.
    var overlayName = PlayerPrefs.GetString(HELPER_KEY);
    if (string.IsNullOrEmpty(overlayName))
      return null;

    // The root is enabled here even when onboarding is Done, unlike Init.
    GameUI.Elements.Onboarding.gameObject.SetActive(true);

    var overlayContainer = GameUI.Elements.Onboarding.Find(overlayName);
    if (overlayContainer == null)
      return null;

    var overlay = overlayContainer.GetComponent<CanvasGroup>();
    overlay.gameObject.SetActive(true);
    overlay.alpha = 0f;

    var seq = DOTween.Sequence();
    seq.Insert(0, overlay.DOFade(1, 0.3f));
    seq.InsertCallback(0, () =>
    {
      GameUI.Elements.Overlay.Show(UIOverlay.Mode.Top | UIOverlay.Mode.Board);
    });
    seq.InsertCallback(3, () =>
    {
      GameUI.Elements.Overlay.Hide();
    });

    seq.InsertCallback(3, () =>
    {
      // Deleting the key at 3 s keeps a later call from showing the same helper again, provided
      // the sequence reaches that point.
      PlayerPrefs.DeleteKey(HELPER_KEY);
    });
    
    seq.Insert(3, overlay.DOFade(0, 0.2f).OnComplete(() =>
    {
      overlay.gameObject.SetActive(false);
      overlay = null;
    }));


    return seq;
  }

  public void UpdateProgression(MatchRulesModel gameRules)
  {
    // The steps run in order so one call can advance several stages. For example, FirstGame with
    // games played and abilities unlocked moves to NoBooster, then FirstBooster, saving the game
    // count. EarlyBoosters needs a later call with a higher game count.
    if (Progression == UIOnboardingProgression.FirstGame && MainUser.TotalGamesPlayed > 0)
      SetProgression(UIOnboardingProgression.NoBooster);
      
    if (Progression < UIOnboardingProgression.FirstBooster && !gameRules.abilityLocked)
    {
      SetProgression(UIOnboardingProgression.FirstBooster);
      PlayerPrefs.SetInt("UIOnboarding_games_played_on_booster_unlock", MainUser.TotalGamesPlayed);
    }
      
    if (Progression == UIOnboardingProgression.FirstBooster && MainUser.TotalGamesPlayed > PlayerPrefs.GetInt("UIOnboarding_games_played_on_booster_unlock", 0))
      SetProgression(UIOnboardingProgression.EarlyBoosters);
  }

  private UIOnboardingCounter? currCounter;

  private void SetProgression(UIOnboardingProgression progression)
  {
    Debug.Log("Onboarding::SetProgression " + progression);
    Progression = progression;
    // Every stage change is written to PlayerPrefs immediately.
    PlayerPrefs.SetInt(PROGRESSION_KEY, (int)progression);
  }
}
