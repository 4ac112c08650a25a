using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dims screen regions with four fading images and can move one transform under the UI/Container
/// child while shown; the highlight's original parent is kept so Show or Hide can return it.
/// </summary>
public class UIOverlay : MonoBehaviour
{
    [System.Flags]
    public enum Mode
    {
        /// <summary>
        /// As flags, combined values such as Top | Bottom (3) turn on both images in Show.
        /// </summary>
        None = 0,
        Top  = 1 << 0,
        Bottom  = 1 << 1,
        Board = 1 << 2,
        /// <summary>
        /// All is 7, so Top | Bottom | Board equals All and takes Show's single full-screen image
        /// path.
        /// </summary>
        All  = Top | Bottom | Board
    }

    Image top;
    Image bottom;
    Image all;
    Image board;

    List<Image> images;

    Transform highlightedObject;
    Transform highlightedContainer;
    Transform highlightedOrigin;

    const string TWEEN_ID = "UIOverlay_show_hide_tween_id";

    void Awake()
    {
        top = transform.Find("UI/Top").GetComponent<Image>();
        bottom = transform.Find("UI/Bottom").GetComponent<Image>();
        all = transform.Find("UI/All").GetComponent<Image>();
        board = transform.Find("Board/Image").GetComponent<Image>();
        
        highlightedContainer = transform.Find("UI/Container");

        // Fades run on all four images, active or not, so inactive ones keep a matching alpha.
        images = new List<Image>
        {
            top,
            bottom,
            all,
            board
        };

        foreach (var img in images)
        {
            img.gameObject.SetActive(false);
            // Alpha starts at zero so the first Show fades in from transparent.
            img.color = new Color(img.color.r, img.color.g, img.color.b, 0);
        }
    }

    public void Show(Mode mode, float alpha = 0.8f, Transform highlighted = null)
    {
        Debug.LogFormat("UIOverlay::Show {0} {1} {2}", mode, alpha, highlighted == null ? "null" : highlighted.name);
        if(mode == Mode.All)
        {
            top.gameObject.SetActive(false);
            bottom.gameObject.SetActive(false);
            board.gameObject.SetActive(false);
            all.gameObject.SetActive(true);
        }
        else
        {
            top.gameObject.SetActive((mode & Mode.Top) != 0);
            bottom.gameObject.SetActive((mode & Mode.Bottom) != 0);
            board.gameObject.SetActive((mode & Mode.Board) != 0);
            all.gameObject.SetActive(false);
        }

        // Returns any earlier highlight to its saved parent before taking a new one, so at most
        // one object is held.
        if (highlightedObject != null)
        {
            highlightedObject.SetParent(highlightedOrigin);
            highlightedObject = highlightedOrigin = null;
        }

        if (highlighted != null)
        {
            highlightedObject = highlighted;
            highlightedOrigin = highlightedObject.parent;
            highlightedObject.SetParent(highlightedContainer);
        }
        
        // Killing by the shared id also drops a running Hide fade, whose completion would
        // otherwise deactivate the images just shown.
        DOTween.Kill(TWEEN_ID);
        foreach (var img in images)
        {
            img.DOFade(alpha, 0.3f).SetId(TWEEN_ID);
        }
    }

    public void Hide()
    {
        Debug.Log("UIOverlay::Hide");
        DOTween.Kill(TWEEN_ID);
        foreach (var img in images)
        {
            // Each completion deactivates its own image; the first one restores the highlight and
            // the rest find it null.
            img.DOFade(0, 0.2f).SetId(TWEEN_ID).OnComplete(
                () =>
                {
                    img.gameObject.SetActive(false);
                    
                    if (highlightedObject != null)
                    {
                        highlightedObject.SetParent(highlightedOrigin);
                        highlightedObject = highlightedOrigin = null;
                    }
                }
            );
        }
    }
}
