/*
 * Visibility states for events, Hidden and Revealed, numbered from one.
 */
namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2,
    }
}
