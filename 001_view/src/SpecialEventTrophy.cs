/*
 * Shows a season trophy image chosen by cup type, with an optional cup-count label, and animates
 * the gain of one cup. CreateTrophy instantiates the prefab and sets CupType, which activates the
 * matching child under Images and remembers its Image. Amount and Animate both use that Image, so
 * CupType must be set first. Setting Amount above zero writes the label; otherwise it darkens the
 * image.
 */
using System;
using DG.Tweening;
using controls;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using utils;
using Object = UnityEngine.Object;

public class SpecialEventTrophy : MonoBehaviour
{

    private string cupType;
    
    /// <summary>
    /// Stays -1 until Amount is set.
    /// </summary>
    private int amount = -1;
    
    private TMP_Text text;
    
    private Image image;
    
    public static SpecialEventTrophy CreateTrophy(string cupType, Transform parent)
    {
        var trophy = PrefabManager.InstantiatePrefab<SpecialEventTrophy>(
            PrefabTypes.MasterLeague.SpecialEventTrophy);
        trophy.transform.SetParent(parent);
        trophy.transform.localScale = Vector3.one;
        trophy.transform.localPosition = Vector3.zero;
        trophy.CupType = cupType;

        return trophy;
    }

    private void Awake()
    {
        text = transform.Find("Label/Text").GetComponent<TMP_Text>();
    }
    
    public string CupType
    {
        get => cupType;

        set
        {
            cupType = value;

            var images = transform.Find("Images");
            // Every child is toggled, so a new cup type hides the previous image. If no child
            // matches, image keeps its previous value, which is null on first use.
            foreach (Transform child in images)
            {
                var active = child.name == cupType;
                
                child.gameObject.SetActive(active);

                if (active)
                {
                    image = child.GetComponent<Image>();
                }
            }
        }
    }

    public int Amount
    {
        get => amount;

        set
        {
            amount = value;
            if (amount > 0)
            {
                Label = $"{amount} Cups";
            }
            else
            {
                // A zero or negative count shows the trophy as a near-black silhouette; Animate
                // later turns it white again.
                image.color = new Color(0.01f, 0.01f, 0.01f, 1);
            }
        }
    }
    
    public string Label
    {
        get => text.text;
    
        set
        {
            text.text = value;
            // Writing a label also activates the label's parent object.
            text.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Pulses the trophy. It shrinks to zero when amount is 0 and to half size otherwise, turns
    /// white, then grows to 0.9 while an additive copy flashes and fades. With a positive amount
    /// the label also swells, and Amount goes up by one at 0.4s, so 3 Cups becomes 4 Cups.
    /// </summary>
    public void Animate()
    {
        // The copy is a child of the image, so it follows the same scale tweens.
        var newTrophy = Object.Instantiate(image.gameObject).GetComponent<Image>();
        newTrophy.transform.SetParent(image.transform);
        newTrophy.transform.localPosition = Vector3.zero;
        newTrophy.transform.localScale = Vector3.one;

        newTrophy.material = Resources.Load<Material>("Prefabs/effects/SimpleAdditive");
        
        newTrophy.color = new Color(1f, 1f, 1f, 0f);

        var normalModifier = amount == 0 ? 0 : 0.5f;

        var seq = DOTween.Sequence();
           
        seq.Insert(0, image.transform.DOScale(normalModifier, 0.3f).SetEase(Ease.InBack));

        seq.InsertCallback(0.3f, () =>
        {
            image.color = Color.white;
        });
        
        seq.Insert(0.3f, image.transform.DOScale(0.9f, 0.3f).SetEase(Ease.OutBack));
        seq.Insert(0.3f,newTrophy.DOFade(1,0.3f));
        
        // The glow fades over 2s when amount is 0 and over 0.9s otherwise.
        seq.Insert(0.6f, newTrophy.DOFade(0,amount == 0 ? 2f : 0.9f).SetEase(Ease.InQuad));

        if (amount > 0)
        {
            seq.Insert(0.3f, text.transform.DOScale(2,0.3f).SetEase(Ease.OutCubic));
            seq.InsertCallback(0.4f, () =>
            {
                Amount++;
            });
            seq.Insert(1.2f, text.transform.DOScale(1,0.3f).SetEase(Ease.OutCubic));
        }
    }
}
