/*
 * Drives a Wheel in the scene without a server: it supplies a fixed twelve-slot prize list, counts
 * spins locally, waits a random simulated delay and then stops the wheel on the inspector-chosen
 * targetSlot. When spins run out it starts a 5-second cooldown that grants one spin. Pressing the
 * button while out of spins refills the balance to 5 instead of running a purchase.
 */
using UnityEngine;
using Match3Engine;
using Match3Engine.Data;
using DG.Tweening;
using Match3Engine.Models;

public class WheelTester : MonoBehaviour
{
    /// <summary>
    /// Slot the next spin stops on; it must be 0 to 11 because it indexes slotModels.
    /// </summary>
    public int targetSlot;

    public int spinsBalance = 5;
    private float cooldownStartTime;

    private Wheel wheel;

    /// <summary>
    /// Each index equals the slot's array position, so the same number indexes this array and is
    /// passed to SetTarget.
    /// </summary>
    WheelSlotModel[] slotModels = new WheelSlotModel[]
    {
        new WheelSlotModel {
            index = 0,
            prizeData = new PrizeData {
                prizeType = PrizeType.Booster,
                rarityTier = RarityTier.Diamond
            }
        },
        new WheelSlotModel {
            index = 1,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 50
            },
            coinsEffectTier = 0
        },
        new WheelSlotModel {
            index = 2,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 150
            },
            coinsEffectTier = 1
            
        },
        new WheelSlotModel {
            index = 3,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 80
            },
            coinsEffectTier = 0
        },
        new WheelSlotModel {
            index = 4,
            prizeData = new PrizeData {
                prizeType = PrizeType.Booster,
                rarityTier = RarityTier.Gold
            }
        },
        new WheelSlotModel {
            index = 5,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 100
            },
            coinsEffectTier = 1
        },
        new WheelSlotModel {
            index = 6,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 500
            },
            coinsEffectTier = 2
        },
        new WheelSlotModel {
            index = 7,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 100
            },
            coinsEffectTier = 1
        },
        new WheelSlotModel {
            index = 8,
            prizeData = new PrizeData {
                prizeType = PrizeType.Booster,
                rarityTier = RarityTier.Silver
            }
        },
        new WheelSlotModel {
            index = 9,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 80
            },
            coinsEffectTier = 0
        },
        new WheelSlotModel {
            index = 10,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 150
            },
            coinsEffectTier = 1
            
        },
        new WheelSlotModel {
            index = 11,
            prizeData = new PrizeData {
                prizeType = PrizeType.Coins,
                coinAmount = 50
            },
            coinsEffectTier = 0
        },
    };
    
     private void Start()
    {
        // Needs a scene object named Wheel that carries a Wheel component.
        wheel = GameObject.Find("Wheel").GetComponent<Wheel>();

        wheel.Init(slotModels, new StoreItemData { value = 5, localizedPriceString = "USD 4.44"});

        wheel.SpinButtonPressed += HandleSpinButtonPressed;
        wheel.SpinComplete += HandleSpinComplete;

        wheel.SetState(WheelState.Idle);
    }

    private void HandleSpinButtonPressed(WheelState state)
    {
        switch (state)
        {
            case WheelState.Idle:
                // The local count drops when the spin starts, before the simulated result arrives.
                spinsBalance--;
                wheel.StartSpin();

                // Simulated reply delay: half the time 0.2 to 0.5 s, otherwise 1 to 1.5 s.
                DOVirtual.DelayedCall(Random.value < 0.5f ? Random.Range(0.2f, 0.5f) : Random.Range(1f, 1.5f), () =>
                {
                    // Rarity values 3, 2 and 1 map to CrossAttack, DualRockets and Magic; coin
                    // slots leave rarityTier at the enum default of 0 and map to None.
                    var rarity = (int)slotModels[targetSlot].prizeData.rarityTier;

                    wheel.SetTarget(targetSlot, rarity == 3 ? SpecialAbilityType.CrossAttack :
                                                rarity == 2 ? SpecialAbilityType.DualRockets :
                                                rarity == 1 ? SpecialAbilityType.Magic :
                                                              SpecialAbilityType.None);
                });
            break;
            // There is no purchase flow here; the wheel simply goes back to Idle with a refilled
            // balance.
            case WheelState.OutOfSpins:
                spinsBalance = 5; // testing
                wheel.SetState(WheelState.Idle);
            break;
        }
    }

    private void HandleSpinComplete()
    {
        // After the last spin the wheel goes to OutOfSpins and the cooldown clock starts; starting
        // from 5, the fifth completed spin lands here.
        if (spinsBalance == 0) {
            wheel.SetState(WheelState.OutOfSpins);
            cooldownStartTime = Time.time;
        }
        else {
            wheel.SetState(WheelState.Idle);
        }
    }

    private void Update() 
    {
        // Example: a balance that empties at 20 s grants one spin and returns the wheel to Idle on
        // the first frame after 25 s.
        if (wheel.State == WheelState.OutOfSpins && Time.time - cooldownStartTime > 5f)
        {
            spinsBalance = 1;
            wheel.SetState(WheelState.Idle);
        }
    }
}
