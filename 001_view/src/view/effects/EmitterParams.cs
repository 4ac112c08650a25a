/*
 * Holds the settings and callbacks for a particle emitter, with helpers that pick random values
 * from its min/max ranges.
 */
using System;
using UnityEngine;

namespace view.effects {
  public class EmitterParams {
    public bool enableSpinning = true;
    public Action startSingle;
    public Action completeSingle;
    public Action particleReachedTarget;
    public Action firstParticleReachedTarget;
    public Action startFlyingToTarget;
    public Action complete;
    public Transform particleContainer;
    public float minHoverDelay;

    public float lifetime = .5f;
    public float minDuration = .5f;
    public float maxDuration = .9f;
    public float minStartSize = 1;
    public float maxStartSize = 1;
    public float minMidSize = 1;
    public float maxMidSize = 1;
    public float maxHoverDelay = .1f;
    public float minEndSize = 1;
    public float maxEndSize = 1;
    public float minRotation;

    public float speedUpFactor = 1;
    public float maxRotation = 360;
    public float fadeInDuration = .1f;
    public float fadeOutDuration = .1f;
    public float extraEndDuration = .5f;
    public float spread = .2f;
    public float amount = 10;
    public bool pool = true;
    public bool showTrail = true;
    public bool curvePathToTarget;

    /// <summary>
    /// Random.Range on floats includes both ends, so the default spread of 0.2 gives an offset
    /// between -0.2 and 0.2.
    /// </summary>
    public float GetRandomSpread () {
      return UnityEngine.Random.Range(-spread, spread);
    }

    /// <summary>
    /// With the defaults, this gives a duration between 0.5 and 0.9 seconds.
    /// </summary>
    public float GetRandomDuration () {
      return UnityEngine.Random.Range(minDuration, maxDuration);
    }

    public float GetRandomStartSize () {
      return UnityEngine.Random.Range(minStartSize, maxStartSize);
    }

    public float GetRandomEndSize () {
      return UnityEngine.Random.Range(minEndSize, maxEndSize);
    }

    /// <summary>
    /// Upper bound on how long an emission can run. With the defaults it is 0.9 + 0.5 + 0.5 = 1.9
    /// seconds.
    /// </summary>
    public float GetMaximumOverallTime () {
      return maxDuration + extraEndDuration + lifetime;
    }
  }
}
