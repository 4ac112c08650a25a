/*
 * Plays a turn-change banner as one DOTween sequence: the back strip grows vertically, the left or
 * right move text pops in with a sound, and after a hold the back and content collapse before the
 * object deactivates. Show resets scales through Init, then builds and returns the sequence, which
 * fires ReadyForTurnStart, WaitingForTurnStart and Done at fixed points on its timeline. Update
 * fades in the waiting text once more than two seconds pass after WaitingForTurnStart while
 * showing as opponent, and runs Init or Show when the inspector flags init, testShowLeft or
 * testShowRight are set.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIEffectSwitchTurn : MonoBehaviour
{
  public float backScale1Y = 1f;
  public float backScale1Duration = 0.3f;
  public Ease backScale1Ease = Ease.OutBack;

  public float moveTextScaleStartTime = 0.3f;
  public float moveTextScaleDuration = 0.5f;
  public Ease moveTextScaleEase = Ease.OutBack;
  public float moveTextScaleEaseOvershoot = 2f;

  /// <summary>
  /// Also times the callbacks: ReadyForTurnStart fires 0.5 s before this (1.0 s with defaults) and
  /// WaitingForTurnStart fires at this time.
  /// </summary>
  public float backScale3StartTime = 1.5f;
  public float backScale3Duration = 0.5f;
  public Ease backScale3Ease = Ease.InBack;

  public float contentScale3StartTime = 1.5f;
  public float contentScale3Duration = 0.5f;
  public Ease contentScale3Ease = Ease.InQuint;

  public event System.Action ReadyForTurnStart;
  public event System.Action WaitingForTurnStart;
  public event System.Action Done;

  private Image back;
  private Transform content;
  private TMP_Text yourMoveText;
  private TMP_Text opponentsMoveText;
  private TMP_Text waitingForOpponentText;

  public bool init;

  public bool test = false;
  public bool testShowLeft;
  public bool testShowRight;

  private void Awake()
  {
    back = transform.Find("Back").GetComponent<Image>();
    content = transform.Find("Content");
    yourMoveText = content.Find("YourMoveText").GetComponent<TMP_Text>();
    opponentsMoveText = content.Find("OpponentsMoveText").GetComponent<TMP_Text>();
    waitingForOpponentText = content.Find("WaitingForOpponentText").GetComponent<TMP_Text>();

    // Forcing test to false overrides the inspector value, so the object is deactivated here on
    // every Awake.
    test = false;

    if (!test) gameObject.SetActive(false);
  }

  private void Init()
  {
    // The back starts at zero height so the first tween can grow it to backScale1Y. Content is
    // reset to full scale because the previous run shrank its Y to 0.
    back.transform.localScale = new Vector3(1, 0, 1);
    content.localScale = Vector3.one;

    yourMoveText.transform.localScale = new Vector3(0, 0, 1);
    opponentsMoveText.transform.localScale = new Vector3(0, 0, 1);
    waitingForOpponentText.color = new Color(1, 1, 1, 0);

    // Zero means "not waiting"; Update ignores it until the WaitingForTurnStart callback stores
    // Time.time.
    waitStartTime = 0;

    gameObject.SetActive(true);
  }

  public Sequence Show(bool isLeft)
  {
    Init();

    isShowingAsOpponent = !isLeft;

    yourMoveText.gameObject.SetActive(isLeft);
    opponentsMoveText.gameObject.SetActive(!isLeft);

    var moveText = isLeft ? yourMoveText.transform : opponentsMoveText.transform;

    // SetTarget ties the sequence to this game object, so DOTween calls keyed on that object can
    // reach it.
    var seq = DOTween.Sequence().SetTarget(gameObject);
    seq.Append(back.transform.DOScaleY(backScale1Y, backScale1Duration).SetEase(backScale1Ease));
    seq.Insert(moveTextScaleStartTime, moveText.DOScale(1, moveTextScaleDuration).SetEase(moveTextScaleEase, moveTextScaleEaseOvershoot));
    seq.InsertCallback(moveTextScaleStartTime, () => services.SoundsManager.PlaySound(isLeft ? services.SFX.Flash_In : services.SFX.Flash_Out, 0f, 0.9f));
    seq.Insert(backScale3StartTime, back.transform.DOScaleY(0, backScale3Duration).SetEase(backScale3Ease));
    seq.Insert(contentScale3StartTime, content.transform.DOScaleY(0, contentScale3Duration).SetEase(contentScale3Ease));

    seq.InsertCallback(backScale3StartTime - 0.5f, () => { if (ReadyForTurnStart != null) ReadyForTurnStart(); });

    seq.InsertCallback(backScale3StartTime, () =>
    {
      Debug.Log("Sequence callback : Pausing sequence");
      waitStartTime = Time.time;
      if (WaitingForTurnStart != null) WaitingForTurnStart();
    });

    // AppendCallback places these at the end of the longest tween; with the defaults that is
    // max(0.3, 0.3+0.5, 1.5+0.5, 1.5+0.5) = 2.0 s. The object is deactivated before Done is
    // raised.
    seq.AppendCallback(() =>
    {
      Debug.Log("Sequence callback : SetActive(false)");
      if (!test) gameObject.SetActive(false);
    });

    seq.AppendCallback(() =>
    {
      Debug.Log("Sequence callback : Done();");
      if (Done != null) Done();
    });

    return seq;
  }

  public float waitStartTime;

  void Update()
  {
    // waitStartTime > 0 skips the reset state. Zeroing it afterwards makes the fade run only once
    // per Show.
    if (isShowingAsOpponent && Time.time - waitStartTime > 2 && waitStartTime > 0)
    {
      waitStartTime = 0;
      waitingForOpponentText.DOFade(1, 0.2f);
    }

    if (init)
    {
      Init();
      init = false;
    }

    if (testShowLeft)
    {
      Show(true);
      testShowLeft = false;
    }

    if (testShowRight)
    {
      Show(false);
      testShowRight = false;
    }
  }

  public bool isShowingAsOpponent;
}
