/// <summary>
/// Holds the leaderboard id string as a compile-time constant, so callers can refer to it by name.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard = "YOUR_LEADERBOARD_ID";
}
