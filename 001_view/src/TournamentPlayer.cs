/*
 * Displays one player slot of a tournament bracket: Awake caches the child objects, and the rest
 * builds DOTween sequences that set the frame sprite, score visibility, disconnect sign, name and
 * picture. SetPlayerState and UpdateScore return sequences, and nearly all of their view changes
 * run as callbacks only when those sequences play. currState and prevScore record the last
 * request, so the winner animation and the score count-up run only on a change, and only while
 * animate is true. isDestroyed stops late callbacks, including the image loader's, from touching a
 * destroyed object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Match3Engine.Data;
using Match3Engine.Models;
using controls;
using services;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using utils;
using utils.facebook;
using view.effects;
using view.disconnectSign;

public class TournamentPlayer : MonoBehaviour
{
    [SerializeField] public Sprite defaultFrame;

    [SerializeField] public Sprite redFrame;

    [SerializeField] public Sprite blueFrame;

    [SerializeField] public Sprite greyFrame;

    private Transform profilePicture;

    private Transform unknownImage;

    private Transform guestImage;

    private Transform scoreContainer;

    private TMP_Text scoreText;

    private Image frame;

    private MMText userName;

    private MMText userNameWinner;

    /// <summary>
    /// Reset sets this to -1, so the first score always counts as a change; the display clamps
    /// values below zero to 0.
    /// </summary>
    private int prevScore;
    
    private TournamentTreeDisconnectSign disconnectSign;
    
    /// <summary>
    /// When false, SetPlayerState skips the winner punch and UpdateScore writes the score directly;
    /// Reset clears it.
    /// </summary>
    public bool animate;
    
    /// <summary>
    /// Updated when SetPlayerState builds its sequence, not when that sequence plays.
    /// </summary>
    private TournamentPlayerState currState;

    private bool isDestroyed;

    private void Awake()
    {
        profilePicture = transform.Find("ProfilePicture");
        unknownImage = transform.Find("UnknownImage");
        guestImage = transform.Find("GuestImage");
        scoreContainer = transform.Find("Score");
        scoreText = scoreContainer.GetComponentInChildren<TMP_Text>();
        // Frame, UserName, UserNameWinner and Score must exist under this transform, or these
        // lookups throw.
        frame = transform.Find("Frame").GetComponent<Image>();
        userName = transform.Find("UserName").GetComponent<MMText>();
        userNameWinner = transform.Find("UserNameWinner").GetComponent<MMText>();
        
        // Passing true finds the sign even while it is inactive; it may still be null, which Reset
        // and SetUserDetails check.
        disconnectSign = transform.GetComponentInChildren<TournamentTreeDisconnectSign>(true);
        
        isDestroyed = false;
        
        Reset();
    }

    private void OnDestroy()
    {
        isDestroyed = true;
    }

    public void Reset()
    {
        // None differs from every real state, so a later Winner request always counts as a state
        // change.
        prevScore = -1;
        currState = TournamentPlayerState.None;
        
        // The returned sequence is discarded, so the Unknown look appears only when DOTween plays
        // it through autoplay.
        SetPlayerState(TournamentPlayerState.Unknown, null);
        if (disconnectSign != null && !isDestroyed)
        {
            disconnectSign.SetState(false);
        }
        
        animate = false;
    }

    /// <summary>
    /// Queues the state's frame and score callback first, then the disconnect sign, then the name
    /// and picture. Frames are blue for the main user in every state except Unknown; other players
    /// get red, grey when Loser, and the default frame when Unknown. Targeting transform lets
    /// callers kill the sequence by that target.
    /// </summary>
    public Sequence SetPlayerState(TournamentPlayerState state, TournamentPlayerModel model)
    {
        Sequence seq = DOTween.Sequence().SetTarget(transform);

        switch (state)
        {
            case TournamentPlayerState.Unknown:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(false);
                    frame.sprite = defaultFrame;
                });
                break;
            case TournamentPlayerState.Waiting:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(false);
                    // Every state except Unknown reads model.UserId, so it needs a non-null model.
                    frame.sprite = model.UserId == MainUser.Instance.GetUserState().userId
                        ? blueFrame
                        : redFrame;
                });
                break;
            case TournamentPlayerState.Playing:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(true);
                    frame.sprite = model.UserId == MainUser.Instance.GetUserState().userId
                        ? blueFrame
                        : redFrame;
                });
                break;
            case TournamentPlayerState.Winner:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(true);
                    // Swaps to the winner label; SetUserDetails later leaves userName hidden
                    // because it checks this label.
                    userName.gameObject.SetActive(false);
                    userNameWinner.gameObject.SetActive(true);
                    frame.sprite = model.UserId == MainUser.Instance.GetUserState().userId
                        ? blueFrame
                        : redFrame;
                });

                // Join starts the punch alongside the callback; a repeated Winner request does not
                // replay it.
                if (animate && currState != state)
                {
                    seq.Join(AnimateWinner());
                }
                
                break;
            case TournamentPlayerState.Loser:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(true);
                    frame.sprite = model.UserId == MainUser.Instance.GetUserState().userId
                        ? blueFrame
                        : greyFrame;
                });
                break;
                
            case TournamentPlayerState.Disconnected:
                seq.AppendCallback(() =>
                {
                    scoreContainer.gameObject.SetActive(false);
                    frame.sprite = model.UserId == MainUser.Instance.GetUserState().userId
                        ? blueFrame
                        : redFrame;
                });
                break;
        }

        seq.AppendCallback(() =>
        {
            // Runs for every state, so the sign is cleared whenever the state is not Disconnected.
            disconnectSign.SetState(state == TournamentPlayerState.Disconnected);
        });
        
        seq.AppendCallback(() =>
        {
            // Runs last, so a null model under Unknown resets the images after the frame is set.
            SetUserDetails(model);
        });

        currState = state;
        return seq;
    }

    private void SetUserDetails(TournamentPlayerModel playerModel)
    {
        // The callback can fire after destruction, when these children are gone.
        if (isDestroyed)
        {
            return;
        }
        
        // Add images.
        if (playerModel == null)
        {
            profilePicture.gameObject.SetActive(false);
            unknownImage.gameObject.SetActive(true);
            guestImage.gameObject.SetActive(false);
            userName.gameObject.SetActive(false);
            userNameWinner.gameObject.SetActive(false);
            
            if (disconnectSign != null)
            {
                disconnectSign.SetState(false);
            }
        }
        else
        {
            profilePicture.gameObject.SetActive(true);
            unknownImage.gameObject.SetActive(false);
            // The guest image shows until the picture load reports its result.
            guestImage.gameObject.SetActive(true);
            userName.gameObject.SetActive(!userNameWinner.gameObject.activeSelf);

            // Keeps the first whitespace-separated word, e.g. "Ana Maria Lopez" becomes "Ana".
            string names = playerModel.Name.Split()[0];
            
            userName.text = names;
            userNameWinner.text = names;

            string pictureUrl = playerModel.PictureUrl;
            if (string.IsNullOrEmpty(pictureUrl))
            {
                // Without a stored URL, the picture URL is built from FbUserId at "large" size.
                pictureUrl = FacebookUser.GetPicURLFromID(playerModel.FbUserId, "large");
            }
            
            profilePicture.GetComponent<ImageLoader>().LoadImage(pictureUrl, false, success =>
            {
                if (isDestroyed)
                {
                    return;
                }
                
                // Success shows the loaded picture; failure leaves the guest image.
                profilePicture.gameObject.SetActive(success);
                guestImage.gameObject.SetActive(!success);
            });
        }
    }

    public Sequence UpdateScore(int score)
    {
        Sequence seq = DOTween.Sequence().SetTarget(transform);

        // prevScore changes only in this branch, so a non-animated update does not move the
        // count-up start.
        if (animate && score != prevScore)
        {
            if (currState == TournamentPlayerState.Playing)
            {
                seq.AppendCallback(() =>
                {
                    // The counting sound plays only in the Playing state.
                    SoundsManager.PlaySound(SFX.SFX_TOURNAMENT_SCORE_COUNTING, 0f, 0.9f);
                });
            }

            // The 0.8 s punch and the 0.4 s count start together, so the sequence lasts 0.8 s.
            seq.Append(scoreText.transform.DOPunchScale(0.2f * Vector3.one,
                0.8f, 10, 1));
            // From 120 to 150 the text runs through rounded values 120 to 150 in 0.4 s; starting
            // from -1 it shows 0 until the value passes zero.
            seq.Join(DOVirtual.Float(prevScore, score, 0.4f,
                value => { scoreText.text = Mathf.RoundToInt(Mathf.Max(0f, value)).ToString(); }));
            
            prevScore = score;
        }
        else
        {
            // Clamped at zero, so -5 shows "0".
            seq.AppendCallback(() => { scoreText.text = Mathf.RoundToInt(Mathf.Max(0, score)).ToString(); });
        }

        return seq;
    }

    private Sequence AnimateWinner()
    {
        // Restores scale first, so each punch starts from the resting size.
        transform.localScale = Vector3.one;
        
        Sequence seq = DOTween.Sequence();
        // At 0.1 s the 0.7 s punch starts together with the explosion at the winner label and the
        // sound.
        seq.Insert(0.1f, transform.DOPunchScale(Vector3.one * 0.1f, 0.7f, 10, 1));
        seq.InsertCallback(0.1f, () =>
        {
            ParticleSystem explosion = OnScreenEffects.SmallExplosionParticles();
            explosion.transform.position = userNameWinner.transform.position;
            explosion.Play();
                    
            SoundsManager.PlaySound(SFX.SFX_TOURNAMENT_BOUNCE_AND_SPARKS, delay: 0f, pitch: 0.9f);
        });

        return seq;
    }
}
