/*
 * Puts a gem object's transform and sprite back to defaults when ResetPrefab is called: unit
 * scale, no rotation, white, sorting layer "Gems" at order 0.
 */
using Match3Engine.Data;
using UnityEngine;
using DG.Tweening;
using services;
// using services.Sound;
using utils;
using models;
// using core.models.vo;

namespace view.board
{
    public class NormalGem : MonoBehaviour, IResettable
    {

        void Awake()
        {
            
        }

        public void ResetPrefab()
        {
            transform.localScale = Vector3.one;
            transform.rotation = Quaternion.Euler(Vector3.zero);
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            // Tweens on the renderer are killed before white is set, so a running colour tween
            // can't overwrite it afterwards.
            DOTween.Kill(spriteRenderer);
            spriteRenderer.color = Color.white;
            spriteRenderer.sortingLayerName = "Gems";
            spriteRenderer.sortingOrder = 0;
        }

    }
}
