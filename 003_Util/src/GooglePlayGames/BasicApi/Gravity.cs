/*
 * Popup placement values passed to SetGravityForPopups; the numbers equal Android's Gravity
 * constants of the same names.
 */
namespace GooglePlayGames.BasicApi
{
    public enum Gravity
    {
        TOP = 48,
        BOTTOM = 80,
        LEFT = 3,
        RIGHT = 5,
        CENTER_HORIZONTAL = 1,
    }
}
