/*
 * Drives the prize wheel. Awake collects the tiles, sorted by sibling index, and the pegs, and
 * derives the angle per slot. Start creates a WheelState, which FixedUpdate ticks every physics
 * step before turning the wheel by spinSpeed. Peg colliders switch between solid and trigger, and
 * the public methods set the target tile, convert between tiles and angles, and report completion
 * through onSpinComplete.
 */
namespace view.wheel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DarkTonic.MasterAudio;
    using DG.Tweening;
    using Doozy.Engine.SoundManager;
    using services;
    using UnityEngine;
    using Random = UnityEngine.Random;

    public class WheelEngine : MonoBehaviour
    {
        public float maxWheelSpeed = 1000.0f;
        public float accelerationDuration = 1.2f;
        public Ease accelerationEase = Ease.InSine;
        public float decelerationDuration = 1f;
        public Ease decelerationEase = Ease.OutCirc;
        public float closeupDuration = 0.75f;
        public float rampUpWaitTime = 2.0f;
        [Range(0, 360)] public float slotStopOffset = 6.0f;
        public float fakeAnimationSpeed = 300.0f;

        public Action onSpinComplete;
        public bool isSpinningAllowed;
        /// <summary>
        /// Stays -1 until SetTarget stores an index.
        /// </summary>
        public int prizeTileIndex = -1;
        
        private readonly Vector3           ShowPosition = new Vector3(0f, 0f);
        private WheelState                 state;
        private List<RouletteTile>         allTiles;
        private List<RoulettePeg>          allPegs;
        private float                      anglesPerSlot;
        private float                      spinSpeed;
        private bool                       isStartSpinSoundLooping       = false;
        private bool                       shouldPlayTickSound           = false;
        private Tween                      spinTween;
        private PlaySoundResult            spinLoopSoundResult           = null;
        private PlaySoundResult            spinEndSoundResult            = null;
        private Vector3                    wheelOriginalPosition;
        
        public int SlotCount
        {
            get { return allTiles.Count; }
        }

        public List<RouletteTile> Tiles
        {
            get { return allTiles; }
        }

        public bool IsSpinning
        {
            get { return State.IsSpinning; }
        }

        public float WheelAngle
        {
            get { return Wheel.transform.localRotation.eulerAngles.z; }
        }

        public float SpinSpeed
        {
            get { return spinSpeed; }
            set { spinSpeed = value; }
        }

        public WheelState State { get; set; }
        public GameObject Wheel { get; private set; }
        public WheelPointer Pointer { get; private set; }

        void Awake()
        {
            Wheel               = transform.Find("Container/Wheel").gameObject;
            wheelOriginalPosition = Wheel.transform.localPosition;
            
            allTiles = Wheel.transform.Find("Tiles").GetComponentsInChildren<RouletteTile>().ToList();
            // Ordering by sibling index makes Tiles[i] the tile at slot i, which GetAngleFromTile
            // and GetTileFromAngle depend on.
            allTiles.Sort((t1, t2) => t1.Position - t2.Position);

            allPegs = Wheel.transform.Find("Pegs").GetComponentsInChildren<RoulettePeg>().ToList();

            // Example: 12 tiles give 30 degrees per slot.
            anglesPerSlot = 360f / SlotCount;

            Pointer = transform.Find("Container/Pin/Pointer").GetComponent<WheelPointer>();
        }

        void Start()
        {
            // Runs in Start so the Awake lookups above are finished before the state receives this
            // engine.
            State = WheelState.InitState(this);
        }

        void FixedUpdate()
        {
            State.Update();
            // Pins the wheel back to the position captured in Awake on every step, so only its
            // rotation can change.
            Wheel.transform.localPosition = wheelOriginalPosition;
            if (spinSpeed > 0)
            {
                // Turns toward negative z. At spinSpeed 1000 and a 0.02 second fixed step, the
                // wheel turns 20 degrees per step.
                Wheel.transform.localRotation *= Quaternion.Euler(Vector3.back * spinSpeed * Time.fixedDeltaTime);
            }
        }


        public void Init()
        {
            // Resets the world rotation, not the local one, before the pointer and the tiles
            // return to their defaults.
            Wheel.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            Pointer.Init();
            foreach (var tile in Tiles)
            {
                tile.SetToDefault();
            }
        }

        public void StartSpin()
        {
            SetPegColliders(true);
            isSpinningAllowed = true;
        }

        public void SetTarget(int selectedIndex)
        {
            prizeTileIndex = selectedIndex;
        }

        public float GetAngleFromTile(int slot)
        {
            // Example: slot 3 at 30 degrees per slot gives 90 degrees.
            return anglesPerSlot * slot;
        }

        public int GetTileFromAngle(float angle)
        {
            angle = utils.Helpers.FormatAngle(angle);
            // Example: 95 degrees at 30 degrees per slot is 3.17, which floors to tile 3.
            return Mathf.FloorToInt(angle / anglesPerSlot);
        }

        public void ToggleColliders(bool toggle)
        {
            SetPegColliders(toggle);
            if (toggle) Pointer.EnableMotor();
            else Pointer.DisableMotor();
        }

        public void ToggleFakeAnimation(bool toggle)
        {
            // Returns early so a repeated call doesn't toggle the colliders and the motor again.
            if (toggle == Pointer.isFakeAnimation) return;
            // Fake hits replace physical ones, so the pegs become triggers and the motor stops
            // while the fake hits play.
            ToggleColliders(!toggle);

            if (toggle) Pointer.StartFakeHitAnimation();
            else Pointer.StopFakeHitAnimation();
        }

        public void ResetToIdleState()
        {
            // State is only created in Start, so it can still be null here.
            if (State != null) State.Reset();
        }

        public void SpinComplete()
        {
            if (onSpinComplete != null) onSpinComplete();
        }

        private void SetPegColliders(bool toggle)
        {
            foreach (var collider in  Wheel.GetComponentsInChildren<CircleCollider2D>())
            {
                // Pegs are solid when toggle is true. When it is false they become triggers, which
                // report overlaps without physical contact.
                collider.isTrigger = !toggle;
            }
        }
    }
}
