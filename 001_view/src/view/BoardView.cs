/*
 * Keeps an on-screen grid of gem objects in step with the match-3 engine's board and turns engine
 * results into DOTween animations. PopulateBoard builds the grid from the board model and the
 * CellViews already in the scene. Drags and clicks on pieces come back through OnSlotMoved and
 * OnSlotClick and leave as the playerSwapped and playerClicked events. The engine then drives
 * Swap, ShuffleBoard, Convert and DestroyAndRefill, which must run PrepareDestroy before
 * PrepareRefill. The items array, destroyList, destroyModel and the fallingSlots counter are
 * shared across that pass. A coroutine waits for every fall to finish, then cleans up and raises
 * destroyedAndRefilled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using controls;
using DG.Tweening;
using Match3Engine.Data;
using UnityEngine;
using Match3Engine.Models;
using Match3Engine.Utils;
using utils;
using view.abilities;
using view.board;
using view.effects;
using UnityEngine.Events;
using Match3Engine;
using Match3Engine.SpecialAbilities;
using services;
using Action = System.Action;
using Vector3 = UnityEngine.Vector3;

namespace view {
	/// <summary>
	/// MonoBehaviour for one board. Grid arrays are indexed [column, row], and row 0 is drawn at
	/// the top because world y falls as the row index rises.
	/// </summary>
	public class BoardView : MonoBehaviour {
		// CONST
		private const float EXTRA_DELAY_BETWEEN_BEAMS = 0.4f;
		private const bool PARALLEL_MAGIC_BEAMS = true;
		/// <summary>
		/// Spacing between neighbouring cell centres in world units, measured once in InitTiles
		/// from the scene cells.
		/// </summary>
		private float tileOffsetX;
		private float tileOffsetY;
		/// <summary>
		/// World position of cell (0,0). GetBoardCellWorldPosition and GetBoardCellCoordinates both
		/// start from this origin.
		/// </summary>
		private float tilePrefixX;
		private float tilePrefixY;

		public float updateIntervals = 0.5f;

		public float fallingSlotsInterval = 0.05f;

		/// <summary>
		/// Added to the running delay after each group returned by BoardDestructionOrder, so
		/// successive groups of one combo explode this many seconds apart.
		/// </summary>
		public float explosionInterval = 0.10f;
		/// <summary>
		/// Trailing interval appended after the final callback of the destroy sequence, so the
		/// returned sequence outlasts its completion callback by this much.
		/// </summary>
		public float postExplosionInterval = 0.3f;

        // ANIMATIONS
        public float swapDuration = 2f;
		/// <summary>
		/// Default shuffle move time, used when ShuffleBoard is called with its -1 sentinel
		/// duration.
		/// </summary>
		public float shuffleDuration = 2f;
		/// <summary>
		/// Stagger between pieces in one column. FallColumn multiplies it by the number of pieces
		/// that have already started moving.
		/// </summary>
		public float fallDelay = .1f;
        /// <summary>
        /// Passed to both Darken and Fade, so the board darkens and brightens over the same time.
        /// </summary>
        public float darknessDuration = 0.4f;
        /// <summary>
        /// Set to true whenever the view is found out of step with the engine or a grid entry is
        /// missing. Nothing in this class reads or clears it.
        /// </summary>
        public bool forceViewRebuild;

		// PARAMS
		private bool debug;
		/// <summary>
		/// Inspector defaults only. InitBoard overwrites both dimensions from the board model
		/// during PopulateBoard.
		/// </summary>
		public int WIDTH = 7;
		public int HEIGHT = 7;
		public float size = 10f;
		private const float TRAIL_FLY_DURATION = 0.4f;
		private const float TRAIL_DELAY_BEFORE_DESTRUCTION = 0.6f;
		/// <summary>
		/// Decides which end of a column pieces settle toward in FallColumn and on which side
		/// refills and raised pieces are spawned.
		/// </summary>
		public Gravity gravity;
		public Ease fallEase;
	    /// <summary>
	    /// World y at which ability effect prefabs are placed after they are created.
	    /// </summary>
	    public float abilityEffectY = 6f;
		/// <summary>
		/// Gem material loaded in Awake. SetBoardSaturation tweens its "_Sat" property, and because
		/// it is a loaded asset the change reaches every renderer that shares it.
		/// </summary>
		private Material gemsMaterial = null;

	    // ONBOARDING
	    public bool OpeningScene = true;
	    /// <summary>
	    /// Besides hand fades, these two values are reused as plain 0.1 and 0.3 second durations
	    /// and as the camera shake strength.
	    /// </summary>
	    private const float HAND_FADE_IN_DURATION = 0.1f;
	    private const float HAND_FADE_OUT_DURATION = 0.3f;

		// Positions
		public GameObject[,] items;
		/// <summary>
		/// Filled by InitTiles from CellViews already in the scene. They are sorted into this grid,
		/// not created here.
		/// </summary>
		public CellView[,] cells;
		private ArenaItemConfig boardConfig;
		/// <summary>
		/// Counters for ShuffleBoard. Created counts queued moves, and completed is raised by each
		/// MoveSlot end callback, so shortfalls can be found when the shuffle ends.
		/// </summary>
		private int shuffleTweensCreated;
		private int shuffleTweensCompleted;

		/// <summary>
		/// Raised by OnSlotClick with a validated grid point, and only when isLeft is true.
		/// </summary>
		public event UnityAction<Point> playerClicked;
		public event UnityAction<Point, Point> playerSwapped;
		public event UnityAction<Point,Point> swapped;
		/// <summary>
		/// One-shot: onAllAnimationsStopped clears all subscribers after invoking them, so
		/// listeners must subscribe again for each wait.
		/// </summary>
		public event UnityAction onAnimationStopped;
		/// <summary>
		/// Raised from the last callback of the PrepareDestroy sequence, after destruction tweens
		/// and before pieces have finished falling.
		/// </summary>
		public event UnityAction destroyedComplete;
		/// <summary>
		/// Raised once fallingSlots reaches zero and Cleanup has run, which closes a
		/// destroy-and-refill pass.
		/// </summary>
		public event UnityAction destroyedAndRefilled;

		private const float LIGHTNING_ELECTRIC_DELAY = 0.6f;
		/// <summary>
		/// Running hint animation. ClearHintTween kills it and hides the hand before a new hint or
		/// a destruction starts.
		/// </summary>
		private Sequence hintSequence;
		private PossibleMoveModel hintMove = null;
		/// <summary>
		/// Cached conversion effects. GetAbilityConversionEffect returns these instead of creating
		/// a new instance once they exist.
		/// </summary>
		private DoctorColorEffect doctorColorEffect;
		private JeevesBotEffect jeevesEffect;
		
		/// <summary>
		/// Non-null while pieces are moving. It is restarted by every MoveSlot and backs
		/// IsAnimating.
		/// </summary>
		private Tween currentAnimationProgressTween;
		/// <summary>
		/// Number of pieces still falling in the current refill. PrepareRefill sets it and each
		/// SlotFall completion decrements it.
		/// </summary>
		private int fallingSlots;

		// Variables
		/// <summary>
		///  is the board horizontally flipped, influences :
		/// 		ability effect direction
		/// 		hint representation
		/// </summary>
		public bool isLeft;
		/// <summary>
		/// When true, drag gestures are ignored in OnSlotMoved and only clicks reach the game.
		/// </summary>
		private bool isClickMode;
		private Flash flash;
        

		/// <summary>
		/// Two pointer instances created in Awake. One plays opponent swaps, the other shows hints.
		/// </summary>
		private HandController opponentHand;
		private HandController hintHand;

		private bool isHandVisible = false;
		/// <summary>
		/// Plain wrapper around isHandVisible with no side effects.
		/// </summary>
		public bool setHandVisibility {
			get {
				return isHandVisible;
			}
			set {
				isHandVisible = value;
			}
		}

		private SpecialAbility ability;

		/// <summary>
		/// Compares each view piece's model with the engine's slot at the same point using Equals.
		/// A missing view piece counts as a mismatch. On any difference it sets forceViewRebuild
		/// and logs the whole board, so a single bad cell prints every position.
		/// </summary>
		public void CheckEngineVSView() {
			bool same = true;
			for (int x = 0; x < WIDTH; x++) {
				for (int y = 0; y < HEIGHT; y++) {
					SlotView slot = GetSlotView(x,y);
					if (slot == null) {
						same = false;
						Debug.LogFormat("position: ({0}, {1}), same = False view: null, engine: {2}", x, y, AppManager.Instance.activeGame.game.Logic.Board.GetSlot(x, y).ToStringDetailed());
						continue;
					}
					if (!slot.Slot.Equals(AppManager.Instance.activeGame.game.Logic.Board.GetSlot(x, y))) {
						same = false;
						Debug.LogFormat("position: ({0}, {1}), same = False view: {2}, engine: {3}", x, y, slot.Slot.ToStringDetailed(), AppManager.Instance.activeGame.game.Logic.Board.GetSlot(x, y).ToStringDetailed());	
					}
				}
			}

			if (!same) {
				forceViewRebuild = true;
				Debug.LogFormat("----- all board ----"); 
				for (int x = 0; x < WIDTH; x++) {
					for (int y = 0; y < HEIGHT; y++) {
						SlotView slot = GetSlotView(x,y);
						if (slot == null) {
							Debug.LogFormat("position: ({0}, {1}) is null", x, y );
							continue;
						}
						Debug.LogFormat("position: ({0}, {1}), same = {2}, view: {3}, engine: {4}", x, y, GetSlotView(x, y).Slot.Equals(AppManager.Instance.activeGame.game.Logic.Board.GetSlot(x, y)), GetSlotView(x,y).Slot.ToStringDetailed(), AppManager.Instance.activeGame.game.Logic.Board.GetSlot(x, y).ToStringDetailed());	
					}
				}
				Debug.LogFormat("Engine is different than view. all board printed");
			}
		}

		/// <summary>
		/// Returns the SlotView on the grid object, or null when no object is stored there or the
		/// object has no SlotView. The second case is logged as an error.
		/// </summary>
		public SlotView GetSlotView(int x, int y) {
			GameObject go = GetItem(x, y);
			if (go != null) {
				var slotView = go.GetComponent<SlotView>();
				if (slotView != null) {
					return slotView;
				}
				else {
					Debug.LogError("GetSlotView returned null!");
				}
            }

			return null;
		}

		/// <summary>
		/// A null item is logged but still stored, so the grid can hold holes that later lookups
		/// must handle.
		/// </summary>
		public void SetItem(int x, int y, GameObject item) {
			if (item == null) {
				Debug.LogErrorFormat("SetItem setting a null game object at {0},{1}!", x, y);
			}
			items[x, y] = item;
		}

		/// <summary>
		/// A null entry is logged and still returned, so every caller is expected to null-check the
		/// result.
		/// </summary>
		public GameObject GetItem(int x, int y) {
			if (items[x, y] == null) {
				Debug.LogErrorFormat("GetItem returned a null game object at {0},{1}!", x, y);
			}
			if (x < WIDTH && y < HEIGHT){
				return items[x, y];
			}
			else {
				Debug.LogErrorFormat("GetItem attempted to access item of of board bounds at {0},{1}!", x, y);
				return null;
			}
		}
        
		public SlotView GetSlotView(Point p) {
			return GetSlotView(p.x, p.y);
		}

		/// <summary>
		/// No bounds or null checks. Callers pass coordinates that are already inside the grid.
		/// </summary>
		public CellView GetCellView(int x, int y) {
			return cells[x, y];
		}

		public CellView GetCellView(Point p) {
			return GetCellView(p.x, p.y);
		}

		/// <summary>
		/// Builds the helper objects the board needs before any game call: two hand pointers
		/// parented to the board, the Flash child and the shared Darkness (both hidden), the gem
		/// material and a tap emitter.
		/// </summary>
		private void Awake() {
			opponentHand = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.HandPointer).GetComponent<HandController>();
			opponentHand.transform.SetParent(transform);
			opponentHand.ToggleOpponent();

			hintHand = PrefabManager.InstantiatePrefab(PrefabTypes.OnBoardingPrefabs.HandPointer).GetComponent<HandController>();
			hintHand.transform.SetParent(transform);
			hintHand.ToggleHint();
			hintHand.repeatCount = 2;

			// Requires a child named Flash with a Flash component under the board object.
			flash = transform.Find("Flash").GetComponent<Flash>();
			flash.gameObject.SetActive(false);
            
			darkness = GameBuilder.Darkness.GetComponent<Darkness>();
			darkness.gameObject.SetActive(false);
            
			gemsMaterial = Resources.Load<Material>("materials/core/GemMaterial");
			// Starts at full saturation, the same value SetBoardSaturation(true) tweens to.
			gemsMaterial.SetFloat("_Sat",1f);

			// Left disabled here. ShowAbilityActivate turns it on only for TapTime (per
			// configuration) and ShowAbilityUse turns it off again.
			tapEmitter = gameObject.AddComponent<TapEmitter>();
			tapEmitter.Tap += OnBoardTapped;
			tapEmitter.enabled = false;
		}

		private PlayerUI playerLeft;
		private PlayerUI playerRight;

		/// <summary>
		/// Must be called before EmitScoreParticles or EnterCharacters, which read these references
		/// without null checks.
		/// </summary>
		public void PopulatePlayerGui(PlayerUI playerLeft, PlayerUI playerRight) {
			this.playerLeft = playerLeft;
			this.playerRight = playerRight;
		}

		public void ToggleClickMode(bool isClickMode) {
			this.isClickMode = isClickMode;
		}

		public void TogglePlayerSide(bool isLeft) {
			this.isLeft = isLeft;
		}

		/// <summary>
		/// Takes the board size and gravity from the model, destroys gem objects left from an
		/// earlier build, and allocates a fresh grid of that size, so every entry starts as null.
		/// </summary>
		private void InitBoard(BoardModel board) {
			WIDTH = board.Columns;
			HEIGHT = board.Rows;
			gravity = board.Gravity;

			if (items != null) {
				// destroy existing items
				foreach (var item in items) {
					Destroy(item);
				}
			}

			// init item array
			items = new GameObject[WIDTH, HEIGHT];
		}

		/// <summary>
		/// Maps scene CellViews into the grid. The key x - y*1000 puts higher cells (larger world
		/// y) first and orders each row left to right, while the horizontal extent stays well below
		/// the row spacing times 1000. Index i + j*WIDTH then gives column i, row j; on a 7-wide
		/// board, list entry 8 becomes column 1, row 1. At least WIDTH*HEIGHT CellViews must exist,
		/// and the offsets need two columns and two rows.
		/// </summary>
		private void InitTiles() {
			cells = new CellView[WIDTH, HEIGHT];
      
			List<CellView> cellViews = FindObjectsOfType<CellView>().ToList();
			cellViews = cellViews.OrderBy(c => c.transform.position.x - c.transform.position.y * 1000).ToList();
			
			for (int i = 0; i < WIDTH; i++) {
				for (int j = 0; j < HEIGHT; j++) {
					cells[i, j] = cellViews[i + j * WIDTH];
				}
			}
			
			tileOffsetX = Math.Abs(cells[1, 0].transform.position.x - cells[0, 0].transform.position.x);
			tileOffsetY = Math.Abs(cells[0, 1].transform.position.y - cells[0, 0].transform.position.y);
			tilePrefixX = cells[0, 0].transform.position.x;
			tilePrefixY = cells[0, 0].transform.position.y;
		}

		/// <summary>
		/// A click while isLeft is false is treated as a move on the opponent's turn: it raises
		/// moveAttemptedOnOpponentTurn and never reaches playerClicked.
		/// </summary>
		private void OnSlotClick(GameObject slotGameObject) {
			if (!isLeft) {
				if (moveAttemptedOnOpponentTurn != null) {
					moveAttemptedOnOpponentTurn();
				}
				return;
			}

			// Finds the clicked object's point by searching the grid, so the object must still be
			// registered in items.
			var slotPosition = items.CoordinatesOf(slotGameObject);

			if (ValidatePosition(slotPosition) && playerClicked != null) {
				playerClicked(slotPosition);
			}
		}

		/// <summary>
		/// Turns a drag into a swap request: target = source + drag direction, so a piece at (3,2)
		/// dragged by (1,0) asks for (4,2). Both ends must pass ValidatePosition, which drops drags
		/// off the edge.
		/// </summary>
		private void OnSlotMoved(GameObject slotGameObject, Point dragDirection) {
			if (isClickMode) {
				return;
			}

			var slotPosition = items.CoordinatesOf(slotGameObject);
			var targetPosition = slotPosition + dragDirection;

			if (ValidatePosition(targetPosition) && ValidatePosition(slotPosition) && playerSwapped != null) {
				playerSwapped(slotPosition, targetPosition);
			}
		}

		/// <summary>
		/// Linear search over the grid, returning (-1,-1) when the object is not registered.
		/// </summary>
		private Point GetSlotPosition(GameObject slotGameObject) {
			for (int  row = 0;  row < HEIGHT; row++) {
				for (int col = 0; col < WIDTH; col++) {
				    if (items[col,row] != null && items[col,row] == slotGameObject) {
									            
				        return new Point(col, row);
				    }
				}
			}
			return new Point(-1,-1);
		}

		/// <summary>
		/// A point is valid only inside the grid and only when a piece object is registered there.
		/// </summary>
		public bool ValidatePosition(Point position) {
			if (position.x >= WIDTH || position.x < 0 || position.y >= HEIGHT || position.y < 0) {
				return false;
			}
		
			if (GetItem(position.x, position.y) == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Animates one piece to another cell. The view's x and y are set at once, before the tween
		/// plays, but items is not touched, so the caller must re-register the object. OnSwapEnd
		/// and the ShuffleBoard callback do this. Dragging stays locked until the move ends.
		/// </summary>
		private Sequence MoveSlot(Point source, Point target, float duration, Ease ease = Ease.OutSine) {
			if (source == target) {
				Debug.LogWarning("source and target positions are the same!");
			}
			var sourceItem = GetItem(source.x, source.y);
			var slotView = sourceItem.GetComponent<SlotView>();
			var slotFall = sourceItem.GetComponent<SlotFall>();
			var slotDrag = sourceItem.GetComponent<SlotDrag>();

			slotFall.StopBounce();
			slotView.x = target.x;
			slotView.y = target.y;
			// Each move restarts the animating timer, so IsAnimating stays true until swapDuration
			// after the latest move.
			UpdateAnimatingFlag();

			if (slotDrag != null) {
				slotDrag.locked = true;
			}

			Sequence seq = DOTween.Sequence();
			var targetWorldPosition = (Vector2) GetBoardCellWorldPosition(target);
			var positionTween = sourceItem.transform.DOMove(targetWorldPosition, duration).SetEase(ease);
			seq.Append(positionTween);
			// Runs after the move tween. ShuffleBoard compares this counter with the moves it
			// queued to find moves that never finished.
			seq.AppendCallback(() => {
				shuffleTweensCompleted += 1;
				slotView.UnlockDrag();
			});

			return seq;

		}

		/// <summary>
		/// Runs once a swap animation ends. Exchanging the two grid entries here keeps items
		/// matching what is on screen; isSilent only suppresses the swapped event.
		/// </summary>
		private void OnSwapEnd(Point p1, Point p2, bool isSilent) {
			var temp = GetItem(p1.x, p1.y);
			SetItem(p1.x, p1.y, GetItem(p2.x, p2.y));
			SetItem(p2.x, p2.y, temp);
            temp = null;

			if (swapped != null && !isSilent) {
				swapped(p1, p2);
			}

		}

		/// <summary>
		/// Order matters: InitBoard sets the size that InitTiles uses, and PopulateCells needs both
		/// the cell grid and the tile offsets to place pieces. A first build lifts all pieces off
		/// the board so DropAllGems can drop them in; a rebuild leaves them in place.
		/// </summary>
		public void PopulateBoard(BoardModel board, ArenaItemConfig config, bool isRebuild) {
			boardConfig = config;
			InitBoard(board);
			InitTiles();
			PopulateCells(board);
		    if (!isRebuild) {
		        RaiseAllGems();
		    }
        }

		

		/// <summary>
		/// True while the delayed call from UpdateAnimatingFlag is pending.
		/// </summary>
		public bool IsAnimating {
			get {
				return !(currentAnimationProgressTween == null);
			}
		}

		/// <summary>
		/// Moves view pieces to match an engine board that was already shuffled. Each movable view
		/// piece is sent to a random other position, still in the pool, whose engine slot equals
		/// its model. That position is then taken out of the pool. All moves start after 0.3
		/// seconds, and items is updated only in the final callback.
		/// </summary>
		public void ShuffleBoard(BoardModel board, Action callback, float duration = -1f, Ease ease = Ease.OutSine) {
			SoundsManager.PlaySound(SFX.SFX_SHUFFLE_EFFECT, 0f, 0.9f);
			if (duration == -1f) {
				duration = shuffleDuration;
			}
		    float fadeOutDuration = HAND_FADE_OUT_DURATION;
            shuffleTweensCreated = 0;
			shuffleTweensCompleted = 0;

			Sequence shuffleSequence = DOTween.Sequence();
            // Immovable slots are left out entirely; they neither move nor receive pieces.
            List<Point> positionList = board.Where(slot => !slot.IsImmovable);
			List<Point> randomPositions = new List<Point>(positionList);
			List<SlotView> shuffledSlots = new List<SlotView>();
			Dictionary<Point, GameObject> objectsPositions = new Dictionary<Point, GameObject>();

			Debug.LogFormat("Shuffle Board: positionList.Count={0}", positionList.Count);

			foreach (Point position in positionList) {
				SlotView slotView = GetSlotView(position);

				if (slotView == null) {
					Debug.LogError("Shuffle found a null slot, shouldn't happen!");
					forceViewRebuild = true;
					continue;
				}

				// Example: a red piece at (0,0) while the engine now shows red at (2,5) and (4,1),
				// both still unclaimed. One of those two becomes its destination and is removed
				// from the pool.
				List<Point> searchList = randomPositions.Where(searchPosition =>
					searchPosition != position &&
					board[searchPosition].Equals(slotView.Slot)
				).ToList();

				// No unclaimed matching position exists, so the piece stays. Its own point is
				// dropped from the pool so no other piece is sent onto it.
				if (searchList.Count == 0) {
					Debug.Log("stayed in same spot " + board[position].Equals(slotView.Slot).ToString());
					Debug.Log("random positions size is zero, removing point and continuing");
                    Debug.Log("view position: "+position+" - "+slotView.Slot);
                    foreach (var pos in randomPositions) {
                         Debug.Log("board position: "+pos+" - "+board[pos]);
                    }
					randomPositions.Remove(position);
					continue;
				}

				Point swapPosition = searchList.Sample();
				randomPositions.Remove(swapPosition);
				// Keyed by destination. The final callback writes these objects into items; points
				// with no entry keep their current object.
				objectsPositions.Add(swapPosition, GetItem(position.x, position.y));
				shuffleSequence.Insert(fadeOutDuration, MoveSlot(position, swapPosition, duration, ease));
				shuffleTweensCreated += 1;
				shuffledSlots.Add(slotView);
			}

			// Appended after every inserted move, so it runs once the longest move ends. Pieces
			// whose move callback never fired are unlocked here before the grid is rewritten and
			// the caller is told.
			shuffleSequence.AppendCallback(() => {
				Debug.LogFormat("Shuffle OnComplete: objectsPosition.Count={0} shuffleTweensCreated={1} shuffleTweensCompleted={2}", objectsPositions.Count, shuffleTweensCreated, shuffleTweensCompleted);
				if (shuffleTweensCompleted < shuffleTweensCreated) {
					Debug.LogFormat("Not all shuffle tweens completed. Unlocking all shuffled slots manually");
					foreach (SlotView slot in shuffledSlots) {
						slot.UnlockDrag();
					}
				}
				
				foreach (KeyValuePair<Point,GameObject> objectPosition in objectsPositions) {
					if (objectPosition.Value == null) {
						Debug.LogErrorFormat("Shuffle found a null slot, shouldn't happen! {0},{1}", objectPosition.Key.x, objectPosition.Key.y);
						forceViewRebuild = true;
						continue;
					}

					SetItem(objectPosition.Key.x, objectPosition.Key.y, objectPosition.Value);
				}
				
				callback();
            });
		}

		public void Squeeze(Point position) {
			var slot = GetSlotView(position);
			if (slot != null) {
				slot.Squeeze();
			}
		}

		/// <summary>
		/// Animates a two-piece swap. On the opponent's turn, unless this is a rollback or the hand
		/// is forced off, the pointer hand plays first and the moves start 0.5 seconds before it
		/// ends; otherwise the swap sound plays at once. With a 1.7 second hand and swapDuration 2,
		/// the moves run from 1.2 to 3.2 seconds, when the grid is swapped and the callback runs.
		/// </summary>
		public Sequence Swap(Point p1, Point p2, bool fastMode = false, bool isSilent = false, UnityAction<Point,Point> callback = null, bool isRollback = false, bool forceHideOpponentHand = false) {
			Debug.Log("BoardView Swap");
            bool callbackCalled = false;
			var sequence = DOTween.Sequence();
            float time = 0f;
            if (!isLeft && !isRollback && !forceHideOpponentHand) {
				sequence.Insert(time, ShowOpponentHand(p1, p2, fastMode));
				Debug.LogFormat("Hand sequence duration is {0}", sequence.Duration());
				time = sequence.Duration() - 0.5f;
			}
			else {
				sequence.AppendCallback(() => {
					services.SoundsManager.PlaySound(services.SFX.SFX_SWAP_PIECES, 0f, 0.9f);
				});
			}

			sequence.Insert(time, MoveSlot(p1, p2, swapDuration));
			sequence.Insert(time, MoveSlot(p2, p1, swapDuration));
			
			time += swapDuration;

		    // Guarded by callbackCalled, so the grid swap and the caller's callback run at most
		    // once even if this callback fires twice.
		    sequence.InsertCallback(time, () => {
                if (callbackCalled) {
                    return;
                }

                callbackCalled = true;

				Debug.Log("Swap sequence InsertCallback");
                OnSwapEnd(p1, p2, isSilent);
                
                if (callback != null) {
                    callback(p1, p2);
                }
            });

			// Invoked while the sequence is being built, before any part of it plays.
			if (OnMoveStart != null) {
				OnMoveStart();
			}
			return sequence;
		}

		/// <summary>
		/// Moves only the first piece onto the second. The target is converted to the given special
		/// at once, with no animation, and squeezes as the move starts. items is not updated here,
		/// and the callback runs at the end of the sequence.
		/// </summary>
		public Sequence SpecialSwap(Point p1, Point p2, SlotValueType specialSlot, bool fastMode = false, bool isSilent = false, UnityAction<Point,Point> callback = null) {
			var slotView = GetSlotView(p1);
			slotView.isSpecialSwap = true;
			slotView.Squeeze();

			var slotViewTarget = GetSlotView(p2);
			slotViewTarget.SetSlot(slotViewTarget.Slot.ToSpecial(specialSlot), SlotConversionAnimationType.None, this);
			
			var delay = 0f;
			
			var sequence = DOTween.Sequence();

			if (!isLeft) {
				sequence.Insert(delay, ShowOpponentHand(p1, p2, fastMode));
				delay = sequence.Duration() - 0.5f;
			}

			sequence.Insert(delay, MoveSlot(p1, p2, swapDuration));
			sequence.InsertCallback(delay, () => {
				slotViewTarget.Squeeze();
			});

			sequence.AppendCallback(() => {
				if (callback != null) {
					callback(p1, p2);
				}
			});
			
			return sequence;
		}

		/// <summary>
		/// Plays the swap forward, then, on completion, swaps the same pair back with isRollback
		/// set so the hand is not shown again. OnSwapEnd runs for both halves, so items ends as it
		/// began. The caller's callback goes only to the return swap, while the returned sequence
		/// covers only the forward half.
		/// </summary>
		public Sequence SwapRollback(Point p1, Point p2, bool fastMode, bool isSilent = false, UnityAction<Point ,Point> callback = null) {
			var sequence = Swap(p1, p2, fastMode, isSilent);
            sequence.OnComplete(() => {
				Swap(p1, p2, false, isSilent, callback, true);
            });
			return sequence;
		}

		/// <summary>
		/// Invokes the callback at once and returns null, so there is no sequence to chain.
		/// </summary>
		public Sequence ShowClick(Point p, UnityAction<Point> callback = null) {
			if (callback != null) {
				callback(p);
			}
			return null;
		}

		/// <summary>
		/// Starts one destroy-and-refill pass. Both models are kept on the board because tween
		/// callbacks read them later. PrepareDestroy must come first: it marks destroyed pieces,
		/// which PrepareRefill's SetFallingOrder reads. PrepareRefill then re-indexes items and
		/// sets fall targets before any destruction plays; the falls themselves start later from
		/// FallColumn.
		/// </summary>
		public Sequence DestroyAndRefill(DestroyViewModel destroyModel, RefillViewModel refillModel) {
			this.destroyModel = destroyModel;
			this.refillModel = refillModel;
			timeStartedDestroy = Time.time;
			var sequence = PrepareDestroy(destroyModel);
			PrepareRefill(refillModel);

			return sequence;
		}

        /// <summary>
        /// Per-column lists of pieces destroyed in the current pass. DestroySingleSlot uses them to
        /// decide when a column may fall, and Cleanup kills every piece listed.
        /// </summary>
        private List<SlotView>[] destroyList;
        /// <summary>
        /// When true, no column falls as its pieces explode; every column falls together after the
        /// whole destruction tween.
        /// </summary>
        private bool deferFallPieces;

        /// <summary>
        /// Builds the destruction animation. It flags created specials and scores, plays any
        /// ability effect and the first combo's extra-move or tutorial overlay, computes a delay
        /// for every position to destroy, and inserts the destruction tween after the overlay time.
        /// The closing callback raises destroyedComplete and starts the wait for falls to finish.
        /// </summary>
        public Sequence PrepareDestroy(DestroyViewModel destroyModel) {
			destroyList = new List<SlotView>[WIDTH];
            deferFallPieces = destroyModel.deferFallPieces;
			Sequence sequence = DOTween.Sequence();
			
			ClearHintTween();
			DestroyCreateSpecials(destroyModel.combosToDestroy);
			DestroyMarkScore(destroyModel.combosToDestroy);

		    float animationTime = 0f;
		    // Only the first ability combo found is shown. Its effect starts at time 0, and the
		    // time it reports pushes back the start of destruction.
		    ComboModel abilityCombo = destroyModel.combosToDestroy.Find(combo => combo.isAbility);
		    if (abilityCombo != null) {
               
                Tween abilityEffect = null;
                if (abilityCombo.specialAbilityType != SpecialAbilityType.None) {
                    abilityEffect = ShowOnDestroyAbilityEffect(abilityCombo,out animationTime);
                }
                if (abilityEffect != null && abilityEffect.Duration() > 0) {
                    sequence.Insert(0, abilityEffect);
                }
            }
            
		    // Immediate combos seed the destruction order. Other combos explode only when a
		    // destroyed position is their origin, which PrepareDestroyOrder handles as a chain.
		    var imidiateCombos = destroyModel.combosToDestroy.Where(combo => combo.explodeImidiate).ToList();
            var notImidiateExplodeCombos = destroyModel.combosToDestroy.Where(combo => !combo.explodeImidiate).ToList();

            // Overlay and glow timeline. It is not added to the returned sequence, so its timing
            // is independent of it.
            Sequence comboSequence = DOTween.Sequence().AppendCallback(() => {});
		    foreach (var combo in imidiateCombos) {
		        GameUI.Onboarding.SetStateForCombo(combo, isLeft, this);

                ExtraMoveVariant extraMoveVariant = ExtraMoveVariant.Normal;
                if (combo.isExtraMove) {
                    extraMoveVariant = GameUI.Onboarding.GetExtraMoveVariant();

                    comboSequence.AppendCallback(() => {
		                GameUI.Elements.Timer.ShowNextAddition = true;
		            });
                    float delay;
		            // DisplayExtraMove reports through delay how long the extra-move display
		            // holds. That delay is added to animationTime, so pieces wait for the display.
		            comboSequence.Append(DisplayExtraMove(combo, extraMoveVariant, out delay));

		            if (extraMoveVariant == ExtraMoveVariant.Normal) {
		                comboSequence.InsertCallback(0f, () => {
		                    GameUI.Elements.Overlay.Show(UIOverlay.Mode.All, 0.8f, GameUI.Elements.Moves);
		                });
		                // In both variants the overlay is shown at time 0 and hidden at the
		                // display delay only when the special-creation tutorial variant is not
		                // Normal; otherwise the hide is left to other code.
		                if (GameUI.Onboarding.GetCreateSpecialVariant() != CreateSpecialVariant.Normal) {
		                    comboSequence.InsertCallback(delay, () => {
		                        GameUI.Elements.Overlay.Hide();
		                    });
		                }
		            }
                    if (extraMoveVariant == ExtraMoveVariant.Onboarding) {
		                comboSequence.InsertCallback(0f, () => {
		                    GameUI.Elements.Overlay.Show(UIOverlay.Mode.All, 0.25f, GameUI.Elements.Moves);
		                });
		                if (GameUI.Onboarding.GetCreateSpecialVariant() != CreateSpecialVariant.Normal) {
		                    comboSequence.InsertCallback(delay, () => {
		                        GameUI.Elements.Overlay.Hide();
		                    });
		                }
		            }

		            // Example: an ability effect reporting 1 second plus a Normal extra move with
		            // delay 4.5 puts the destruction tween at 5.5 seconds.
		            animationTime += delay;
		        }

                float comboUiDuration;
		        Tween comboUiAnimation = GameUI.Onboarding.ShowComboOverlay(combo, this, out comboUiDuration);
                if (comboUiAnimation != null) {
                    if (extraMoveVariant == ExtraMoveVariant.Onboarding) {
                        comboSequence.AppendInterval(0.5f);
                    }
                    comboSequence.Append(comboUiAnimation);
                    animationTime += comboUiDuration;
		        }

		        // Glow starts at 0 and ends when the overlays end, and the tutorial step advances
		        // at the same moment. The break means only the first combo with an extra move or
		        // an overlay gets this treatment.
		        if (combo.isExtraMove || comboUiAnimation != null) {
                    comboSequence.Insert(0, AddComboGlow(combo));
                    comboSequence.Insert(animationTime, RemoveComboGlow(combo));

                    comboSequence.InsertCallback(animationTime, GameUI.Onboarding.Increment);

                    break;
                }
            }

		    movesLeft = destroyModel.movesLeft;

            Dictionary<Point, float> positionToDestroyDelay = new Dictionary<Point, float>();
            Dictionary<Point, ComboModel> positionToCombo = new Dictionary<Point, ComboModel>();

            // Shared dictionaries collect, over all immediate combos and their chains, the
            // earliest delay and owning combo of each position.
            foreach (var combo in imidiateCombos) {
                PrepareDestroyOrder(combo, notImidiateExplodeCombos, positionToDestroyDelay, positionToCombo);                
            }

		    // Stored on the model so later steps can see which combo destroyed each position.
		    destroyModel.positionToCombo = positionToCombo;
		    Tween destroyingTween = DestoryPositionsSequence(positionToDestroyDelay, positionToCombo);

            sequence.Insert(animationTime, destroyingTween);

			if (deferFallPieces) {
                sequence.AppendCallback(() => {
                    for (int index = 0; index < WIDTH; index++) {
                        FallColumn(index);
                    }
                });
            }
                
		    // Resets isProcessed only after DestoryPositionsSequence has used it, so the flag
		    // guards against duplicates within one pass and starts clear for the next.
		    for (int j = 0; j < HEIGHT; j++) {
				for (int k = 0; k < WIDTH; k++) {
                    SlotView slot = GetSlotView(k, j);

                    if (slot != null) {
                        slot.isProcessed = false;
                    }
                    else {
                        Debug.LogWarningFormat("Slot ({0},{1}) missing from view!", k, j);
                    }
				}
			}

		    sequence.AppendCallback(() => {
                if (destroyedComplete != null) {
                    destroyedComplete();
                }
                
                // Waits until fallingSlots reaches zero; only then are destroyed pieces killed,
                // the models cleared and destroyedAndRefilled raised.
                StartCoroutine(ExecuteOnFallComplete(() => {
                    Debug.Log("ExecuteOnFallComplete");
                    Cleanup();
                    destroyModel = null;
                    deferFallPieces = false;
                    refillModel = null;

                    if (destroyedAndRefilled != null) {
                        destroyedAndRefilled();
                    }
                }));

            });
            
		    sequence.AppendInterval(postExplosionInterval);

			return sequence;
		}

        /// <summary>
        /// Glow colour depends on the case: extra moves use Green at 0.8 for the left side and Blue
        /// at 0.7 for the right, the short tutorial overlay uses Green, and other cases use the
        /// default. The slot view is captured when the tween is built, so the glow lands on the
        /// piece that was there at that time.
        /// </summary>
        private Tween AddComboGlow(ComboModel combo) {
            Sequence sequence = DOTween.Sequence();
            foreach (var position in combo.positions) {
                var slot = GetSlotView(position);

                sequence.InsertCallback(0f, () => {
                    if (combo.isExtraMove) {
                        slot.AddColorGlow(isLeft ? SlotColor.Green: SlotColor.Blue, isLeft ? 0.8f : 0.7f);
                    }
                    else if (GameUI.Onboarding.IsShortBlueOverlay()) {
                        slot.AddColorGlow(SlotColor.Green , 0.8f);    
                    }
                    else {
                        slot.AddColorGlow();
                    }
                    

                    // While the tutorial is running, every renderer of the piece moves to the
                    // PlayerUI sorting layer with its order raised by 200.
                    if (!UIOnboarding.Instance.IsDone) {
                        foreach (var sR in slot.GetComponentsInChildren<Renderer>()) {
                            sR.sortingLayerName = "PlayerUI";
                            sR.sortingOrder += 200;
                        }
                    }
                });
            }

            return sequence;
        }
        
        private Tween RemoveComboGlow(ComboModel combo) {
            Sequence sequence = DOTween.Sequence();
            foreach (var position in combo.positions) {
                var slot = GetSlotView(position);
                sequence.InsertCallback(0f, () => {
                    slot.RemoveColorGlow();
                });
            }

            return sequence;
        }

        /// <summary>
        /// Marks the origin piece of each combo that creates a special so its view knows what it
        /// turns into when destroyed.
        /// </summary>
        private void DestroyCreateSpecials(List<ComboModel> combosToDestroy) {
		    var combosThatCreateSpecials = combosToDestroy.Where(combo => combo.specialValueCreated != null);

		    foreach (var combo in combosThatCreateSpecials) {
		        SlotView originSlot = GetSlotView(combo.origin);
                if (originSlot != null) {
                    originSlot.specialValueCreated = combo.specialValueCreated;
                }
            }
        }

		/// <summary>
		/// Sets up scores shown on explosion. Each position adds its own score to scoreOnExplode
		/// once across all combos; claimedPositions enforces this even when combos overlap. The
		/// origin's scoreMarkOnExplode sums the whole combo without de-duplicating, and Double
		/// cells count twice. Example: combos A = (1,1),(2,1),(3,1) and B = (3,1),(3,2),(3,3) share
		/// (3,1); it scores once, under A, yet still counts in B's origin mark.
		/// </summary>
		private void DestroyMarkScore(List<ComboModel> combosToDestroy) {
		    List<Point> claimedPositions = new List<Point>();
            
		    foreach (var combo in combosToDestroy) {
                SlotView slot;

                var positionsToCheck = combo.positions.Where(p => !claimedPositions.Contains(p)).Distinct().ToList();
                // Positions are claimed before the origin check, so a combo skipped for a missing
                // origin still keeps later combos from scoring those positions.
                claimedPositions.AddRange(positionsToCheck);
                
				var go = GetItem(combo.origin.x, combo.origin.y);
				// weird bug with dropping bomb and rainbow
				if (go == null) {
					Debug.Log("Slot was null during DestroyMarkScore");
					continue;
				}

				// ExplodeSpecials combos add 1 to scoreOnExplode for each of their positions and
				// skip the rest of the scoring.
				if (combo.isAbility && combo.specialAbilityType == SpecialAbilityType.ExplodeSpecials) {
					foreach (var value in combo.positions) {
						slot = GetSlotView(value);
						if (slot == null) {
							Debug.Log("Slot was null during DestroyMarkScore");
							forceViewRebuild = true;
							continue;
						}
						slot.scoreOnExplode += 1;

					}
					continue;
				}
				SlotView originSlot = GetSlotView(combo.origin);
                // An extra-move flag on the origin spreads to every piece of the combo, and the
                // origin is marked as its source.
                if (originSlot != null && originSlot.isExtraMove) {
					originSlot.isExtraMoveOrigin = true;
					foreach (var value in combo.positions) {
						slot = GetSlotView(value);
						if (slot != null) {
							slot.isExtraMove = true;
						}
					}
				}
				if (originSlot != null) {
					originSlot.scoreMarkOnExplode += combo.positions.Sum(p => {
								SlotView targetSlot = GetSlotView(p);
								CellView cellView = GetCellView(p);
								if (targetSlot == null) {
									return 0;
								}
								return cellView.cellModel.cellType != CellType.Double ? targetSlot.Slot.score : targetSlot.Slot.score*2;
						});
				}

                

                positionsToCheck.ForEach((p) =>
                {
                    slot = GetSlotView(p);
                    CellView cellView = GetCellView(p);
                    if (slot != null) {
                        if (cellView.cellModel.cellType != CellType.Double) {
                            slot.scoreOnExplode += slot.Slot.score;
                        }
                        else {
                            slot.scoreOnExplode += slot.Slot.score*2;
                        }
                    }

                });
            }
        }

	    /// <summary>
	    /// Ends a pass: destroyed pieces are killed and cleared from destroyList, then every piece
	    /// left in the grid is unlocked for dragging and reset.
	    /// </summary>
	    private void Cleanup() {
	        if (destroyList != null) {
		        foreach (var slotViews in destroyList) {
		            if (slotViews == null) {
		                continue;
		            }
		            foreach (var slotView in slotViews) {
		                slotView.Kill();
		            }
		        }
          
		        destroyList = null;
		    }

            for (int j = 0; j < HEIGHT; j++) {
                for (int k = 0; k < WIDTH; k++) {
                    SlotView slot = GetSlotView(k, j);
                    if (slot != null) {
                        slot.GetComponent<SlotDrag>().locked = false;
                        slot.Cleanup();
                    }
                    else {
                        Debug.Log("found null slot in BoardView -> Cleanup");
                        forceViewRebuild = true;
                    }
                }
            }
        }

	    /// <summary>
	    /// Gives each position its destruction delay. GetOrder returns groups of positions, and
	    /// each group is delayStagger later than the previous by explosionInterval. When a position
	    /// is the origin of a chained combo not yet in this chain, that combo is ordered
	    /// recursively from the current delay plus its longest pre-delay. Example, interval 0.1:
	    /// groups [a],[b,c],[d] give 0, 0.1, 0.1, 0.2; if c starts a Five combo on a Diamond board,
	    /// that chain starts at 0.1 + 1.3 = 1.4.
	    /// </summary>
	    private void PrepareDestroyOrder(ComboModel combo, List<ComboModel> notImidiateExplodeCombos, Dictionary<Point, float> positionToDestroyDelay, Dictionary<Point, ComboModel> positionToCombo, float delayStagger = 0f, List<ComboModel> combosFlow = null) {
	        if (combosFlow == null) {
	            combosFlow = new List<ComboModel>();
	        }
	        combosFlow.Add(combo);

		    var combosOrder = BoardDestructionOrder.GetOrder(combo, GetSlotView(combo.origin).Slot.value, notImidiateExplodeCombos, combo.specialAbilityType);

            foreach (var combosInternalOrder in combosOrder) {
		        foreach (var position in combosInternalOrder) {
		            // The earliest delay wins, and the position is credited to the combo that
		            // reached it first.
		            if (!positionToDestroyDelay.ContainsKey(position) || positionToDestroyDelay[position] > delayStagger) {
		                positionToDestroyDelay[position] = delayStagger;
                        positionToCombo[position] = combo;
		            }

                    // combosFlow holds the combos already in this chain, so a combo can't trigger
                    // itself again; each branch gets its own copy, so sibling chains don't block
                    // each other.
                    List<ComboModel> explodeImidiateCombos = notImidiateExplodeCombos.Where(searchedCombo => searchedCombo.origin == position && !combosFlow.Contains(searchedCombo)).ToList();
		            
		            float staggerDelay = 0f;
		            foreach (var childCombo in explodeImidiateCombos) {
		                float delay = PreDestroySingleDelay(childCombo, position);
		                if (staggerDelay < delay) {
		                    staggerDelay = delay;
		                }
		            }

		            foreach (var childCombo in explodeImidiateCombos) {
		                PrepareDestroyOrder(childCombo, notImidiateExplodeCombos, positionToDestroyDelay, positionToCombo, delayStagger + staggerDelay, new List<ComboModel>(combosFlow));
		            }
		        }

		        delayStagger += explosionInterval;
		    }
		}

	    /// <summary>
	    /// Turns the delay map into one sequence, visiting positions from earliest to latest.
	    /// Pieces with more than one hit point only take a hit and stay. Other pieces are marked
	    /// destroyed and listed for their column. Pieces consumed into a new special get the origin
	    /// as their death position. Fireworks combos fire their lightning once at the combo's delay
	    /// and destroy their pieces TRAIL_DELAY_BEFORE_DESTRUCTION later, e.g. delay 0.2 gives
	    /// lightning at 0.2 and destruction at 0.8.
	    /// </summary>
	    private Tween DestoryPositionsSequence(Dictionary<Point, float> positionToDestroyDelay, Dictionary<Point, ComboModel> positionToCombo) {
	        Sequence sequence = DOTween.Sequence();
		    var positions = positionToDestroyDelay.Keys.OrderBy(k => positionToDestroyDelay[k]).ToList();

		    var lightningCombosSrc = new List<ComboModel>();
		    foreach (var position in positions) {
		        var delay = positionToDestroyDelay[position];
		        var combo = positionToCombo[position];

		        var slotView = GetSlotView(position);
                // isProcessed keeps a position claimed by several chains from being animated twice
                // in one pass.
                if (slotView == null || slotView.isProcessed) {
                    continue;
                }

		        slotView.isProcessed = true;

		        if (slotView.Slot.hitPoints > 1) {
		            sequence.InsertCallback(delay + slotView.preExplodeTime, () => {
		                CreateEnergyEffectForSlot(position, slotView);
		            });
		            Debug.LogFormat("DestoryPositions Insert Hitting {0} - {1}", position, delay + slotView.preExplodeTime);
		            sequence.Insert(delay + slotView.preExplodeTime, slotView.Hit(destroyModel));
		            continue;
		        }

		        if (slotView.isDestroyed) {
		            continue;
		        }

		        float lightningDuration = 0f;

		        bool isSpecial = combo.specialValueCreated != null && (slotView.x != combo.origin.x || slotView.y != combo.origin.y);

                slotView.isDestroyed = true;
                if (destroyList[position.x] == null) {
		            destroyList[position.x] = new List<SlotView>();
		        }
					
				destroyList[position.x].Add(slotView);
					
				if (isSpecial) {
					slotView.SetDeathPosition(GetSlotView(combo.origin).transform.position);
				}
					
				if (combo.fireworksPositions != null) {
					GetSlotView(position).isFireworksExplosion = true;
					lightningDuration = TRAIL_DELAY_BEFORE_DESTRUCTION;

				    if (!lightningCombosSrc.Contains(combo)) {
					    lightningCombosSrc.Add(combo);
				        List<Vector3> lightningPositions = combo.fireworksPositions.Select(lightningPosition => GetBoardCellWorldPosition(lightningPosition)).ToList();
					    Vector3 lightningOrigin = GetBoardCellWorldPosition(combo.origin);
					    Debug.LogFormat("DestoryPositions Insert LightningEffect {0} - {1}", lightningOrigin, delay + lightningDuration);
					    sequence.InsertCallback(delay, () => {
						    MakeLightningEffect(lightningOrigin, lightningPositions);
				        });
				    }
				}

			    Tween destroyTween = DestroySingleSlot(position);
                if (destroyTween.Duration() > 0f) {
                    Debug.LogFormat("DestoryPositions Insert DestroySingleSlot {0} - {1}", position, delay + lightningDuration);
		            sequence.Insert(delay + lightningDuration, destroyTween);
                }
		    }

	        return sequence;
		}

	    /// <summary>
	    /// Explodes the piece and its cell together. At the piece's preExplodeTime a callback marks
	    /// it exploded, grants energy and triggers the fall. The fall happens only when falls are
	    /// not deferred, the column is not already falling, and every destroyed piece in the column
	    /// has exploded, so each column falls once, after its last explosion.
	    /// </summary>
	    private Tween DestroySingleSlot(Point position) {
            Debug.LogFormat("DestroySingleSlot - Entry ({0})", position.ToString());
		    Sequence sequence = DOTween.Sequence();

		    var item = GetItem(position.x, position.y);
		    if (item == null) {
		        return sequence;
            }
		    
		    var slot = GetSlotView(position.x, position.y);
		    if (slot != null) {
                sequence.Insert(0, slot.Explode(destroyModel));
            }
            
		    CellView cell = GetCellView(position);
		    
            Tween cellDestroyTween = cell.Explode(destroyModel);
            if (cellDestroyTween != null) {
                sequence.Insert(0, cellDestroyTween);
            }
            
            sequence.InsertCallback(slot.preExplodeTime, () => {
                try {
                    if (slot == null) {
                        throw new Exception(string.Format("slot is null at {0},{1}", position.x, position.y));
                    }

                    if (slot.isExploded) {
                        Debug.LogFormat("DestroySingleSlot - {0},{1} - piece was already exploded, probably shouldn't happen?", position.x, position.y);
                        return;
                    }
                    slot.isExploded = true;
                    Debug.LogFormat("DestroySingleSlot - {0},{1} - {2}", position.x, position.y, slot.Slot.ToStringDetailed());
                    CreateEnergyEffectForSlot(position, slot);

                    if (!deferFallPieces && !destroyList[position.x][0].GetComponent<SlotFall>().IsFalling) {
                        if (destroyList[position.x].All(destroyedSlot => destroyedSlot.isExploded)) {
                            FallColumn(position.x);
                        }
                    }

                    // One-shot hook: cleared after the first explosion that finds it set.
                    if (OnCellExplode != null) {
                        OnCellExplode();
                        OnCellExplode = null;
                    }

                    // Pieces from a special swap get no destruction effect here.
                    if (!slot.isSpecialSwap) {
                        AddRelevantDestructionEffect(position, slot.Slot);
                    }
                }
                catch (Exception e) {
                    Debug.LogWarning("Exception caught in DestroySingleSlot, trying to save the game from hanging...");
                    Debug.LogException(e);
                    FallColumn(position.x);
                }
            });
			
		    return sequence;
		}

        /// <summary>
        /// Only after the second tutorial stage, and only for positions listed in
        /// energyGivenPositions. One particle flies from the cell to the player's energy target,
        /// and the energy (the rules' energyMult) is added only when it arrives. Particles run 1.25
        /// times faster outside the academy.
        /// </summary>
        private void CreateEnergyEffectForSlot(Point position, SlotView slot) {
            if ((int)GameUI.Onboarding.Progression >= 2 && destroyModel.energyGivenPositions.Contains(position)) {
                Debug.LogFormat("Collecting Energy. Player is {0}", destroyModel.player.Name);
                SoundsManager.PlaySound(SFX.SFX_SPECIAL_ABILITY_FILLING_UP, 0.2f, 0.9f);
                PrefabTypes.Effects energyEffect = destroyModel.player.isLeft ? PrefabTypes.Effects.BlueStarParticle : PrefabTypes.Effects.RedStarParticle;
                int energyAmount = AppManager.Instance.activeGame.game.Logic.gameRules.energyMult;
                EmitterParams emitterParams = new EmitterParams {
                    amount = 1,
                    minDuration = 0.6f,
                    maxDuration = 0.8f,
                    minEndSize = 0.3f,
                    maxEndSize = 0.3f,
                    spread = 1f,
                    speedUpFactor = services.Onboarding.IsInAcademy ? 1f : 1.25f,
                    curvePathToTarget = false,
                    particleContainer = this.transform,
                    startSingle = () => {
                        if (destroyModel.player.isLeft) {
                            SoundsManager.PlaySound(SFX.SFX_COLLECT_BLUE_STARS_IN_GAME);
                        }
                    },
                    particleReachedTarget = () => {
                        destroyModel.player.IncrementEnergy(energyAmount);
                    },
                };

                OnScreenEffects.EmitParticlesCluster(energyEffect, GetBoardCellWorldPosition(position), destroyModel.player.EnergyTarget.position, emitterParams);
            }
        }

        /// <summary>
        /// Shows the extra-move label and move-refill token and reports through delay how long that
        /// display holds. If the display is suppressed, the sequence is empty and the delay is 0.
        /// </summary>
        private Tween DisplayExtraMove(ComboModel combo, ExtraMoveVariant variant, out float delay) {
		    delay = 0f;
		    Debug.Log("DisplayExtraMove " + supressExtraMoveEffect);
		    if (supressExtraMoveEffect) {
		        return DOTween.Sequence().AppendCallback(() => {});
		    }

		    // Shortened variant used for repeats: Normal and Onboarding become Short, Long becomes
		    // Medium, and anything else becomes Tiny.
		    var repeatVariant = variant == ExtraMoveVariant.Normal ? ExtraMoveVariant.Short :
		        variant == ExtraMoveVariant.Onboarding ? ExtraMoveVariant.Short :
		        variant == ExtraMoveVariant.Long ? ExtraMoveVariant.Medium :
		        ExtraMoveVariant.Tiny;
		    // Parsed as (same side and under 5 seconds since the last extra move) or (under 3
		    // seconds of game time left); either case uses the shorter variant.
		    if (lastExtraMoveIsLeft == isLeft && Time.time - lastExtraMoveTime < 5 || AppManager.Instance.activeGame.game.Logic.RemainingTime < 3f) {
		        variant = repeatVariant;
		    }

            lastExtraMoveIsLeft = isLeft;
		    lastExtraMoveTime = Time.time;
            Vector3 displayOrigin = GetBoardCellWorldPosition(combo.origin);
            Vector3 displayTarget = displayOrigin;
            // Row combos lift the label 0.7 up and fly it 1 unit higher, pushed 2.3 inward when
            // the origin is on an edge column. Other combos start 1.5 toward the centre and fly
            // 0.8 further. WIDTH / 2 is integer division, so on a 7-wide board columns 0 to 2 go
            // right and 3 to 6 go left.
            if (combo.isRow) {
                if (combo.origin.x == 0) {
                    displayOrigin += 2.3f * Vector3.right;
                }
                else if (combo.origin.x == WIDTH - 1) {
                    displayOrigin += 2.3f * Vector3.left;
                }
		        displayOrigin += 0.7f * Vector3.up;
		        displayTarget = displayOrigin + 1f * Vector3.up;
            }
            else if (combo.origin.x < (WIDTH / 2)) {
                displayOrigin += 1.5f * Vector3.right;
                displayTarget = displayOrigin + 0.8f * Vector3.right;
            }
            else {
                displayOrigin += 1.5f * Vector3.left;
                displayTarget = displayOrigin + 0.8f * Vector3.left;
            }
            
		    SlotColor slotColor = destroyModel.player.Control.SlotType.GetSlotColor();
            var label = "ExtraMove" + slotColor;
		    float hideDelay = variant == ExtraMoveVariant.Normal ? 0.5f : 
		        variant == ExtraMoveVariant.Onboarding ? 0f :
                variant == ExtraMoveVariant.Long ? 0f :
		        -0.3f;

            MoveRefill moveRefilled = PrefabManager.GetPrefab<MoveRefill>(isLeft ? PrefabTypes.Effects.MoveRefillBlue : PrefabTypes.Effects.MoveRefillRed);
            moveRefilled.transform.parent = this.transform;
            moveRefilled.transform.localScale = Vector3.zero;
		    PlayerUI currPlayerUI = isLeft ? GameUI.PlayerLeft : GameUI.PlayerRight;
            Vector3 extraMoveTarget = currPlayerUI.ExtraMoveTarget.position;

            moveRefilled.MoveRefilled += () => {
                if (displayedExtraMove != null) {
                    displayedExtraMove();
                }
            };

            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => {
                FlyingSpriteLabel movesFlyingLabel = OnScreenEffects.ShowFlyingSpriteLabel(displayOrigin, label, 0.5f, true, 1f, hideDelay);
                movesFlyingLabel.transform.DOMove(displayTarget, HAND_FADE_OUT_DURATION).SetEase(Ease.OutSine);
                if (Configurations.general.playExtraMoveSound) {
                    SoundsManager.PlaySound(SFX.VO_EXTRA_MOVE);    
                }
                SoundsManager.PlaySound(SFX.SFX_SHORT_CROWD_CHEER);
            });

		    // Variants ordered at or before Onboarding show the token at the label, then fly it to
		    // the player's extra-move target, holding for 4.5 seconds (Normal) or 2.8. Other
		    // variants show the token at the target itself and hold for 1, 0.5 or 0.3 seconds.
		    if (variant <= ExtraMoveVariant.Onboarding) {
		        float onBoardingHideDelay = variant == ExtraMoveVariant.Normal ? 0.5f : 0f;
		        moveRefilled.Init(MoveRefill.Variant.ExtraMoveOnboarding);
                moveRefilled.transform.position = displayTarget;
                sequence.Insert(onBoardingHideDelay + 1.2f, moveRefilled.Show());
                sequence.Insert(onBoardingHideDelay + 1.7f, moveRefilled.MoveToPosition(extraMoveTarget, 0.7f));
                delay = variant == ExtraMoveVariant.Normal ? 4.5f : 2.8f;
                UnityEngine.Object.Destroy(moveRefilled, 7f);
            }
		    else {
		        moveRefilled.Init(MoveRefill.Variant.ExtraMoveShort);
                moveRefilled.transform.position = extraMoveTarget;
                sequence.Insert(0.8f + hideDelay, moveRefilled.Show());
                delay = (variant == ExtraMoveVariant.Long) ? 1f : 
                    (variant == ExtraMoveVariant.Normal) ? 0.5f :
                    HAND_FADE_OUT_DURATION;
                UnityEngine.Object.Destroy(moveRefilled, 4f);
            }
            return sequence;
		}

		/// <summary>
		/// Creates a piece for a slot model and registers it at (col, row). It is first placed
		/// yPositionOffset rows above its cell, e.g. row 5 with offset 8 starts at row -3 above the
		/// board, and reaches its cell through SlotFall. Drag input is wired to the board, and each
		/// fall completion decrements fallingSlots.
		/// </summary>
		private GameObject AddItemAt(int col, int row, SlotModel slot, int yPositionOffset = 0) {
            GameObject item = PrefabManager.InstantiatePrefab<GameObject>(PrefabTypes.Slots.Cell);
            item.transform.localScale = GameBuilder.BackgroundUnder.Scale;
			Vector3 position = GetBoardCellWorldPosition(col, row - yPositionOffset);

			var block = item.GetComponent<SlotView>();
			block.Cleanup();
			block.RemoveEffects();
			block.InitEffects(boardConfig);
			block.SetSlot(slot, SlotConversionAnimationType.None, this);
			block.x = col;
			block.y = row;
	        block.SetPlayer(isLeft || OpeningScene);

            SlotDrag drag = item.GetComponent<SlotDrag>();
			drag.moved += OnSlotMoved;
			drag.clicked += OnSlotClick;

            SlotFall fall = item.GetComponent<SlotFall>();
		    fall.onComplete = () => {        
				fallingSlots--;
				block.slotEffects.OnFallComplete();
		    };

		    SetItem(col, row, item);

		    item.transform.SetParent(this.transform);
			item.transform.position = position;
			
			return item;
		}

		/// <summary>
		/// Column grows world x and row lowers world y. With origin (-3,3) and unit spacing, cell
		/// (2,4) sits at (-1,-1).
		/// </summary>
		public Vector3 GetBoardCellWorldPosition(int col, int row) {
			return new Vector3(col *  tileOffsetX + tilePrefixX, -row * tileOffsetY + tilePrefixY);
		}
		public Vector3 GetBoardCellWorldPosition(Point position) {
			return new Vector3(position.x *  tileOffsetX + tilePrefixX, -position.y * tileOffsetY + tilePrefixY);
		}

		/// <summary>
		/// Inverse of GetBoardCellWorldPosition, rounding to the nearest cell. It can return points
		/// outside the grid, so callers validate the result.
		/// </summary>
		public Point GetBoardCellCoordinates(Vector3 worldPosition) {
			return new Point(Mathf.RoundToInt((worldPosition.x - tilePrefixX) / tileOffsetX),
				Mathf.RoundToInt((worldPosition.y - tilePrefixY) / -tileOffsetY));
		}
        // IN WORLD UNITS
		public Rect GetBoardWorldRect() {
			// Position is the centre of cell (0,0), and the sizes span centre to centre, so a
			// 7-wide board with unit spacing gives width 6.
			return new Rect(tilePrefixX, tilePrefixY, (WIDTH - 1) * tileOffsetX, (HEIGHT - 1) * tileOffsetY);
		}

		/// <summary>
		/// Walks row by row, creating each piece at its own cell and setting the matching cell
		/// view's effects, coordinates and cell model.
		/// </summary>
		private void PopulateCells(BoardModel board) {
			for (int r = 0; r < HEIGHT; r++) {
				for (int c = 0; c < WIDTH; c++) {
					SlotModel slot = board.GetSlot(c, r);
					AddItemAt(c, r, slot);

					cells[c,r].InitEffects(boardConfig);
					cells[c,r].SetPosition(c, r);
					cells[c, r].SetCell(board.GetCell(c, r));
				}
			}
		}

		public Tween ConvertSlot(Point position, SlotModel slot, SlotConversionAnimationType animationType = SlotConversionAnimationType.Spin) {
			var slotView = GetSlotView(position);

            // Logs whether the old and new models carry the ability temp-special status flag
            // before the view plays the conversion.
            Debug.LogFormat("Scheduling convert Slot {0},{1} from {2} to {3}, original is temp special: {4}, new is temp special: {5}", position.x, position.y, slotView.Slot.value, slot.value, (slotView.Slot.status & SlotStatusType.AbilityTempSpecial) != SlotStatusType.None, (slot.status & SlotStatusType.AbilityTempSpecial) != SlotStatusType.None);
			return slotView.Convert(slot, animationType);
		}

		public Tween ConvertCell(Point position, CellModel cell) {
			return GetCellView(position).Convert(cell);
		}

		/// <summary>
		/// Re-indexes the grid for the refill and gives every moved or new piece its target height.
		/// Refills spawn above the board (gravity down) in the same order they will end in, with a
		/// two-row gap: refill rows 0 to 2 in one column give offset 4, so row 2 starts at row -2
		/// and row 0 at row -4.
		/// </summary>
		public void PrepareRefill(RefillViewModel refillModel) {
			// Must run before items is rewritten: it reads the destroyed flags of the pieces still
			// in the old grid.
			SetFallingOrder();
			RefillViewModel refill = refillModel;
			List<Point> changedSlots = new List<Point>();

			// update item indexes according to list of moves
			foreach (var slotMove in refill.moveList) {
				changedSlots.Add(slotMove.to);
				// Source entries are not cleared; each is overwritten by a later move or by a
				// refill piece.
				SetItem(slotMove.to.x, slotMove.to.y, GetItem(slotMove.from.x, slotMove.from.y));
			}
			
			// We need to find the farest under board space
			var yPositionOffsetPerColumns = GetFarestChangedSlot(refill.refillPositions);

		    foreach (Point slotPosition in refill.refillPositions) {
                int yOffset = (gravity == Gravity.Down) ? yPositionOffsetPerColumns[slotPosition.x] + 2 : -(HEIGHT - yPositionOffsetPerColumns[slotPosition.x]) - 1;
                // Wider-than-tall boards spawn refills further away by the size difference, e.g.
                // one extra row on an 8x7 board with gravity down.
                if (WIDTH > HEIGHT) {
                    yOffset += WIDTH - HEIGHT * ((gravity == Gravity.Down) ? 1 : -1);
                }
				AddItemAt(slotPosition.x, slotPosition.y, refill.board[slotPosition], yOffset);
				changedSlots.Add(slotPosition);
			}

			var xValue = 0;
			var yValue = -1;
			// xValue 0 and yValue -1 sort by descending row, so the bottom rows come first.
			changedSlots = changedSlots.OrderBy(position => position.x * (xValue) + position.y * yValue).ToList();

			// Every counted piece must finish a fall, or ExecuteOnFallComplete never releases the
			// end of the pass.
			fallingSlots = changedSlots.Count;
			foreach (Point fallingPosition in changedSlots) {
				Vector3 target = GetBoardCellWorldPosition(fallingPosition);
				var slotFall = GetItem(fallingPosition.x, fallingPosition.y).GetComponent<SlotFall>();
				slotFall.SetTarget(target.y);
			}
		}

        /// <summary>
        /// Checks fallingSlots once per frame and runs the payload the first frame it is zero.
        /// </summary>
        private IEnumerator ExecuteOnFallComplete(Action payload) {
            yield return new WaitUntil(() => {
                return fallingSlots == 0;
            });

            payload();
        }

	    /// <summary>
	    /// In each column, scanning upward from the bottom row, the first destroyed piece found
	    /// gets triggerFall, and the scan stops there.
	    /// </summary>
	    private void SetFallingOrder() {
			for (var x = 0; x < WIDTH; x++) {
				for (var y = HEIGHT-1; y >= 0; y--) {
					var slot = GetSlotView(x, y);
					if (slot != null && slot.isDestroyed) {
						slot.triggerFall = true;
						break;
					}
				}
			}
		}

        /// <summary>
        /// Plain delegate hooks that HaltBoard does not clear. OnMoveStart fires from Swap and
        /// OnBoardCalmDown from CalmDown.
        /// </summary>
        public Action OnMoveStart;
        public Action OnBoardCalmDown;
        public Action OnCellExplode;
        public void CalmDown() {
			if (OnBoardCalmDown != null) {
				OnBoardCalmDown();
			}
		}
		
		/// <summary>
		/// For each column, the deepest refill row under gravity down (largest y, starting from 0)
		/// or the shallowest under gravity up (smallest y, starting from HEIGHT). PrepareRefill
		/// builds its spawn offsets from this.
		/// </summary>
		private Dictionary<int, int> GetFarestChangedSlot(List<Point> changedSlots) {
			var columns = new Dictionary<int, int>();
			
			foreach (var position in changedSlots) {
				int x = position.x;
				if (!columns.ContainsKey(x)) {
					columns.Add(x, gravity == Gravity.Down ? 0 : HEIGHT);
				}

				if (gravity == Gravity.Down && columns[x] < position.y) {
					columns[x] = position.y;
				}
				else if (gravity == Gravity.Up && columns[x] > position.y) {
					columns[x] = position.y;
				}
			}

			return columns;
		}

		private void UpdateAnimatingFlag() {
			ClearCurrentAnimationProgressTween();
			// Replaces any pending timer, so only the latest move's swapDuration window counts.
			currentAnimationProgressTween = DOVirtual.DelayedCall(swapDuration, onAllAnimationsStopped);
		}

		private void onAllAnimationsStopped() {
			ClearCurrentAnimationProgressTween();
			if (onAnimationStopped != null) {
				onAnimationStopped();
				onAnimationStopped = null;
			}
		}

		private void ClearCurrentAnimationProgressTween() {
			if (currentAnimationProgressTween != null) {
				currentAnimationProgressTween.Kill();
				currentAnimationProgressTween = null;
			}
		}

		// Actual Falling
		private void FallColumn(int x) {
			int index = gravity == Gravity.Down ? HEIGHT - 1 : 0;
			int increment = gravity == Gravity.Down ? -1 : 1;
			int limit = gravity == Gravity.Down ? 0 : HEIGHT - 1;
			bool immediateFall = true;
			int fallSlotCounter = 0;
			// Stops one step past limit, so both end rows are included.
			for (int y = index; y != limit + increment; y += increment) {
				GameObject item = GetItem(x, y);
				if (item != null) {
					var fall = item.GetComponent<SlotFall>();
					var slotView = GetSlotView(x, y);
					slotView.x = x;
					slotView.y = y;

					if (fall.Fall(fallSlotCounter * fallDelay, immediateFall)) {
						immediateFall = false;
						fallSlotCounter++;
					}	
				}
                else {
                    Debug.Log("Skipping null object in FallColumn");
                }
			}
		}

	    /// <summary>
	    /// Sends score particles toward a player's UI; each arrival calls ShowScoreIncrease with
	    /// the chain index. Returns the emitter's tween.
	    /// </summary>
	    public Tween EmitScoreParticles(int amount, bool isLeft, Vector3 origin, Vector3 target, int chainIndex) {
	        var playerGui = isLeft ? playerLeft : playerRight;
            EmitterParams emitterParams = new EmitterParams {
                amount = amount,
                minDuration = HAND_FADE_OUT_DURATION,
                maxDuration = 0.4f,
		        minEndSize = 0f,
				maxEndSize = 0f,
		        lifetime = HAND_FADE_IN_DURATION,
                spread = 1f,
                curvePathToTarget = true,
                particleContainer = this.transform,
                startFlyingToTarget = () => { 
                    SoundsManager.PlaySound(SFX.SFX_SCORE_PARTICLES_FLYING);
                },
                particleReachedTarget = () => {
                    playerGui.ShowScoreIncrease(chainIndex);
                },
            };

            return OnScreenEffects.EmitParticlesCluster(isLeft ? PrefabTypes.Effects.ScoreParticlesIdle : PrefabTypes.Effects.ScoreParticlesIdleRight, origin, target, emitterParams);
            
        }

	    private void ShakeCamera() {
            var camera = Camera.main;
	        // Skipped while the camera or its transform is already tweening, so overlapping
	        // explosions don't stack shakes.
	        if (DOTween.IsTweening(camera) || DOTween.IsTweening(camera.transform)) {
	            return;
	        }
	        camera.DOShakePosition(0.5f, HAND_FADE_OUT_DURATION, 10, 90);
	    }

        /// <summary>
        /// Chooses sound, camera shake and row, column or bomb effect prefabs by special type.
        /// VerticalBomb only shakes and plays sound; any other value adds nothing.
        /// </summary>
        private void AddRelevantDestructionEffect(Point position, SlotModel slot) {
            switch (slot.value) {
                case SlotValueType.VerticalBomb:
                    SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED);
                    ShakeCamera();
                    break;
                case SlotValueType.Bomb:
                    SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED);
                    ShakeCamera();
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.BombEffect);
                    break;
                case SlotValueType.Row:
                    SoundsManager.PlaySound(SFX.SFX_ROW_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.RowEffect);
                    break;
                case SlotValueType.Column:
                    SoundsManager.PlaySound(SFX.SFX_ROW_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.ColumnEffect);
                    break;
                case SlotValueType.Fireworks:
                case SlotValueType.Cross:
                case SlotValueType.FourthOfJuly:
                    SoundsManager.PlaySound(SFX.SFX_ROW_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.RowEffect);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.ColumnEffect);
                    break;
                case SlotValueType.BombColumn:
                    ShakeCamera();
                    SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.BombEffect);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.ColumnEffect);
                    break;
                case SlotValueType.BombRow:
                    SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED);
                    ShakeCamera();
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.BombEffect);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.RowEffect);
                    break;
                case SlotValueType.FireworksBomb:
                case SlotValueType.Star:
                    SoundsManager.PlaySound(SFX.SFX_BOMB_PIECE_ACTIVATED);
                    ShakeCamera();
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.BombEffect);
                    break;
                case SlotValueType.FireworksColumn:
                    SoundsManager.PlaySound(SFX.SFX_ROW_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.ColumnEffect);
                    break;
                case SlotValueType.FireworksRow:
                    SoundsManager.PlaySound(SFX.SFX_ROW_PIECE_ACTIVATED);
                    AddDestructionEffect(position, slot.color, PrefabTypes.Effects.RowEffect);
                    break;
            }
        }
        /// <summary>
        /// Row effects are centred on column 3 of their row and column effects on row 3, the middle
        /// index of the default 7x7 board; other effects sit on the cell.
        /// </summary>
        private void AddDestructionEffect(Point position, SlotColor color, PrefabTypes.Effects effectType) {
            GameObject prefab = PrefabManager.GetPrefab(effectType);
			
            Vector3 position1;
            switch (effectType) {
                case PrefabTypes.Effects.RowEffect:
                    position1 = GetBoardCellWorldPosition(3, position.y);
                    break;
							case PrefabTypes.Effects.ColumnEffect: 
								position1 = GetBoardCellWorldPosition(position.x, 3); 
								break;
                default: position1 = GetBoardCellWorldPosition(position.x, position.y); break;
            }

            prefab.transform.SetParent(transform);
            prefab.transform.position = position1;
        }

        /// <summary>
        /// Each beam is created at a target and shot from the origin. All beams share one new
        /// container under the board, and the flash plays for 0.1 seconds.
        /// </summary>
        private void MakeLightningEffect(Vector3 origin, List<Vector3> targets) {

            GameObject lighningContainer = new GameObject("LightningContainer");
            lighningContainer.transform.SetParent(this.transform);
            lighningContainer.transform.localPosition = Vector3.zero;

            SoundsManager.PlaySound(SFX.SFX_LIGHTNING_PIECE_ACTIVATED);
            flash.Animate(HAND_FADE_IN_DURATION);
            
            foreach (Vector3 target in targets) {
                Beam beam = PrefabManager.GetPrefab<Beam>(PrefabTypes.Effects.LightningBeam, 3f);
                beam.transform.SetParent(lighningContainer.transform);
                beam.transform.position = target;
                beam.Shoot("lightning", origin);
            }
        }

        /// <summary>
        /// Points the hint hand at a suggested swap. If the first outcome's origin is piece a, a
        /// and b are exchanged so the hand starts on the other piece; this modifies the caller's
        /// move object. The hand appears half a unit below the piece. Because rows grow downward, a
        /// +1 step in y points the hand down. Diagonal or longer steps add no animation.
        /// </summary>
        public Sequence ShowHint(PossibleMoveModel hintMove) {
            Point targetDirection;
            if (hintMove.outcomes.Count > 0 && hintMove.outcomes[0].origin == hintMove.a) 
            {
                Point temp = hintMove.a;
                hintMove.a = hintMove.b;
                hintMove.b = temp;
            }
            targetDirection = hintMove.b - hintMove.a;
            
            
            
            this.hintMove = hintMove;
            targetDirection.y *= -1;

            ClearHintTween();

			hintSequence = DOTween.Sequence();

            hintHand.transform.localPosition = items[hintMove.a.x,hintMove.a.y].transform.localPosition + Vector3.down * 0.5f;

			var direction = hintMove.b - hintMove.a;
			if (direction.x == 0 && direction.y == 1) {
				hintSequence.Append(hintHand.PointDown());
			}

			if (direction.x == 0 && direction.y == -1) {
				hintSequence.Append(hintHand.PointUp());
			}

			if (direction.x == 1 && direction.y == 0) {
				hintSequence.Append(hintHand.PointRight());
			}

			if (direction.x == -1 && direction.y == 0) {
				hintSequence.Append(hintHand.PointLeft());
			}

			return hintSequence;
        }

        bool isDarken = false;

        Transform aboveDarkness;
        Darkness darkness;
        
        private TapEmitter tapEmitter;

        /// <summary>
        /// Darkens the board and sets up the ability's on-board effect. TapTime starts its
        /// glowing-pieces sequence and may enable multi-touch taps; BlazingBoard initialises its
        /// effect after the darkening. On completion, abilities that need a target position switch
        /// the board to click mode before the callback runs.
        /// </summary>
        public void ShowAbilityActivate(PlayerUI player, PlayerUI opponent, SpecialAbility ability, TweenCallback callback) {
            isDarken = true;

	        Sequence sequence = DOTween.Sequence();
			sequence.Insert(0, DarkenBoard(player, ability));
			Debug.Log("ShowAbilityActivate");
			
			if (ability.Type == SpecialAbilityType.TapTime) {
				SpecialAbilityModel tapTimeModel = Configurations.logic.specialAbilities.abilities.First(abilityModel => abilityModel.ToType() == SpecialAbilityType.TapTime);

				TapTimeEffect effect = PrefabManager.InstantiatePrefab<TapTimeEffect>(PrefabTypes.Abilities.TapTimeEffect);
                // Kept so ShowAbilityUse, HideAbilityEffect and BlazingBoard destruction can reach
                // this effect later.
                abilityEffect = effect;
				abilityEffect.transform.SetParent(transform);
				
				tapEmitter.enabled = Configurations.general.tapTimeAllowMultiTouch;

				Match3Engine.SpecialAbilities.TapTime tapTimeAbility = (Match3Engine.SpecialAbilities.TapTime) ability;

                List<SlotView> glowingSlots = new List<SlotView>();

				foreach (Point point in tapTimeAbility.FilledPositions()) {
                    glowingSlots.Add(GetSlotView(point));
                }
				
				sequence.Append(effect.PlayDiscoSequence(this, glowingSlots, tapTimeAbility.time));

			}

            if (ability.Type == SpecialAbilityType.BlazingBoard) {
                BlazingBoardEffect effect = PrefabManager.InstantiatePrefab<BlazingBoardEffect>(PrefabTypes.Abilities.BlazingBoardEffect);
                abilityEffect = effect;
                abilityEffect.transform.SetParent(transform);
                
                
				sequence.AppendCallback(() => {
                    effect.Init(this.isLeft);
                });
            }

			sequence.OnComplete(() => {
                if (ability.IsRequiredPosition()) {
                    ToggleClickMode(true);  
                } 
                callback();
            });
        }

        /// <summary>
        /// Marks the helper button selected with its remaining uses and darkens with a mask around
        /// that button; completion follows the same click-mode rule as ShowAbilityActivate.
        /// </summary>
        public void ShowBoardAbilityActivate(PlayerUI player, PlayerUI opponent, BoardAbility ability, TweenCallback callback) {
            var curBoardAbilityValue = player.Control.Model.BoardAbilities[ability.Type];
            player.SetHelperState(ability.Type, HelperButtonState.Selected, curBoardAbilityValue);

            isDarken = true;
            Tween sequence = DarkenBoard(player, null, player.GetBoardAbilityTransform(ability.Type));
            
			sequence.OnComplete(() => {
                if (ability.IsRequiredPosition()) {
                    ToggleClickMode(true);  
                } 
                callback();
            });
        }

        /// <summary>
        /// Plays the use phase. AutoMatcher adds its effect, and TapTime ends its glowing sequence
        /// and turns off multi-touch taps. Click mode is switched off immediately, not at the end,
        /// and the callback runs after the effects.
        /// </summary>
        public void ShowAbilityUse(PlayerUI player, SpecialAbility ability, TweenCallback callback) {
            Sequence sequence = DOTween.Sequence();
		    if (ability.Type == SpecialAbilityType.AutoMatcher) {
                float time;
                AutoMatcherEffect effect = PrefabManager.InstantiatePrefab<AutoMatcherEffect>(PrefabTypes.Abilities.AutoMatcherEffect);
                abilityEffect = effect;
                abilityEffect.transform.SetParent(transform);
                sequence.Append(effect.GetEffect(isLeft, out time));
		    }

			if (ability.Type == SpecialAbilityType.TapTime) {
				// The ending needs the effect created during activation; without it only an error
				// is logged and the callback still runs.
				if (abilityEffect != null && abilityEffect.GetComponent<TapTimeEffect>() != null) {
					tapEmitter.enabled = false;
					var tapTime = abilityEffect.GetComponent<TapTimeEffect>();
					var tapTimeAbility = (Match3Engine.SpecialAbilities.TapTime)ability;
					var glowingPoints = tapTimeAbility.FilledPositions();
					List<SlotView> glowingSlots = new List<SlotView>();
					foreach (Point point in glowingPoints) {
						glowingSlots.Add(GetSlotView(point));    
					}
					
					tapTime.glowingSlots = glowingSlots;
					darkness.EnablePodiumMask();
					sequence.Append(tapTime.EndDiscoTime());
				}
				else {
					Debug.LogError("abilityEffect is null, not playing disco end seuqence");
				}
				
			}

		    ToggleClickMode(false);
            sequence.AppendCallback(() => {
                callback();
            });
        }

        /// <summary>
        /// Plays a helper ability. Shuffler starts ShuffleBoard at 0.1 seconds with 0.8 second
        /// moves and calls back when the shuffle ends. Hammer calls back at 1.9 seconds and
        /// Teleport at 1.1. Both refresh the button at 2.2 seconds, disabling it when no uses are
        /// left. The sequence targets this board.
        /// </summary>
        public void ShowBoardAbilityUse(PlayerUI player, GameLogic logic, BoardAbility ability, TweenCallback callback) {
            ToggleClickMode(false);
            
            Sequence sequence = DOTween.Sequence().SetTarget(this);
            var shuffled = false;

            var usesLeft = player.Control.Model.BoardAbilities[ability.Type];
            player.SetHelperState(ability.Type, HelperButtonState.Selected, usesLeft);

            float duration;
            switch (ability.Type) {
                case BoardAbilityType.Shuffler:
                    ShufflerEffect shufflerEffect = PrefabManager.InstantiatePrefab<ShufflerEffect>(PrefabTypes.Abilities.ShufflerEffect);
                    shufflerEffect.transform.SetParent(transform);
                    sequence.Append(shufflerEffect.GetEffect(isLeft, out duration));
                    sequence.InsertCallback(HAND_FADE_IN_DURATION, () => {
                        if (!shuffled) {
                            shuffled = true;
                            ShuffleBoard(logic.Board, () => {
                                usesLeft = player.Control.Model.BoardAbilities[ability.Type];
                                var helperState = (usesLeft == 0) ? HelperButtonState.Disabled : HelperButtonState.Active;
                                player.SetHelperState(BoardAbilityType.Shuffler, helperState, usesLeft);
                                callback();
                            }, 0.8f, Ease.InOutBack);
                        }
                    });
                    break;

                case BoardAbilityType.Hammer:
                    Debug.LogFormat("Hitting hammer at {0}, {1}", ability.Positions[0].x, ability.Positions[0].y);
                    HammerEffect hammerEffect = PrefabManager.InstantiatePrefab<HammerEffect>(PrefabTypes.Abilities.HammerEffect);

                    hammerEffect.transform.SetParent(transform);
                    SlotView hammeredSlot = GetSlotView(ability.Positions[0]);
                    hammerEffect.SetHammerHitPosition(GetBoardCellWorldPosition(ability.Positions[0]), hammeredSlot);

                    // On the last column the hammer is flipped.
                    if (ability.Positions[0].x == WIDTH - 1) {
                        hammerEffect.FlipHammer();
                    }

                    Sequence hammerSequence = hammerEffect.GetEffect(isLeft, out duration);
                    sequence.Append(hammerSequence);

                    // Sequences on Android may call InsertCallback tweens twice, so the callback is guarded manually
                    bool hammerCallbackExecuted = false;
                    sequence.InsertCallback(2f * 0.95f, () => {
                        if (!hammerCallbackExecuted) {
                            hammerCallbackExecuted = true;
                            callback();
                        }
                        else {
                            Debug.Log("Hammer callback already executed, bloody dotween!");
                        }
                    });
                    sequence.InsertCallback(2.2f, () => {
                        usesLeft = player.Control.Model.BoardAbilities[ability.Type];
                        var helperState = (usesLeft == 0) ? HelperButtonState.Disabled : HelperButtonState.Active;
                        player.SetHelperState(BoardAbilityType.Hammer, helperState, usesLeft);
                    });
                    break;

                case BoardAbilityType.Teleport:
                    Debug.LogFormat("Teleport activated at {0}, {1}, {2}, {3}", ability.Positions[0].x, ability.Positions[0].y, ability.Positions[1].x, ability.Positions[1].y);
                    TeleportEffect teleportEffect = PrefabManager.InstantiatePrefab<TeleportEffect>(PrefabTypes.Abilities.TeleportEffect);
                    teleportEffect.transform.SetParent(this.transform);
                    teleportEffect.SetTargetSlots(GetSlotView(ability.Positions[0]), GetSlotView(ability.Positions[1]));
                    
                    Sequence teleportSequence = teleportEffect.GetEffect(isLeft, out duration);
                    sequence.Append(teleportSequence);

                    // Second half of the teleport callback
                    // Sequences on Android may call InsertCallback tweens twice, so the callback is guarded manually
                    bool teleportCallbackExecuted = false;
                    sequence.InsertCallback(2f * 0.55f, () => {
                        if (!teleportCallbackExecuted) {
                            teleportCallbackExecuted = true;
                            callback();
                        }
                        else {
                            Debug.Log("Teleport callback already executed, bloody dotween!");
                        }
                    });
                    sequence.InsertCallback(2.2f, () => {
                        usesLeft = player.Control.Model.BoardAbilities[ability.Type];
                        var helperState = (usesLeft == 0) ? HelperButtonState.Disabled : HelperButtonState.Active;
                        player.SetHelperState(BoardAbilityType.Teleport, helperState, usesLeft);
                    });
                    break;
            }
            
            
        }

        /// <summary>
        /// Brightens only if an activation darkened the board; otherwise the callback runs at once.
        /// </summary>
        public void EndMove(PlayerUI player, PlayerUI opponent, TweenCallback callback) {
            if (isDarken) {
                Tween sequence = BrightenBoard(player, opponent);
                sequence.OnComplete(() => {
                    callback();
                });
            }
            else {
                callback();
            }
        }

        /// <summary>
        /// Current pass models, read by delayed tween callbacks and set back to null when the pass
        /// ends.
        /// </summary>
        public DestroyViewModel destroyModel;
        public RefillViewModel refillModel;
        private float timeStartedDestroy;
        private int movesLeft;

		public AbilityGenericEffect abilityEffect;

		public event UnityAction displayedExtraMove;
        public event UnityAction moveAttemptedOnOpponentTurn;

		/// <summary>
		/// When true, DisplayExtraMove shows nothing and reports zero delay.
		/// </summary>
		public bool supressExtraMoveEffect;
	    /// <summary>
	    /// Side and time of the last extra-move display, used to shorten repeats within 5 seconds.
	    /// </summary>
	    private float lastExtraMoveTime;
	    private bool lastExtraMoveIsLeft;

	    /// <summary>
	    /// Multi-touch path used during TapTime: a tapped world point is mapped to a cell and sent
	    /// through the piece's normal click handling.
	    /// </summary>
	    private void OnBoardTapped(Vector3 worldPosition) {
			var pos = GetBoardCellCoordinates(worldPosition);
			if (ValidatePosition(pos)) {
				var slot = GetSlotView(pos);
				if (slot != null) {
					var drag = slot.GetComponent<SlotDrag>();
					if (drag != null) {
						drag.Click();
					}
				}
			}
		}

		/// <summary>
		/// Replays an opponent swap with the pointer hand. Earlier hand tweens are killed. The hand
		/// glides to the source cell, or appears there if hidden. It then waits, plays the swap
		/// sound, squeezes the source piece at 0.6 seconds, moves to the target and fades out. Fast
		/// mode divides most timings by the configured multiplier, but the 0.2 second pause stays
		/// fixed.
		/// </summary>
		private Tween ShowOpponentHand(Point p1, Point p2, bool fastMode) {
		    float multiplier = fastMode ? Configurations.general.fastHandMultiplier : 1f;
            
            var sequence = DOTween.Sequence();

		    // Half a cell below the cell centre, scaled by the board background scale.
		    var slotOffset = new Vector3(0, -0.5f, 0) * GameBuilder.BackgroundUnder.Scale.y;
            var sourceSlotPosition = GetBoardCellWorldPosition(p1) + slotOffset;
		    var nextTargetSlotPosition = GetBoardCellWorldPosition(p2) + slotOffset;

		    DOTween.Kill(opponentHand);
		    if (opponentHand.gameObject.activeSelf) {
		        sequence.Append(opponentHand.transform.DOMove(sourceSlotPosition, 0.2f / multiplier));
		    }
            else {
		        opponentHand.transform.position = sourceSlotPosition;
                sequence.AppendCallback(() => {
                    opponentHand.gameObject.SetActive(true);
                });
		    }

            sequence.Insert(0, opponentHand.Show(HAND_FADE_OUT_DURATION / multiplier));
		                
		    sequence.AppendInterval(0.4f / multiplier);
            sequence.AppendCallback(() => {
                services.SoundsManager.PlaySound(services.SFX.SFX_SWAP_PIECES, 0f, 0.9f);
            });

            var targetSlotDuration = 0.2f / multiplier;
		    sequence.InsertCallback(0.6f / multiplier, () => {
				GetSlotView(p1).Squeeze();
			});
		    sequence.Append(opponentHand.transform.DOMove(nextTargetSlotPosition, targetSlotDuration));
			sequence.AppendInterval(0.2f);

            sequence.Append(opponentHand.Hide(0.25f));
            sequence.AppendCallback(() => {
                opponentHand.gameObject.SetActive(false);
            });
                       
		    return sequence;
		}

		/// <summary>
		/// Mask size 1.5 for ExplodeSpecials, else 2. The last flag is true only for special
		/// abilities other than TapTime, so board abilities, which pass no ability, get false.
		/// </summary>
		private Tween DarkenBoard(PlayerUI player, SpecialAbility ability = null, Transform boardAbilityBtn = null) {
		    float darkenMaskSize = 2f;
			if (ability != null && ability.Type == SpecialAbilityType.ExplodeSpecials) {
				darkenMaskSize = 1.5f;
			}
		    
		    return darkness.Darken(darknessDuration, isLeft, darkenMaskSize, boardAbilityBtn, ability != null && ability.Type != SpecialAbilityType.TapTime);
		}

		/// <summary>
		/// Fades the darkness and destroys aboveDarkness if it is set.
		/// </summary>
		private Tween BrightenBoard(PlayerUI player, PlayerUI opponent) {
            Sequence sequence = DOTween.Sequence();
            
            sequence.Append(darkness.Fade(darknessDuration, isLeft));
            sequence.AppendCallback(() => {
                if (aboveDarkness != null) {
                    UnityEngine.Object.Destroy(aboveDarkness.gameObject);
                    aboveDarkness = null;
                }
            });

		    return sequence;
		}

        /// <summary>
        /// Builds the animation for a destructive ability. It creates the effect, fills it with the
        /// pieces behind the engine's affected points, and gets the effect's sequence with its
        /// impact time. At that time CrossAttack adds row and column explosions, and flash or shake
        /// follow the effect's flags. BlazingBoard reuses the effect from activation. Other
        /// abilities return null with time 0.
        /// </summary>
        private Tween ShowOnDestroyAbilityEffect(ComboModel combo, out float time) {
            time = 0f;
            AbilityDestructiveEffect destructiveEffect = GetAbilityDestructiveEffect(combo.specialAbilityType);
            if (destructiveEffect != null) {

                if (combo.specialAbilityType == SpecialAbilityType.Magic) {
                    destructiveEffect.GetComponent<MagicEffect>().slotColor = GetSlotView(combo.origin).Slot.color;
                }
                if (combo.specialAbilityType == SpecialAbilityType.UFOBeam || combo.specialAbilityType == SpecialAbilityType.BalloonBlast) {
                    List<SlotView> slots = new List<SlotView>();

                    foreach (Point point in combo.positions) {
                        slots.Add(GetSlotView(point));
                    }

                    if (combo.specialAbilityType == SpecialAbilityType.UFOBeam) {
                        ((UFOBeamEffect)destructiveEffect).slots = slots;
                    }
                    else {
                        ((BalloonBlastEffect)destructiveEffect).slots = slots;
                    }
                }
                if (combo.specialAbilityType == SpecialAbilityType.Infection) {
                    InfectionEffect infectionEffect = destructiveEffect.GetComponent<InfectionEffect>();

                    // The player's ability is cast to the type that matches the combo, so the two
                    // must agree.
                    var infection = (Match3Engine.SpecialAbilities.Infection) destroyModel.player.Control.ability;

                    foreach (var infectionData in infection.sourceCellToInfected) {
                        SlotView sourceSlot = GetSlotView(infectionData.Key);
                        infectionEffect.sourceToTargetInfections[sourceSlot] = new List<SlotView>();

                        foreach (var infectionTargetPosition in infectionData.Value) {
                            SlotView target = GetSlotView(infectionTargetPosition);
                            infectionEffect.sourceToTargetInfections[sourceSlot].Add(target);
                        }
                    }

                    foreach (var infectionTargetPosition in infection.allInfected) {
                        SlotView infectedSlot = GetSlotView(infectionTargetPosition);
                        infectionEffect.infectedSlots.Add(infectedSlot);
                    }
                }
                
                if (combo.specialAbilityType == SpecialAbilityType.Lightsabers) {
                    var destroyEffect = destructiveEffect.GetComponent<LightsabersEffect>();
                    
                    var destroy = (Match3Engine.SpecialAbilities.Lightsabers) destroyModel.player.Control.ability;

                    foreach (var allToDestroyPosition in destroy.allToDestroy) {
                        destroyEffect.allToDestroy.Add(GetSlotView(allToDestroyPosition));
                    }
                    
                    foreach (var sourcePair in destroy.sourcePairs) {
                        destroyEffect.sourcePairs.Add(new List<SlotView>(){GetSlotView(sourcePair[0]), GetSlotView(sourcePair[1])});
                    }
                }
                
                if (combo.specialAbilityType == SpecialAbilityType.AllAboard) {
                    var allAboardEffect = destructiveEffect.GetComponent<AllAboardEffect>();
                    var allAboardAbility = (Match3Engine.SpecialAbilities.AllAboard) destroyModel.player.Control.ability;

                    var slots = new List<SlotView>();
                    foreach(Point point in combo.positions) {
                        slots.Add(GetSlotView(point));
                    }
                    allAboardEffect.slots = slots;

                    foreach(KeyValuePair<Point, List<Point>> sourceCell in allAboardAbility.sourceToDestroyed) {
                        List<SlotView> destroyedSlots = new List<SlotView>();
                        foreach(Point destroyedPoint in sourceCell.Value) {
                            destroyedSlots.Add(GetSlotView(destroyedPoint));
                        }

                        allAboardEffect.sourceToDestroyed.Add(GetSlotView(sourceCell.Key), destroyedSlots);
                    }

                    foreach(KeyValuePair<Point, SlotStatusType> direction in allAboardAbility.directions) {
                        allAboardEffect.directions.Add(GetSlotView(direction.Key), direction.Value);
                    }
                }

                if (combo.specialAbilityType == SpecialAbilityType.RainbowExplosion) {
                    var rainbowEffect = destructiveEffect.GetComponent<RainbowExplosionEffect>();
                    var rainbowAbility = (Match3Engine.SpecialAbilities.RainbowExplosion) destroyModel.player.Control.ability;

                    foreach (var infectionData in rainbowAbility.sourceCellToExploded) {
                        SlotView sourceSlot = GetSlotView(infectionData.Key);
                        rainbowEffect.sourceToTargetExploded[sourceSlot] = new List<SlotView>();
                        rainbowEffect.sourceToBoardPosition[sourceSlot] = GetBoardCellWorldPosition(infectionData.Key);

                        foreach (var infectionTargetPosition in infectionData.Value) {
                            SlotView target = GetSlotView(infectionTargetPosition);
                            rainbowEffect.sourceToTargetExploded[sourceSlot].Add(target);
                        }
                    }
                }

                if (combo.specialAbilityType == SpecialAbilityType.ReplayExplosions) {
                    var replayEffect = destructiveEffect.GetComponent<ReplayExplosionsEffect>();
                    var replayAbility = (Match3Engine.SpecialAbilities.ReplayExplosions) destroyModel.player.Control.ability;
                    replayEffect.explodedMoves = new List<SlotView>();
                    Debug.LogWarning("list size " + replayAbility.explodedMoves.Count());
                    foreach (var move in replayAbility.explodedMoves) {
                        foreach (Point slotPoint in move) {
                            replayEffect.explodedMoves.Add(GetSlotView(slotPoint));
                        }

                        // Adding null to explodedMoves so effect can delimit the moves
                        replayEffect.explodedMoves.Add(null);
                    }
                }

                // Effects receive world positions for every point in the combo; time comes back as
                // the moment of impact.
                Vector3[] positions = combo.positions.Select(point => GetBoardCellWorldPosition(point)).ToArray();
                Sequence effect = destructiveEffect.GetEffect(positions, destroyModel.player.isLeft, out time);
                
                if (combo.specialAbilityType == SpecialAbilityType.CrossAttack) {
                    effect.InsertCallback(time, () => { 
                        this.AddExplosion(new Point(combo.origin.x, 3), PrefabTypes.Effects.ColumnEffect);
                        this.AddExplosion(new Point(3, combo.origin.y), PrefabTypes.Effects.RowEffect);
                    });
                }
                
                if (destructiveEffect.isFlash) {
                    effect.InsertCallback(time, () => {
                        flash.Animate();
                    });
                }
                
                if (destructiveEffect.isShake) {
                    effect.InsertCallback(time, () => {
                        this.ShakeCamera();
                    });    
                }
                
                return effect;
            }

            if (combo.specialAbilityType == SpecialAbilityType.BlazingBoard) {
                BlazingBoardEffect blazingBoardEffect = this.abilityEffect.GetComponent<BlazingBoardEffect>();
                return blazingBoardEffect.GetEffect(this, combo, out time);
            }

            return null;
        }

        /// <summary>
        /// Builds the animation for a converting ability. CrazyClovers and DoctorColor pass in the
        /// engine's source-to-target data, and DoctorColor keeps the score tab open until 3 seconds
        /// after the effect is done. JeevesBot rotation groups go to the cached effect. Every
        /// conversion becomes a target model plus world position.
        /// </summary>
        private Tween ShowOnConvertAbilityEffect(ConversionModel conversionModel) {
            float time = 0f;
            AbilityConversionEffect conversionEffect = GetAbilityConversionEffect(conversionModel.abilityType);
            if (conversionEffect != null) {
				if (conversionModel.abilityType == SpecialAbilityType.CrazyClovers) {
					CrazyCloversEffect crazyCloversEffect = conversionEffect.GetComponent<CrazyCloversEffect>();

					var crazyClovers = (Match3Engine.SpecialAbilities.CrazyClovers) AppManager.Instance.activeGame.game.Logic.CurrentPlayer.ability;

					foreach (var colorData in crazyClovers.sourceCellToColored) {
						SlotView sourceSlot = GetSlotView(colorData.Key);
						crazyCloversEffect.sourceToTargetColored[sourceSlot] = new List<SlotView>();

						foreach (var coloredPosition in colorData.Value) {
							SlotView target = GetSlotView(coloredPosition);
							crazyCloversEffect.sourceToTargetColored[sourceSlot].Add(target);
							var convertModel = conversionModel.conversions.FirstOrDefault(c => c.position == coloredPosition);
							crazyCloversEffect.targetToConvertEffectModel[target] = new ConvertEffectModel(convertModel.target, GetBoardCellWorldPosition(convertModel.position));
						}
					}
				}
				if (conversionModel.abilityType == SpecialAbilityType.DoctorColor) {
				    PlayerControl currentPlayer = AppManager.Instance.activeGame.game.Logic.CurrentPlayer;
					
					DoctorColorEffect doctorColorEffect = conversionEffect.GetComponent<DoctorColorEffect>();
					var doctorColor = (Match3Engine.SpecialAbilities.DoctorColor) currentPlayer.ability;
					
					doctorColorEffect.slotsToConvert = doctorColor.convertPositions.Select(p => GetSlotView(p)).ToList();
					doctorColorEffect.sourceColor = doctorColor.sourceColor;
					doctorColorEffect.targetColor = doctorColor.targetColor;
				    doctorColorEffect.isLast = doctorColor.isLast;

				    PlayerUI currPlayerUI = GameUI.Players.First(p => p.Control.Index == currentPlayer.Index);
				    currPlayerUI.SetScoreTabManualClose();
				    
				    doctorColorEffect.onDone = () => {
				        DOVirtual.DelayedCall(3f, currPlayerUI.SetScoreTabAutoClose).SetTarget(transform);
				    };
                }
                if (conversionModel.abilityType == SpecialAbilityType.JeevesBot) {
                    var jeevesBot = (Match3Engine.SpecialAbilities.JeevesBot) AppManager.Instance.activeGame.game.Logic.CurrentPlayer.ability;

                    JeevesBotEffect jeevesBotEffect = conversionEffect.GetComponent<JeevesBotEffect>();
					
                    jeevesBotEffect.isLast = jeevesBot.isLast;

                    jeevesEffect.rotationGroups = new List<JeevesBotViewRotationGroup>();
                    foreach (var rotationGroup in jeevesBot.rotationGroups) {
                        var viewRotationGroup = new JeevesBotViewRotationGroup();
                        foreach (var position in rotationGroup.positions) {
                            viewRotationGroup.slots.Add(GetSlotView(position));
                        }
                        viewRotationGroup.clockwise = rotationGroup.clockwise;

                        jeevesEffect.rotationGroups.Add(viewRotationGroup);
                    }
                }

		        List<ConvertEffectModel> convertEffectModels = new List<ConvertEffectModel>();
				foreach (ConvertSlotModel conversion in conversionModel.conversions) {
					convertEffectModels.Add(new ConvertEffectModel(conversion.target, GetBoardCellWorldPosition(conversion.position)));
				}
                return conversionEffect.GetEffect(convertEffectModels.ToArray(), isLeft, out time);
            }

            return null;
        }

        /// <summary>
        /// Only conversions from an activated ability get an animation; others return an empty
        /// sequence.
        /// </summary>
        public Sequence Convert(ConversionModel conversionModel) {
            Sequence sequence = DOTween.Sequence();
            if (conversionModel.origin == ConversionOrigin.AbilityActivated) {
                sequence.Append(ShowOnConvertAbilityEffect(conversionModel));
            }
            return sequence;
        }

        /// <summary>
        /// Only Five combos on the four listed board models get a pre-destruction delay; every
        /// other case returns 0.
        /// </summary>
        private float PreDestroySingleDelay(ComboModel combo, Point position) {
	        float delay = 0f;

            if (combo.type == ComboType.Five) {
	            switch (boardConfig.GetBoardModelName()) {
                    case BoardModelName.HalfDiamond:
	                    delay = 0.8f;
	                    break;
                    case BoardModelName.Diamond:
                        delay = 1.3f;
                        break;
                    case BoardModelName.RainbowTalk:
                        delay = 1.5f;
                        break;
                    case BoardModelName.Trophy:
                        delay = 0.9f;
                        break;
                }
	            
            }

	        return delay;
        }

        /// <summary>
        /// Creates the effect prefab at the cell's world position under the board, scaled
        /// uniformly.
        /// </summary>
        public void AddExplosion(Point target, PrefabTypes.Effects explosionType, float scale = 1f) {
            var position = GetBoardCellWorldPosition(target);
            var lightning = PrefabManager.GetPrefab(explosionType, 3f);
            lightning.transform.SetParent(transform);
            lightning.transform.position = position;
            lightning.transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Creates a new effect on each call for listed types and places it at world height
        /// abilityEffectY; unlisted types return null.
        /// </summary>
        private AbilityDestructiveEffect GetAbilityDestructiveEffect(SpecialAbilityType abilityType) {
            AbilityDestructiveEffect abilityDestructiveEffect = null;

            switch (abilityType) {
                case SpecialAbilityType.CrossAttack:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<CrossAttackEffect>(PrefabTypes.Abilities.CrossAttackEffect);
                    break;

                case SpecialAbilityType.SpecialDelivery:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<SpecialDeliveryEffect>(PrefabTypes.Abilities.SpecialDeliveryEffect);
                    break;

                case SpecialAbilityType.SmallBoom:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<SmallBoomEffect>(PrefabTypes.Abilities.SmallBoomEffect);
                    break;

                case SpecialAbilityType.Magic:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<MagicEffect>(PrefabTypes.Abilities.MagicEffect);
                    break;

                case SpecialAbilityType.ExplodeSpecials:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<DestroySpecialsEffect>(PrefabTypes.Abilities.DestroySpecialsEffect);
                    break;


                case SpecialAbilityType.RubberDucky:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<RubberDuckyEffect>(PrefabTypes.Abilities.RubberDuckyEffect);
                    break;

                case SpecialAbilityType.B52Bomber:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<B52BomberEffect>(PrefabTypes.Abilities.B52BomberEffect);
                    break;

                case SpecialAbilityType.UFOBeam:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<UFOBeamEffect>(PrefabTypes.Abilities.UFOBeamEffect);
                    break;


                case SpecialAbilityType.BalloonBlast:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<BalloonBlastEffect>(PrefabTypes.Abilities.BalloonBlastEffect);
                    break;
                case SpecialAbilityType.Infection:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<InfectionEffect>(PrefabTypes.Abilities.InfectionEffect);
                    break;
                case SpecialAbilityType.Lightsabers:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<LightsabersEffect>(PrefabTypes.Abilities.LightsabersEffect);
                    break;
                case SpecialAbilityType.AllAboard:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<AllAboardEffect>(PrefabTypes.Abilities.AllAboardEffect);
                    break;
                case SpecialAbilityType.RainbowExplosion:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<RainbowExplosionEffect>(PrefabTypes.Abilities.RainbowExplosionEffect);
                    break;
                case SpecialAbilityType.ReplayExplosions:
                    abilityDestructiveEffect = PrefabManager.InstantiatePrefab<ReplayExplosionsEffect>(PrefabTypes.Abilities.ReplayExplosionsEffect);
                    break;
            }

            if (abilityDestructiveEffect != null) {
                abilityDestructiveEffect.transform.SetParent(transform);
				abilityDestructiveEffect.transform.position = Vector3.up * abilityEffectY;
            }


            return abilityDestructiveEffect;
        }

        /// <summary>
        /// DoctorColor and JeevesBot return their cached instance once it exists, without placing
        /// it again; other types create a new one each call.
        /// </summary>
        private AbilityConversionEffect GetAbilityConversionEffect(SpecialAbilityType abilityType) {
            AbilityConversionEffect abilityConversionEffect = null;

            switch (abilityType) {
                case SpecialAbilityType.CreateSpecials:
                    abilityConversionEffect = PrefabManager.InstantiatePrefab<CreateSpecialsEffect>(PrefabTypes.Abilities.CreateSpecialsEffect);
                    break;
                case SpecialAbilityType.Painter:
					abilityConversionEffect = PrefabManager.InstantiatePrefab<PainterEffect>(PrefabTypes.Abilities.PainterEffect);
                    break;
				case SpecialAbilityType.DoctorColor:
					if (doctorColorEffect != null) {
						return doctorColorEffect;
					}
					abilityConversionEffect = doctorColorEffect = PrefabManager.InstantiatePrefab<DoctorColorEffect>(PrefabTypes.Abilities.DoctorColorEffect);
				    break;
				case SpecialAbilityType.CrazyClovers:
					abilityConversionEffect = PrefabManager.InstantiatePrefab<CrazyCloversEffect>(PrefabTypes.Abilities.CrazyCloversEffect);
				    break;
				    
				case SpecialAbilityType.JeevesBot:
                    Debug.LogWarning("GetAbilityConversionEffect");
				    if (jeevesEffect != null) {
				        return jeevesEffect;
				    }
                    abilityConversionEffect = jeevesEffect = PrefabManager.InstantiatePrefab<JeevesBotEffect>(PrefabTypes.Abilities.JeevesBotEffect);
				    break;
            }

            if (abilityConversionEffect != null) {
                abilityConversionEffect.transform.SetParent(transform);
                abilityConversionEffect.transform.position = Vector3.up * abilityEffectY;
            }

            return abilityConversionEffect;
        }

        /// <summary>
        /// Converts every piece to the player's slot type in spiral order, 0.025 seconds apart.
        /// Points outside the grid are skipped without advancing the stagger, so a 7x7 board
        /// finishes its last callback at 48 x 0.025 = 1.2 seconds.
        /// </summary>
        public Tween ConvertAllToColor(PlayerClientControl player, bool isLeft) {
            Sequence convertSequence = DOTween.Sequence();

            SlotModel targetSlotType = new SlotModel(player.SlotType);

	        var spiralPositions = utils.Helpers.TraverseSpiral(WIDTH, HEIGHT, isLeft);
            
	        var order = 0;
	        for (int i = 0; i < spiralPositions.Count; i++) {
		        var delay = order * 0.025f;

		        var point = spiralPositions[i];
                if (point.x >= 0 && point.x < WIDTH && point.y >= 0 && point.y < HEIGHT) {
                    var slotView = GetSlotView(point.x, point.y);
                    convertSequence.InsertCallback(delay, () => {

                        slotView.SetSlot(targetSlotType, SlotConversionAnimationType.Spin, this);
                        
                        slotView.SetPlayer(true);

                        slotView.PostDestroyEffect();

                    });
                    order++;
                }
            }

            return convertSequence;
        }

        /// <summary>
        /// Moves every piece max(WIDTH, HEIGHT) + 1 rows beyond its cell on the side pieces fall
        /// from. On a 7x7 board with gravity down, a row-2 piece starts at row -6.
        /// </summary>
        public void RaiseAllGems() {
            foreach (GameObject item in items) {
                SlotView slotView = item.GetComponent<SlotView>();
                Vector3 position = GetBoardCellWorldPosition(slotView.x, slotView.y + (-Mathf.Max(WIDTH, HEIGHT) - 1) * ((gravity == Gravity.Down) ? 1 : -1));
                item.transform.position = position;
            }
        }

        /// <summary>
        /// Targets each piece at its own cell and drops every column, the counterpart of
        /// RaiseAllGems.
        /// </summary>
        public void DropAllGems() {

            foreach (GameObject item in items) {
                SlotView slotView = item.GetComponent<SlotView>();
                SlotFall slotFall = item.GetComponent<SlotFall>();
                Vector3 targetPosition = this.GetBoardCellWorldPosition(slotView.x, slotView.y);
                slotFall.SetTarget(targetPosition.y);
            }

            for (int i = 0; i < WIDTH; i++) {
                FallColumn(i);
            }
        }

        /// <summary>
        /// The right character enters 0.75 seconds after the left one.
        /// </summary>
        public void EnterCharacters() {
            playerLeft.EnterScreen(0.0f);
            playerRight.EnterScreen(0.75f);
        }

	    /// <summary>
	    /// Re-tints the board for the new turn column by column, starting from the side of the
	    /// player taking over. Left begins at column 0, otherwise at column WIDTH-1. Each column
	    /// starts 0.08 seconds after the previous, so a 7-wide board reaches its last column at
	    /// 0.48. Each piece squeezes at once and changes tint 0.25 seconds later, while the
	    /// saturation tween runs from time 0.
	    /// </summary>
	    public Sequence SwitchPlayers(bool isLeft) {
		    this.isLeft = isLeft;

		    var groups = new List<List<Point>>();

		    List<Point> slots;
			int mult;
			int xofset;
		    if (isLeft) {
			    mult = 0;
			    xofset = 1;
		    } else {
			    mult = WIDTH - 1;
			    xofset = -1;
		    }
			for (var x = 0; x < WIDTH; x++) {
				slots = new List<Point>();
				for (var y = 0; y < HEIGHT; y++) {
					slots.Add(new Point(mult + xofset * x, y));
				}
				groups.Add(slots);
			}

			var sequence = DOTween.Sequence();
			float stagger = 0.08f;
			var duration = 0.5f;
		    float time = 0f;
		    services.SoundsManager.PlaySound(services.SFX.SFX_SWITCH_TURN, 0f, 0.9f);
		    foreach (var group in groups) {
				float delay = stagger * time;
				foreach (var position in group) {
					SlotView slot = GetSlotView(position);
					var switchSequence = DOTween.Sequence();
					switchSequence.InsertCallback(0f, () => {
						slot.Squeeze();
					});

					switchSequence.InsertCallback(duration/2f, () => {
						slot.SetPlayer(isLeft);
					});

					sequence.Insert(delay, switchSequence);
				}

				time++;
			}

		    sequence.Insert(0f, SetBoardSaturation(isLeft));
			
			return sequence;
		}

	    /// <summary>
	    /// Full saturation for the left side's turn, half otherwise, over 0.25 seconds.
	    /// </summary>
	    public Tween SetBoardSaturation(bool isLeft) {
		    return gemsMaterial.DOFloat(isLeft ? 1f : 0.5f,"_Sat",.25f);
	    }

       

		/// <summary>
		/// Removes every subscriber from the board's events so nothing responds after the game
		/// stops; the plain Action hooks are kept.
		/// </summary>
		public void HaltBoard() {
			playerClicked = null;
			playerSwapped = null;
			swapped = null;
			onAnimationStopped = null;
			destroyedComplete = null;
			destroyedAndRefilled = null;
			displayedExtraMove = null;
            moveAttemptedOnOpponentTurn = null;
		}
		
		/// <summary>
		/// Kill(true) completes the hint before killing it, and the hand is hidden over 0.2
		/// seconds.
		/// </summary>
		public void ClearHintTween() {
			if (hintSequence != null) {
				hintHand.Hide(0.2f);
				hintSequence.Kill(true);
				hintSequence = null;
			}
		}

		/// <summary>
		/// Concatenates piece descriptions column by column with no separators, with [EMPTY] where
		/// no piece view exists.
		/// </summary>
		public string GetBoardStateStr() {
			var text = new StringBuilder();

			for (var x = 0; x < WIDTH; x++) {
				for (var y = 0; y < HEIGHT; y++) {
					var slot = GetSlotView(x,y);
					if (slot != null) {
						text.Append(GetSlotView(x,y).Slot.ToString());
					} else {
						text.Append("[EMPTY]");  
                    }
				}
			}

			return text.ToString();
		}

	    /// <summary>
	    /// HideCalled keeps Hide from running twice on the same effect.
	    /// </summary>
	    public void HideAbilityEffect() {
            if (abilityEffect != null && !abilityEffect.HideCalled) {
                this.abilityEffect.Hide();
            }
        }
    }

    
}
