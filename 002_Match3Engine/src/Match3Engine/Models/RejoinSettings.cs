/*
 * Carries rejoin data: the sync kind, a list of player actions, the last event index and a
 * timestamp.
 */
using System.Collections.Generic;
using Match3Engine.Match3Engine.Data;
using Match3Engine.Utils;

namespace Match3Engine.Match3Engine.Models
{
 public class RejoinSettings
 {
  public RejoinType rejoinType;
  public List<PlayerActionModel> lastMoves;
  public int lastEventIndex;
  public float timestamp;
 }
}
