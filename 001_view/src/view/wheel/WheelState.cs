/*
 * Drives one prize-wheel spin as a state machine that runs from idle through ramp-up, spinning and
 * slowdown and then back to idle, with every state reading and writing the shared WheelEngine.
 * Each constructor does its entry work at once. Ramp-up and slowdown start DOTween tweens whose
 * completion callbacks assign Engine.State to the next state. Update is polled each frame and
 * either waits for a flag or watches the wheel angle to decide when to switch. The speed tweens
 * target the engine, so DOTween.Kill(Engine) in idle stops them.
 */
namespace view.wheel
{
    using DG.Tweening;
    using services;
    using UnityEngine;

    public abstract class WheelState
    {
        public WheelState(WheelEngine engine)
        {
            Engine = engine;
        }

        public WheelEngine Engine { get; set; }

        public abstract void      Update();

        /// <summary>
        /// Ramp-up and slowdown also count as spinning; only idle does not.
        /// </summary>
        public bool IsSpinning
        {
            get { return !(this is WheelIdle); }
        }

        /// <summary>
        /// Idle overrides this to do nothing, so resetting while idle does not kill tweens or snap
        /// the wheel again.
        /// </summary>
        public virtual void Reset()
        {
            Engine.State = new WheelIdle(Engine);
        }

        public static WheelState InitState(WheelEngine engine)
        {
            return new WheelIdle(engine);
        }
    }

    class WheelIdle : WheelState
    {
        public WheelIdle(WheelEngine engine) : base(engine)
        {
            Engine.ToggleFakeAnimation(false);
            Engine.SpinSpeed = 0;
            // An index of -1 makes WheelSpinning wait until a prize tile is set, and clearing
            // isSpinningAllowed means a new spin needs the flag set again.
            Engine.prizeTileIndex        = -1;
            Engine.isSpinningAllowed = false;
            DOTween.Kill(Engine);

            Engine.Wheel.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            // Snaps the wheel to the angle of the tile under its current angle, so idle always
            // rests on a tile position.
            int tile = Engine.GetTileFromAngle(Engine.WheelAngle);
            Engine.Wheel.transform.localRotation = Quaternion.Euler(0, 0, Engine.GetAngleFromTile(tile));
            Engine.ToggleColliders(false);
            Engine.Pointer.EnableMotor();
        }

        public override void Update()
        {
            if (Engine.isSpinningAllowed)
            {

                foreach (var tile in Engine.Tiles)
                {
                    tile.SetToDefault();
                }
                Engine.State = new WheelRampup(Engine);
            }
        }

        public override void Reset()
        {
            //Does Nothing
        }
    }

    class WheelRampup : WheelState
    {
        public WheelRampup(WheelEngine engine) : base(engine)
        {
            SoundsManager.PlaySound(SFX.SFX_WHEELSPIN_SPIN_SPINNING,0,0.9f);
            
            Engine.ToggleColliders(true);
            Engine.SpinSpeed = 0;
            // Accelerates from 0 to maxWheelSpeed over accelerationDuration, holds for
            // rampUpWaitTime, then switches to spinning.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(value => { Engine.SpinSpeed = value; }, 0, Engine.maxWheelSpeed,
                                       Engine.accelerationDuration).SetEase(Engine.accelerationEase));
            sequence.AppendInterval(Engine.rampUpWaitTime);
            sequence.OnComplete(() => { Engine.State = new WheelSpinning(Engine); }).SetTarget(Engine);
        }

        public override void Update()
        {
            Engine.ToggleFakeAnimation((Engine.SpinSpeed >= Engine.fakeAnimationSpeed));
            
        }
    }

    class WheelSpinning : WheelState
    {
        private float lastWheelAngle;

        public WheelSpinning(WheelEngine engine) : base(engine)
        {
            lastWheelAngle = Engine.WheelAngle;
        }

        public override void Update()
        {
            // The previous angle is stored before the early return, so the per-frame delta stays
            // current even while waiting for the prize.
            float previousWheelAngle = lastWheelAngle;
            lastWheelAngle = Engine.WheelAngle;
            if (Engine.prizeTileIndex == -1) return;

            float prizeDeccelarationAnglePos = (Engine.GetAngleFromTile(Engine.prizeTileIndex) -
                                                Engine.slotStopOffset);
            
            // Only one wrap is applied, so the angle lands in 0..360 only when the raw value is
            // above -360.
            if (prizeDeccelarationAnglePos < 0) prizeDeccelarationAnglePos += 360;

            float wheelAngle = Engine.WheelAngle;
            
            if (wheelAngle < 0) wheelAngle += 360;

            // This is how far the wheel still has to turn to reach the deceleration point, wrapped
            // into 0..360.
            float diff = prizeDeccelarationAnglePos - wheelAngle;
            if (diff < 0) diff += 360f;

            // The trigger window is twice the last frame's rotation and at least 8 degrees. A 10
            // degree step gives a 20 degree window, firing when diff is below 10 or above 350, so
            // a fast wheel cannot skip past the point between frames.
            float tileAngleRange = Mathf.Max(8.0f, 2f * Mathf.Abs(Mathf.DeltaAngle(previousWheelAngle, Engine.WheelAngle)));
            if (diff < tileAngleRange / 2f || diff > 360 - (tileAngleRange / 2f))
            {
                Debug.Log("Starting slow down at " + wheelAngle + "," + diff + "," + prizeDeccelarationAnglePos);
                Engine.State = new WheelSlowdown(Engine);
            }
        }
    }

    class WheelSlowdown : WheelState
    {
        private bool isStartedSlowingDown = false;

        public WheelSlowdown(WheelEngine engine) : base(engine)
        {
            SoundsManager.PlaySound(SFX.SFX_WHEELSPIN_CROWD_CHEER,0,0.9f);
            // Eases the speed from its current value to 0 on fixed updates, then hands over to the
            // centering tween.
            DOTween.To(value => { Engine.SpinSpeed = value; }, Engine.SpinSpeed, 0, Engine.decelerationDuration)
                   .SetEase(Engine.decelerationEase)
                   .SetUpdate(UpdateType.Fixed)
                   .OnComplete(OnDecelerationComplete)
                   .SetTarget(Engine);
        }

        private void OnDecelerationComplete()
        {
            // The body stays dynamic through the 0.1 s delay. When the rotate tween starts, it is
            // made kinematic with zero angular velocity, so the tween alone sets the final
            // rotation.
            Engine.Wheel.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;

            float prizeTargetAngle = Engine.GetAngleFromTile(Engine.prizeTileIndex);
            // OutBack overshoots the prize angle slightly and then settles on it.
            Engine.Wheel.transform.DOLocalRotate(new Vector3(0, 0, prizeTargetAngle), Engine.closeupDuration)
                  .SetEase(Ease.OutBack)
                  .OnComplete(OnCenterComplete)
                  .SetDelay(0.1f)
                  .OnStart(() =>
                      {
                          Engine.Wheel.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                          Engine.Wheel.GetComponent<Rigidbody2D>().angularVelocity = 0;
                          Engine.SpinSpeed = 0;
                          Engine.ToggleColliders(false);
                          Engine.Pointer.EnableMotor();
                      });
        }

        private void OnCenterComplete()
        {
            // Reset switches to idle first, so prizeTileIndex is already -1 and the engine tweens
            // are killed by the time SpinComplete runs.
            Reset();
            Engine.SpinComplete();
        }

        public override void Update()
        {
            Engine.ToggleFakeAnimation((Engine.SpinSpeed >= Engine.fakeAnimationSpeed));
        }

    }



}
