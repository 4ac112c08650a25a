/*
 * Displays one match of a tournament bracket, made of two player widgets and a header that shows
 * waiting text, the round number, a turn indicator, winner or loser text, or a technical-win
 * countdown. UpdateMatchState takes the match model and both player models and builds a DOTween
 * sequence whose callbacks and tweens apply these visuals, then returns it to the caller. Each
 * player's side comes from which parent node the first user came from, and the main user is moved
 * to the left when the node has a child. Disconnection deadlines are kept in per-index arrays,
 * which SetTechnicalWinCountdown fills and Update reads every frame to rewrite the info text.
 */
using System;
using controls;
using utils;
using DG.Tweening;
using DG.Tweening.Core;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using UnityEngine.UI;

public class TournamentMatch : MonoBehaviour, IResettable
{
    /// <summary>
    /// Bracket node for this match. Its leftParent and rightParent decide player sides, its child
    /// marks whether another match follows, and a null leftParent keeps the full countdown
    /// duration.
    /// </summary>
    public TournamentTreeNode node;
    /// <summary>
    /// Model from the latest UpdateMatchState call. SetTechnicalWinCountdown reads its TimeBank,
    /// and ResetPrefab clears it.
    /// </summary>
    public TournamentMatchModel state;

    private TournamentPlayer playerLeft;
    private TournamentPlayer playerRight;
    private Transform header;
    private TMPro.TMP_Text info;
    private Transform turnIndicator;
    private MMText winnerText;
    private MMText loserText;
    /// <summary>
    /// Last whole-second value written by Update, so the info text is only rewritten when the
    /// displayed second changes.
    /// </summary>
    private int currTechnicalWinCountdown;
    /// <summary>
    /// Selects the slot (0 or 1) of technicalLoseTimeByPlayerIndex that Update and the
    /// end-of-sequence connection check read.
    /// </summary>
    private int currDisconnectedPlayerIndex;

    /// <summary>
    /// Per model index (0 = player1Model, 1 = player2Model), the ceiled Time.time second at which
    /// the technical loss falls due. 0 means no countdown is running, and many branches replace the
    /// array to cancel one.
    /// </summary>
    private int[] technicalLoseTimeByPlayerIndex = new int[2];
    /// <summary>
    /// TimeBank value recorded when a disconnection was first seen, per model index. 0 means none
    /// was recorded.
    /// </summary>
    private int[] photonTimebankUsedByPlayerIndex = new int[2];

    /// <summary>
    /// Status from the previous UpdateMatchState call, so the winner pop and the turn indicator
    /// scale-in only play when the status changes.
    /// </summary>
    private TournamentMatchStatus currStatus;

    private bool animate;
    public bool Animate
    {
        get => animate;
        set
        {
            animate = value;
            // Forwards the flag to both widgets, so it needs Awake to have filled playerLeft and
            // playerRight.
            playerLeft.animate = playerRight.animate = value;
        }
    }
    
        
    private void Awake()
    {
        // Children are found by fixed names. A missing one makes Find return null and the chained
        // call throw.
        playerLeft = transform.Find("PlayerLeft").GetComponent<TournamentPlayer>();
        playerRight = transform.Find("PlayerRight").GetComponent<TournamentPlayer>();
        header = transform.Find("Header");
        info = header.Find("Info").GetComponent<TMPro.TMP_Text>();
        turnIndicator = header.Find("TurnIndicator");
        winnerText = header.Find("Winner").GetComponent<MMText>();
        loserText = header.Find("Loser").GetComponent<MMText>();
    }


    /// <summary>
    /// Also drops the model so the pooled prefab keeps nothing from its last match.
    /// </summary>
    public void ResetPrefab()
    { 
        Reset();
        state = null;
    }

    public void Reset()
    {
        playerLeft.Reset();
        playerRight.Reset();
        header.gameObject.SetActive(false);        
        info.gameObject.SetActive(false);
        turnIndicator.gameObject.SetActive(false);        
        // Setting the status back to WaitingForFinalists means a later Finished or Playing state
        // counts as a change and gets its entry animation again.
        currStatus = TournamentMatchStatus.WaitingForFinalists;
        technicalLoseTimeByPlayerIndex = new int[2];
        photonTimebankUsedByPlayerIndex = new int[2];
        currTechnicalWinCountdown = 0;
        currDisconnectedPlayerIndex = 0;
    }

    public Sequence UpdateMatchState(TournamentMatchModel state, TournamentPlayerModel player1Model, TournamentPlayerModel player2Model)
    {
        var MainUserId = MainUser.Instance.GetUserState().userId;
        this.state = state;

        var seq = DOTween.Sequence().SetTarget(transform);
        // Gives the sequence an entry at time 0 even on paths that add nothing else, such as the
        // zero-user path.
        seq.InsertCallback(0f, () => { });
        if (state.UserIds.Count == 0)
        {
            // With no users the reset and the leaf header text are applied at once, not through
            // the sequence.
            Reset();
            // when the match is non leaf we should not show it as waiting
            if (state.IsLeaf)
            {
                header.gameObject.SetActive(true);
                info.gameObject.SetActive(true);
                info.text = "Waiting for players";
                turnIndicator.gameObject.SetActive(false);
                winnerText.gameObject.SetActive(false);
                loserText.gameObject.SetActive(false);
            }
        }
        else
        {
            // First, we define the player's place in the match.
            // The other one will always be the opposite side
            // For the right parent, we don't need to check as the previous
            // scenario was covered.
            var parent = node.leftParent;
            // In this scenario, the right parent player should be placed on the left
            // as the left parent have the rightParent's user as a participant on the current match
            if (parent != null && parent.match.state != null && !parent.match.state.UserIds.Contains(state.UserIds[0]))
            {
                // Reached only when the left parent has a model that lacks UserIds[0], so the
                // first user came from the right side and player1 becomes the right widget. With
                // no left parent, or a left parent without a model, player1 stays on the left.
                parent = node.rightParent;
            }
            // Assigns the players
            var player1 = parent == node.leftParent ? playerLeft : playerRight;
            // player1 is always the opposite widget of player2. player1 pairs with player1Model
            // and Scores[0], player2 with player2Model and Scores[1].
            var player2 = parent == node.leftParent ? playerRight : playerLeft;

            // One of the players since the match is ready
            // to start, and is waiting the other one.
            // No need to update other information
            if (state.UserIds.Count == 1)
            {
                // Only the first user is present, so player1 waits and player2 is shown as
                // unknown.
                seq.InsertCallback(0f, () =>
                {
                    header.gameObject.SetActive(true);
                    info.gameObject.SetActive(true);
                    info.text = "Waiting for player";
                    turnIndicator.gameObject.SetActive(false);
                    winnerText.gameObject.SetActive(false);
                    loserText.gameObject.SetActive(false);
                });
                seq.Insert(0f, player1.SetPlayerState(TournamentPlayerState.Waiting, player1Model));
                seq.Insert(0f, player2.SetPlayerState(TournamentPlayerState.Unknown, null));
            }
            // The match (probably) has started.
            // We need to update the match state.
            else
            {
                // If the match contains self.user, and the match is not the last
                // we need to pass the participants so they are placed on the proper side.
                // As the parent will also enter method UpdateMatchState, we don't need
                // to enter recursively on all the parent.
                if (state.UserIds.Contains(MainUserId) && node.child != null)
                {
                    // The main user's widget is found by comparing ids with player1Model. Anything
                    // else selects player2.
                    var user = player1Model.UserId == MainUserId ? player1 : player2;
                    // If the main user is player 1 on the right, move him to the left.
                    if (user == player1 && player1 == playerRight)
                    {
                        // Main user was player1 on the right, so both widgets swap and the main
                        // user ends on the left. If the main user is already on the left, nothing
                        // changes.
                        player1 = playerLeft;
                        player2 = playerRight;
                    }
                    // If the main user is player 2 on the right, move him to the left.
                    else if (user == player2 && player2 == playerRight)
                    {
                        // Main user was player2 on the right, so player1 moves to the right and
                        // player2 to the left.
                        player1 = playerRight;
                        player2 = playerLeft;
                    }
                }

                // Update players state
                seq.Insert(0f, player1.UpdateScore(state.Scores[0]));
                // Scores must hold at least two entries, and they follow the widgets after any
                // swap above.
                seq.Insert(0f, player2.UpdateScore(state.Scores[1]));

                // The match could either be ended, or the players are playing
                if (state.Status == TournamentMatchStatus.Finished)
                {
                    // End the match
                    var isPlayer1Winner = state.WinnerUserId == player1Model.UserId;
                    // A WinnerUserId that differs from player1Model.UserId makes player2 the
                    // winner, whatever its value.
                    var winnerPlayer = isPlayer1Winner ? player1 : player2;
                    var loserPlayer = isPlayer1Winner ? player2 : player1;
                    var winnerModel = isPlayer1Winner ? player1Model : player2Model;
                    var loserModel = isPlayer1Winner ? player2Model : player1Model;
                    seq.InsertCallback(0f, () =>
                    {
                        // Clearing the deadlines stops Update from writing countdown text over the
                        // result.
                        technicalLoseTimeByPlayerIndex = new int[2];
                        header.gameObject.SetActive(true);
                        info.gameObject.SetActive(false);
                        turnIndicator.gameObject.SetActive(false);
                        // The main user sees a personal result. A loss is shown as such only when
                        // the node has a child; otherwise the else branch names the winner.
                        if (winnerModel.UserId == MainUserId)
                        {
                            loserText.gameObject.SetActive(false);
                            winnerText.gameObject.SetActive(true);
                            winnerText.text = state.IsTimeout ? "Technical Win" : "You Win!";
                        }
                        else if (loserModel.UserId == MainUserId && node.child != null)
                        {
                            winnerText.gameObject.SetActive(false);
                            loserText.gameObject.SetActive(true);
                            loserText.text = state.IsTimeout ? "Technical Loss" : "You Lose";
                        }
                        else
                        {
                            loserText.gameObject.SetActive(false);
                            winnerText.gameObject.SetActive(true);
                            // Uses the first whitespace-separated word of the winner's name, so
                            // "Ana Lee" gives "Ana Wins!".
                            winnerText.text = state.IsTimeout ? "Technical Win" : $"{winnerModel.Name.Split()[0]} Wins!";
                        }
                    });
                    seq.Insert(0f, winnerPlayer.SetPlayerState(TournamentPlayerState.Winner, winnerModel));
                    seq.Insert(0f, loserPlayer.SetPlayerState(TournamentPlayerState.Loser, loserModel));
                    // Animate Winner Only first time it changed
                    if (this.animate && currStatus != state.Status)
                    {
                        // AnimateWinner zeroes the text scale while the sequence is being built,
                        // not when it plays.
                        seq.Insert(0f, AnimateWinner());
                    }
                }
                else // Match not ended yet. Update players state and match state
                {
                    seq.InsertCallback(0f, () =>
                    {
                        header.gameObject.SetActive(true);
                        info.gameObject.SetActive(true);
                        winnerText.gameObject.SetActive(false);
                        loserText.gameObject.SetActive(false);
                    });

                    if (state.Status == TournamentMatchStatus.Playing)
                    {
                        // Start the match. Update the match state to playing.
                        var playingPlayer = state.IsPlaying == 0 ? player1 : player2;
                        // The indicator goes to ±125 on the side of the playing widget. A widget
                        // at local x -300 gives -125.
                        var turnIndicatorTargetX = Mathf.Sign(playingPlayer.transform.localPosition.x) * 125;
                        // Animate the round
                        if (this.animate && state.Turn != 0)
                        {
                            // The slide plays only when animating and past turn 0. Otherwise the
                            // indicator jumps to its target.
                            seq.Insert(0.2f, turnIndicator.DOLocalMoveX(turnIndicatorTargetX, 0.5f).SetEase(Ease.InOutBack, 1f));
                        }
                        else
                        {
                            seq.InsertCallback(0f, () =>
                            {
                                turnIndicator.localPosition = new Vector3(turnIndicatorTargetX, turnIndicator.localPosition.y);
                            });
                            if (this.animate && currStatus != state.Status)
                            {
                                // The scale is zeroed immediately at build time, then grown back
                                // to 1 starting 0.2s into the sequence, only on entering a new
                                // status.
                                turnIndicator.localScale = Vector3.zero;
                                seq.Insert(0.2f, turnIndicator.DOScale(1, 0.5f).SetEase(Ease.OutBack, 1f));
                            }
                        }
                        seq.InsertCallback(0f, () =>
                        {
                            // Two turns make a round, so turns 0 and 1 show ROUND 1 and turns 2
                            // and 3 show ROUND 2.
                            info.text = $"ROUND {state.Turn / 2 + 1}";
                            turnIndicator.gameObject.SetActive(true);
                        });
                        seq.Insert(0f, player1.SetPlayerState(TournamentPlayerState.Playing, player1Model));
                        seq.Insert(0f, player2.SetPlayerState(TournamentPlayerState.Playing, player2Model));
                    }
                    else // Match on pre start state
                    {
                        seq.InsertCallback(0f, () =>
                        {
                            turnIndicator.gameObject.SetActive(false);
                        });
                        // First call for the request to submit a technical win
                        if (state.Status == TournamentMatchStatus.PreMatchFirstPlayerReady || state.Status == TournamentMatchStatus.PreMatchSecondPlayerReady)
                        {
                            // Only the main user's view arms a countdown, and only against the
                            // opponent. The index follows model order (player2Model is 1), not
                            // widget side.
                            if (player1Model.UserId == MainUserId)
                            {
                                seq.InsertCallback(0f, () =>
                                {
                                    SetTechnicalWinCountdown(player2Model, 1);
                                });
                            }
                            else if (player2Model.UserId == MainUserId)
                            {
                                seq.InsertCallback(0f, () =>
                                {
                                    SetTechnicalWinCountdown(player1Model, 0);
                                });
                            }
                        }
                        else if (state.Status == TournamentMatchStatus.WaitingForFinalists || state.Status == TournamentMatchStatus.WaitingForSystemToCloseMatch)
                        {
                            seq.InsertCallback(0f, () =>
                            {
                                // Outside the ready states any pending deadline is cancelled.
                                technicalLoseTimeByPlayerIndex = new int[2];
                            });
                            seq.InsertCallback(0f, () =>
                            {
                                info.text = "Waiting";
                            });
                        }
                        else
                        {
                            seq.InsertCallback(0f, () =>
                            {
                                technicalLoseTimeByPlayerIndex = new int[2];
                            });
                            seq.InsertCallback(0f, () =>
                            {
                                info.text = "Starting";
                            });
                        }
                        // Ensures that the player's state is correct
                        seq.AppendCallback(() =>
                        {
                            // Appended after all the inserted items, so it runs last. A countdown
                            // counts as shown once it is armed and its remaining time is within
                            // the duration. For example, a deadline of 130, Time.time 100 and a
                            // duration of 23 leave 30, which is still too long, so both players
                            // show as Connected.
                            var isCountdownEnabled =
                                technicalLoseTimeByPlayerIndex[currDisconnectedPlayerIndex] > 0 &&
                                technicalLoseTimeByPlayerIndex[currDisconnectedPlayerIndex] -  Time.time <= DisconnectedCountdownDuration();
                            var isPlayer1Disconnected = isCountdownEnabled && currDisconnectedPlayerIndex == 0;
                            var isPlayer2Disconnected = isCountdownEnabled && currDisconnectedPlayerIndex == 1;
                            player1.SetPlayerState(isPlayer1Disconnected ? TournamentPlayerState.WaitingAfterDisconnection : TournamentPlayerState.Connected, player1Model);
                            player2.SetPlayerState(isPlayer2Disconnected ? TournamentPlayerState.WaitingAfterDisconnection : TournamentPlayerState.Connected, player2Model);
                        });
                    }
                }
            }
        }
        // Recorded at build time, before the returned sequence plays.
        currStatus = state.Status;
        return seq;
    }

    private void SetTechnicalWinCountdown(TournamentPlayerModel playerModel, int playerIndex)
    {
        // The deadline is only armed, or re-armed, while the opponent model reports a
        // disconnection.
        if (playerModel.IsDisconnected)
        {
            // Set time the first time the disconnection occurs
            // or if the timebank has been reset by Photon
            if (photonTimebankUsedByPlayerIndex[playerIndex] == 0 ||
                photonTimebankUsedByPlayerIndex[playerIndex] > state.TimeBank[playerIndex])
            {
                photonTimebankUsedByPlayerIndex[playerIndex] = state.TimeBank[playerIndex];
                // A TimeBank of 30 at Time.time 100.4 gives a deadline of 131.
                technicalLoseTimeByPlayerIndex[playerIndex] = Mathf.CeilToInt(state.TimeBank[playerIndex] + Time.time);
                currDisconnectedPlayerIndex = playerIndex;
            }
        }
        else
        {
            // A connected opponent cancels every countdown and restores the "Starting" text at
            // once.
            technicalLoseTimeByPlayerIndex = new int[2];
            info.text = "Starting";
        }
    }

    private void Update()
    {
        // Polls every frame. Nothing happens while the selected slot holds 0.
        if (technicalLoseTimeByPlayerIndex[currDisconnectedPlayerIndex] > 0)
        {
            var countDown = Mathf.CeilToInt(technicalLoseTimeByPlayerIndex[currDisconnectedPlayerIndex] - Time.time);
            // The text is written only for positive, newly changed values within the duration.
            // With a deadline of 131, Time.time 110.2 and a duration of 23, the countdown is 21,
            // which is shown.
            if (countDown > 0 && countDown != currTechnicalWinCountdown && countDown <= DisconnectedCountdownDuration())
            {
                currTechnicalWinCountdown = countDown;
                info.text = $"Technical win in: {countDown}s";
            }
        }
    }

    /// <summary>
    /// The countdown is reduced by 7 seconds after the first round.
    /// </summary>
    private int DisconnectedCountdownDuration()
    {
        // With a tournamentMatchTimebank of 30 this gives 30 for a node without a left parent and
        // 23 otherwise.
        return Configurations.general.tournamentMatchTimebank - (node.leftParent == null ? 0 : 7);
    }

    private Sequence AnimateWinner()
    {
        // Zeroed immediately so the returned sequence grows the text from nothing when it plays.
        winnerText.transform.localScale = Vector3.zero;
        var winnerAnim = DOTween.Sequence().SetTarget(transform);
        winnerAnim.Append(winnerText.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack, 2.5f));
        return winnerAnim;
    }
}
