using Match3Engine.Data;
using UnityEngine;

/// <summary>The chest icons, one child per chest tier (named after it); shows the one of a tier.</summary>
public class ChestImageIcons : MonoBehaviour
{
    public void DisplayChest(ChestTier chestTier)
    {
        var name = chestTier.ToString();
        for (int i = 0; i < transform.childCount; i++)
        {
            var icon = transform.GetChild(i);
            icon.gameObject.SetActive(icon.name == name);
        }
    }
}
