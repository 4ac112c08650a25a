/*
 * Base panel with empty Init, Enter and Exit hooks for subclasses to override; the loading helpers
 * forward to the TeamsScreen singleton.
 */
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public virtual void Init()
    {
        
    }

    public virtual void Enter()
    {
        
    }
    
    public virtual void Exit()
    {
        
    }

    protected virtual void ShowLoading()
    {
        view.teams.TeamsScreen.Instance.ShowLoading();
    }
    
    protected virtual void HideLoading()
    {
        view.teams.TeamsScreen.Instance.HideLoading();
    }
}
