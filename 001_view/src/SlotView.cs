/*
 * Drives the on-board visual for one grid cell: it holds the current SlotModel, a child "Content"
 * transform that most tweens move, and a dictionary of attached effect objects keyed by
 * SlotEffects. Board-specific visuals (explode, hit, convert, sprite, spin) go through an
 * ISlotEffects object created in Awake and replaced by InitEffects according to the board model.
 * SetSlot swaps the model and rebuilds the sprite and effects. Explode, Hit and Convert return
 * tweens for the caller to chain, and the exploded and converted events fire as those finish.
 * Cleanup puts the per-explosion flags and the Content transform back to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using controls;
using services;
using utils;
using Random = UnityEngine.Random;
using view;

public class SlotView : MonoBehaviour
{
	public event Action exploded;
	public event Action converted;

	public ISlotEffects slotEffects;

	/// <summary>
	/// Set through SetDeathPosition; while it holds a value, ShouldPlayPostDestroyEffect reads
	/// false.
	/// </summary>
	internal Vector3? killTargetPosition;

	/// <summary>
	/// The setter stores only the flag. The getter also returns false during a special swap or when
	/// a kill target is set, so writing true does not guarantee true is read.
	/// </summary>
	public bool ShouldPlayPostDestroyEffect {
		get {
			return !isSpecialSwap && killTargetPosition == null && shouldPlayPostDestroyEffect;
		}
		set {
			shouldPlayPostDestroyEffect = value;
		}
	}
	
	public int x;
	public int y;

	public bool isSpecialSwap = false;
	public bool isDestroyed = false;
	public bool isExploded = false;
	public bool isProcessed = false;
	/// <summary>
	/// When this has a value, Kill keeps the GameObject and only strips effects, and Explode
	/// converts the slot into this model partway through its sequence.
	/// </summary>
	public SlotModel? specialValueCreated = null;
	public BoxCollider2D boxCollider;

	public int scoreOnExplode = 0;
	public int scoreMarkOnExplode = 0;
	public float preExplodeTime = 0f;
	public bool isFireworksExplosion = false;
	public bool triggerFall = false;
	
	public bool isExtraMoveOrigin = false;
	public bool isExtraMove = false;

	public BoardView boardView;

	private bool isLeft;
	public Transform Content { get; private set; }
	public SlotModel Slot { get; set; }
	/// <summary>
	/// Effect objects currently parented under the image, at most one per type; RemoveEffect
	/// destroys and unregisters them.
	/// </summary>
	private Dictionary<SlotEffects, Transform> effects = new Dictionary<SlotEffects, Transform>();
	/// <summary>
	/// Chooses the prefab that GetEffect instantiates; an effect type missing here makes the lookup
	/// in GetEffect throw KeyNotFoundException.
	/// </summary>
	private Dictionary<SlotEffects, PrefabTypes.Effects> slotEffectToPrefabType = new Dictionary<SlotEffects, PrefabTypes.Effects> {
		{SlotEffects.ColorGlow, PrefabTypes.Effects.SlotEffectColorGlow},
		{SlotEffects.WhiteGlow, PrefabTypes.Effects.SlotEffectWhiteGlow},
		{SlotEffects.MagicHatSpecial, PrefabTypes.Effects.SlotEffectMagicHatSpecial},
		{SlotEffects.AutoMatcherCombo, PrefabTypes.Effects.SlotEffectAutoMatcherCombo},
		{SlotEffects.ExtraMove, PrefabTypes.Effects.SlotEffectExtraMove},
		{SlotEffects.JeevesBot, PrefabTypes.Effects.SlotEffectJeevesBot}
	};
	private new Animation animation;
	public SpriteRenderer image;
	internal utils.PrefabTypes.Slots imagePrefabType;

	private bool shouldPlayPostDestroyEffect = true;
	public bool cleanupContent = true;

	/// <summary>
	/// Needs a child named "Content" and an Animation in the children. It starts with
	/// BaseSlotEffects until InitEffects picks a board-specific set.
	/// </summary>
	private void Awake()
	{
		boxCollider = GetComponent<BoxCollider2D>();
		Content = transform.Find("Content");
		Content.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		animation = GetComponentInChildren<Animation>();
		slotEffects = new BaseSlotEffects(this);
	}

	public void InitEffects(Match3Engine.Data.ArenaItemConfig config)
    {
        // A null config, or a board model without a case below, leaves the current effects object
        // in place.
        if(config==null)
		{
            return;
		}
		
        switch (config.GetBoardModelName())
        {
            case BoardModelName.FunkyTilesBoard:
                slotEffects = new FunkyTilesEffects(this);
                break;

            case BoardModelName.BuriedTreasureBoard:
                slotEffects = new BuriedTreasureEffects(this);
                break;

            case BoardModelName.FrozenFeudBoard:
                slotEffects = new FrozenFeudEffects(this);
                break;

            case BoardModelName.DustvilleDuelBoard:
                slotEffects = new DustvilleDuelEffects(this);
                break;

            case BoardModelName.JungleRumbleBoard:
                slotEffects = new JungleRumbleEffects(this);
                break;

            case BoardModelName.PlunderPiratesBoard:
                slotEffects = new PlunderPiratesEffects(this);
                break;
            
			case BoardModelName.CandyWorldBoard:
                slotEffects = new CandyWorldEffects(this);
                break;

			case BoardModelName.CrystalCaveBoard:
				slotEffects = new CrystalCaveEffects(this);
				break;

			case BoardModelName.SombreroSlamBoard:
				slotEffects = new SombreroSlamEffects(this);
				break;

			case BoardModelName.FireworksFestivalBoard:
				slotEffects = new FireworksFestivalEffects(this);
				break;
			case BoardModelName.BullseyeBoard:
				slotEffects = new BullseyeEffects(this);
				break;
			case BoardModelName.ColorBombBoard:
				slotEffects = new ColorBombEffect(this);
				break;
			default:
                break;
		}
    }

	/// <summary>
	/// A cell that becomes a special piece survives its own explosion, so only its effects are
	/// removed and the object is kept.
	/// </summary>
	public void Kill()
	{
		if (!specialValueCreated.HasValue)
		{
			Destroy(gameObject);
		}
		else
		{
			RemoveEffects();
		}
	}

	public void RemoveEffects()
	{

		// The keys are copied first because RemoveEffect removes entries from the dictionary being
		// iterated.
		var keys = new List<SlotEffects>(effects.Keys);
		foreach (var key in keys)
		{
			RemoveEffect(key);
		}
	}

	public void Cleanup()
	{
		// Only exploded subscribers are dropped; converted handlers stay attached.
		exploded = null;
		specialValueCreated = null;
		isDestroyed = false;
		isExploded = false;
		isExtraMoveOrigin = false;
		isExtraMove = false;
		killTargetPosition = null;
		shouldPlayPostDestroyEffect = true;
		scoreOnExplode = 0;
		scoreMarkOnExplode = 0;

		// Setting cleanupContent to false skips the Content reset for this one call only, since
		// the flag is set back to true at the end.
		if (cleanupContent == true)
		{
			// Completing the running Content tweens first stops their final values from landing
			// after the reset below.
			DOTween.Kill(Content, true);
			Content.localPosition = Vector3.zero;
			Content.localScale = Vector3.one;
			Content.localEulerAngles = Vector3.zero;

			if (image != null)
			{
				image.color = Color.white;
				image.sortingOrder = 0;
				image.sortingLayerName = "Gems";
			}
		}

		// reset default value
		cleanupContent = true;
	}

	public void SetDeathPosition(Vector3 target)
	{
		killTargetPosition = target;
	}

	public Tween Explode(DestroyViewModel destroyModel)
	{
		// Passed to the effects object so it can raise exploded at the right moment; the
		// special-creation path also calls it at the end.
		Action afterEffectAction = () =>
		{
			if (exploded != null)
			{
				exploded();
			}
		};
		
		var sequence = slotEffects.Explode(destroyModel, afterEffectAction);

		// Callers always receive a Tween, even when the effects return none.
		if (sequence == null)
			sequence = DOTween.Sequence();
		
		// Example: preExplodeTime 0 and a 0.5 s returned sequence give the conversion at 0.1 s and
		// the after-effect callback at 0.75 s, measured from the sequence length at that point.
		if (specialValueCreated.HasValue)
		{
			sequence.InsertCallback(preExplodeTime + 0.1f, () =>
			{
				SoundsManager.PlaySound(SFX.SFX_SPECIAL_PIECE_CREATED, 0, 0.9f);
				SetSlot((SlotModel) specialValueCreated);
			});
			
			sequence.InsertCallback(sequence.Duration() + 0.25f, () =>
			{
				afterEffectAction?.Invoke();
			});
		}

		return sequence;
	}

	public Tween Hit(DestroyViewModel destroyModel)
	{
		// Builds a new model from the current one with one fewer hit point and stores it before
		// the effects run, so the hit visuals see the reduced count.
		var slotModel = new SlotModel(Slot);
		slotModel.hitPoints = (byte)(Slot.hitPoints - 1);
		Slot = slotModel;

		return slotEffects.Hit(destroyModel);
	}

	/// <summary>
	/// Spawns the MergeFx prefab at the slot's centre, parented to this view.
	/// </summary>
	public void PostDestroyEffect()
	{
		if (ShouldPlayPostDestroyEffect)
		{
			var mergeFxEffect = PrefabManager.GetPrefab(PrefabTypes.Effects.MergeFx, 2f);
			mergeFxEffect.transform.SetParent(transform);
			mergeFxEffect.transform.localPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Slot must already hold a model, because its value and status are read before it is replaced.
	/// </summary>
	public void SetSlot(SlotModel newSlot, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin, BoardView boardView = null)
	{
		if (newSlot.value != SlotValueType.Empty || Slot.value != SlotValueType.Empty)
		{
			Debug.LogFormat("Converting slot from: {0} to: {1}", Slot.ToStringDetailed(), newSlot.ToStringDetailed());
		}

		SlotModel oldSlot = Slot;

		Slot = newSlot;

		if (boardView != null)
		{
			this.boardView = boardView;
		}
		
		if (newSlot.IsSpecialSwap == false)
		{
			if (image != null)
			{
				// Bit 0 of status drives the MagicHatSpecial effect: it is removed when the bit
				// clears and added again below when the new model has it set.
				if(((int)newSlot.status & 1) == 0 && ((int)oldSlot.status & 1) != 0)
				{
					Debug.Log("removing temp special effect");
					RemoveEffect(SlotEffects.MagicHatSpecial);
				}

				// RemoveEffects runs before the image is destroyed, so the dictionary drops
				// entries whose objects are parented to that image.
				RemoveEffects();
				UnityEngine.Object.Destroy(image.gameObject);
			}

			DOTween.Kill(Content, true);
			slotEffects.SetSprite();

			if (((int)newSlot.status & 1) != 0)
			{
				AddEffect(SlotEffects.MagicHatSpecial);
			}

			// Only Spin plays an animation; Scale and any other value convert without one.
			if (animationType == SlotConversionAnimationType.Spin)
			{
				slotEffects.Spin();
			}
			else if (animationType == SlotConversionAnimationType.Scale)
			{

			}
		}
		else
		{
			// A special swap keeps the current visuals and raises every child sprite by 5 sorting
			// orders; each such call adds another 5.
			var renderers = GetComponentsInChildren<SpriteRenderer>();
			foreach (var spriteRenderer in renderers)
			{
				spriteRenderer.sortingOrder += 5;
			}
		}
	}

	public void UnlockDrag()
	{
		var drag = GetComponent<SlotDrag>();
		if (drag != null)
		{
			drag.locked = false;
			drag.ClearRestrictions();
		}
	}

	public Tween Convert(SlotModel slot, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin)
	{
		var sequence = slotEffects.Convert(slot, animationType);
		// converted fires when the effects' sequence completes. OnComplete replaces any completion
		// callback already set on that sequence.
		sequence.OnComplete(() =>
		{
			converted?.Invoke();
		});
		return sequence;
	}

	private bool isSqueezing;
	/// <summary>
	/// Plays the "Bounce" clip and schedules isSqueezing to clear 0.25 s later.
	/// </summary>
	public void Squeeze()
	{
		if (isSqueezing)
			return;
		
		DOVirtual
			.DelayedCall(0.25f, () =>
			{
				isSqueezing = false;
			});
		
		PlayAnimation("Bounce"); 
	}

	public void Bounce()
	{
		PlayAnimation("GemBounce");
	}
	public void SetPlayer(bool isLeft)
	{
		this.isLeft = isLeft;
	}

	public Tween Grow()
	{
		// Four yoyo loops of 0.4 s scale up to 1.2 and back twice, 1.6 s in total, ending at the
		// original scale.
		return Content.DOScale(1.2f, 0.4f)
			.SetLoops(4, LoopType.Yoyo);
	}

	Tween nudgeTween;
	public Tween NudgeTowards(Point direction)
	{
		KillNudge();
		// A relative move of 0.15 units along each direction component, for example 0.15 right for
		// (1,0), out and back twice over 1.6 s. Any earlier nudge is completed first.
		nudgeTween = Content.DOLocalMove(.15f * new Vector3(direction.x, direction.y), 0.4f)
			.SetRelative()
			.SetLoops(4, LoopType.Yoyo);
		return nudgeTween;
	}

	public void KillNudge()
	{
		if (nudgeTween != null)
		{
			// Completing instead of stopping leaves Content at its start position, because the
			// even yoyo count ends where it began.
			nudgeTween.Kill(true);
		}
	}

	public void PlayAnimation(string type)
	{
		// Stopping first restarts the clip from its beginning even when it is already playing.
		if (animation.isPlaying)
		{
			animation.Stop();
		}
		animation.Play(type);
	}

	public void BounceRandom()
	{
		// Skipped while any tween targets Content so offsets do not stack. The hop goes up to 0.3
		// sideways and 0.4–0.7 up, then returns over 0.4 s.
		if(!DOTween.IsTweening(Content))
		{
			Vector3 pos = new Vector3();
            pos.x = Random.Range(-0.3f, 0.3f);
            pos.y = Random.Range(0.4f, 0.7f);
            Content.DOLocalMove(pos, 0.2f).SetRelative().SetLoops(2, LoopType.Yoyo); 
		}
	}

	public void StopAnimation()
	{
		animation.Stop();
	}

	// Adds an effect to the slot
	public Transform AddEffect(SlotEffects effectType, int sortingOrderOffset = -1)
	{
		// GetEffect returns null when an effect of this type is already under the image, and the
		// dictionary is then left unchanged.
		var effect = GetEffect(effectType, sortingOrderOffset);

		if (effect == null) {
			return null;
		}

		effects[effectType] = effect;

		return effect;
	}

	public Transform GetEffect(SlotEffects effectType, int sortingOrderOffset = -1)
	{
		// Existing effects are found by child name, which is set to the effect type's name below.
		// The image must not be null.
		var existingEffect = image.transform.Find(effectType.ToString());
		if (existingEffect != null)
		{
			return null;
		}

		var effect = PrefabManager.InstantiatePrefab<Transform>(slotEffectToPrefabType[effectType]);
		effect.parent = image.transform;
		effect.localPosition = Vector3.zero;
		effect.localRotation = Quaternion.identity;
		effect.localScale = Vector3.one;

		// Every renderer takes the image's sorting layer and its order plus the offset. With the
		// default -1 and image order 3, the effect draws at 2, just behind the sprite.
		var renderers = effect.GetComponentsInChildren<Renderer>();
		foreach (var renderer in renderers)
		{
			renderer.sortingLayerName = image.sortingLayerName;
			renderer.sortingOrder = image.sortingOrder + sortingOrderOffset;
		}
		
		var spriteRenderers = effect.GetComponentsInChildren<SpriteRenderer>();
		foreach (var spriteRenderer in spriteRenderers)
		{
			// Each sprite starts fully transparent and fades back to its prefab colour over 0.2 s.
			var c = spriteRenderer.color;
			spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0);
			spriteRenderer.DOColor(c, 0.2f);
		}
		
		effect.name = effectType.ToString();

		return effect;
	}
	
	public void RemoveEffect(SlotEffects effectType)
	{
		if (effects.ContainsKey(effectType))
		{
			Destroy(effects[effectType].gameObject);
			effects.Remove(effectType);
		}
	}

	private void OnDestroy()
	{
		transform.DOKill();
		Content.DOKill();
		// Only the dictionary is cleared; the effect objects are children of this hierarchy.
		effects.Clear();
	}

	public void AddColorGlow(SlotColor? color = null, float scale = 1f)
	{
		// Returns early when a glow already exists, so a second call does not change colour or
		// scale.
		var effect = AddEffect(SlotEffects.ColorGlow);

		if (effect == null)
			return;
		
		effect.localScale = scale * Vector3.one;
		
		// Defaults to the slot's own colour. The child whose name matches the colour's enum name
		// is shown and faded in, and every other child is hidden.
		color = color ?? Slot.color;
		foreach (Transform child in effect)
		{
			if (child.name == color.ToString())
			{
				child.gameObject.SetActive(true);
				// Cancels a RemoveColorGlow shrink still registered under this cell's id.
				DOTween.Kill(RemoveGlowTweenId());
				var spriteRenderer = child.GetComponent<SpriteRenderer>();
				spriteRenderer.color = new Color(1, 1, 1, 0);
				spriteRenderer.DOFade(1f, 0.2f);
			}
			else
			{
				child.gameObject.SetActive(false);	
			}
		}
	}

	public void RemoveColorGlow(float duration = 0.2f)
	{
		if (effects.ContainsKey(SlotEffects.ColorGlow))
		{
			var glowEffect = effects[SlotEffects.ColorGlow];
			// Shrinks over the duration with InBack and then removes the effect. Targeting Content
			// lets DOTween.Kill on Content in Cleanup and SetSlot end it too, and the id lets
			// AddColorGlow cancel it.
			glowEffect.DOScale(0, duration)
				.SetEase(Ease.InBack)
				.SetTarget(Content)
				.OnComplete(() => RemoveEffect(SlotEffects.ColorGlow))
				.SetId(RemoveGlowTweenId());
		}
	}

	private string RemoveGlowTweenId()
	{
		// Built from the grid coordinates, so views sharing x and y share this id.
		return $"RemoveGlowTweenId_{x}_{y}";
	}
}
