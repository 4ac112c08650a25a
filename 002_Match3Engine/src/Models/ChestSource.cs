/*
 * Lists where a chest came from; None is 0 and therefore the default.
 */
using Match3Engine.Data;
namespace Match3Engine.Models
{
 public enum ChestSource
 {
  None,
  Free,
		Paid,
  Star,
  MasterLeague,
		Team,
		Tournament,
  Refill,
  RealAdWatch,
  PaidAdWatch,
  V3VideoAdReward,
  V3DailyBonusVideoReward
 }
}
