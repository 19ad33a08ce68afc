/// <summary>
/// Rule sizes by game type: DinnerPop and PopSpinner match 2 with special count 5, and all other
/// types match 3 with special count 4.
/// </summary>
public static class BoardSettings
{
	public static int MATCH_COUNT
	{
		get
		{
			if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
			{
				return 2;
			}
			return 3;
		}
	}

	public static int SpecialCount
	{
		get
		{
			if (ServerData.gameType == GameType.DinnerPop || ServerData.gameType == GameType.PopSpinner)
			{
				return 5;
			}
			return 4;
		}
	}
}
