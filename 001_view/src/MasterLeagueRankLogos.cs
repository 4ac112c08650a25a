/*
 * Shows one child logo, chosen by name, from an instantiated rank logo prefab, and can dim or
 * light that logo together with its particles.
 */
using UnityEngine;
using UnityEngine.UI;

public class MasterLeagueRankLogos : MonoBehaviour
{
    Transform activeLogo;
    /// <summary>
    /// Activates only the children whose name equals rankName and keeps the last match as
    /// activeLogo, which TurnLights uses; with no match, activeLogo stays as it was.
    /// </summary>
    public void Init(string rankName)
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            var obj = this.transform.GetChild(i).gameObject;
            obj.SetActive(obj.name == rankName);
            if (obj.name == rankName)
            {
                activeLogo = obj.transform;
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab, selects the logo, then parents it with unit scale at the parent's
    /// origin.
    /// </summary>
    public static MasterLeagueRankLogos CreateMasterLeagueLogo(string rankName, Transform parent)
    {
        var logos = utils.PrefabManager.InstantiatePrefab<MasterLeagueRankLogos>(utils.PrefabTypes.MasterLeague.MasterLeagueRankLogos);
        logos.Init(rankName);
        logos.transform.SetParent(parent);
        logos.transform.localScale = Vector3.one;
        logos.transform.localPosition = Vector3.zero;
        return logos;
    }

    internal void TurnLights(bool on)
    {
        // Off means a dim grey of 0.3; inactive children are included, so hidden parts are tinted
        // too.
        Color newColor = on ? Color.white : new Color(.3f, .3f, .3f);
        var imgComps = activeLogo.GetComponentsInChildren<Image>(true);
        foreach (var img in imgComps)
        {
            img.color = newColor;
        }

        var particles = activeLogo.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var particle in particles)
        {
            if (on)
            {
                particle.Play();
                continue;
            }

            particle.Stop();
        }
    }
}
