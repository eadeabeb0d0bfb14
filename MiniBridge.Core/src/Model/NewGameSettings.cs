/*
 * Options for starting a local game: an optional trainer level and whether to use the short
 * length.
 */
namespace MiniBridge.Core.Model
{
    public class NewGameSettings
    {
        public ComputerPlayerType? TrainerLevel { get; set; }
        public bool ShortGame { get; set; }
    }
}
