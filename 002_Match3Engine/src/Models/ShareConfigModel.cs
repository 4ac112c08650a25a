/*
 * Serializable record of four integer thresholds and cooldowns for sharing and permission
 * requests.
 */
using System;

namespace Match3Engine.Models
{
    [Serializable]
	public class ShareConfigModel
	{
        public int playerWinGap;
        public int playerWinStreak;
        public int shareCooldown;
        public int permissionRequestCooldown;
    }
}
