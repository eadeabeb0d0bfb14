/*
 * Options for creating an online game, defaulting to the normal game length.
 */
namespace MiniBridge.Core.Model
{
    public class NewOnlineGameSettings
    {
        public GameLength GameLength { get; set; } = GameLength.Normal;
    }
}
