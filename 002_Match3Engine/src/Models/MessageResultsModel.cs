/*
 * Declares subclasses of PendingServerMessage, one for each kind of pending server notice. Some
 * carry payloads such as tournament results and rewards, a season id or restore data. Four of them
 * add nothing to the base.
 */
using Match3Engine.Data;


namespace Match3Engine.Models
{
    public class PendingTournamentEndMessage : PendingServerMessage
    {
		public string tournamentInstanceId;
		public string tournamentId;
		public RarityTier tier;
		public int rank;
		public SpecialEventRewardsModel rewards;
	}

	public class PendingDailyChampionMessage : PendingServerMessage
	{
		public string tournamentId;
		public int wins;
		public int daysSinceDailyTournamentsStart;
		public SpecialEventRewardsModel rewards;
	}

    public class PendingSeasonStartMessage : PendingServerMessage
    {
        public string seasonId;
    }

    /// <summary>
    /// Has no fields, so code that handles it can tell it apart only by its type.
    /// </summary>
    public class PendingShowEnterYourNameMessage : PendingServerMessage
    {
		
	}

    public class PendingRemovedFromTeamMessage : PendingServerMessage
    {
		
	}

    public class PendingJoinTeamMessage : PendingServerMessage
    {
		
	}

    public class PendingLowActivityTeamMessage : PendingServerMessage
    {
		
	}

    public class PendingRestoreUserMessage : PendingServerMessage
    {
        public RestoreUserData restoreUserData;
	}

}
