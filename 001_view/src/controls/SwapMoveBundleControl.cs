/*
 * Replays a received swap bundle one swap per Update call through the network control, removing
 * each played swap from the model's list until IsComplete. Play only stores startTime.
 */
using UnityEngine;
using Match3Engine;
using Match3Engine.Data;
using Match3Engine.Models;

using Match3Engine.AI;

namespace controls
{
    public class SwapMoveBundleControl
    {
        private NetworkActionBundleModel model;
        private PlayerNetworkControl playerControl;
        private float startTime;

        public SwapMoveBundleControl(PlayerNetworkControl playerControl, NetworkActionBundleModel model)
        {
            this.playerControl = playerControl;
            this.model = model;
        }

        public void Play()
        {
            startTime = Time.time;
        }

        public void Update()
        {
            if (!IsComplete)
            {
                var swap = model.bundle[0];
                playerControl.TryToPerformSwap(swap.position1, swap.position2);
                UnityEngine.Debug.Log("Playing move " + swap.position1 + "," + swap.position2);

                model.bundle.RemoveAt(0);
            }
        }

        public bool IsComplete {
            // Reads the model's own list, so swaps removed by other code holding the same model
            // also count toward completion.
            get { return model.bundle.Count == 0; }
        }
    }
}
