/*
 * Exercises tweens and an ability effect in a scene: Start moves the child named Test to y 10 over
 * ten seconds, and two seconds later kills every other tween, uncompleted, keeping that one by its
 * id. Each left click runs the found CrazyCloversEffect with an empty conversion list.
 */
using Match3Engine.Data;
using Match3Engine.Models;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using view;
using view.abilities;

public class GenericTests : MonoBehaviour
{
    public SlotView slot;

    public Transform slotImage;

    void Start()
    {
        var obj = transform.Find("Test");
        obj.DOMoveY(10, 10).SetId("test_tween");

        DOVirtual.DelayedCall(2, () =>
        {
            Debug.Log("killing all except test_tween");
            DOTween.KillAll(false, new string[] { "test_tween" });
        });

    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var effect = FindObjectOfType<CrazyCloversEffect>();
            float _;
            effect.GetEffect(new ConvertEffectModel[]{}, true, out _);
        }
    }

}
