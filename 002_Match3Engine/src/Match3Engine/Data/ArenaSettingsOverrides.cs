/*
 * Holds per-arena values: trophy threshold, opponent name and picture, match rules, skin, trophies
 * and country.
 */
using Match3Engine.Models;

namespace Match3Engine.Match3Engine.Data
{
 public class ArenaSettingsOverrides
 {
  public int trophyThresholdMin;
  public string opponentName;
  public string picUrl;
  public MatchRulesModel matchRules;
  public string skinId;
  public int trophies;
  public string country;
 }
}
