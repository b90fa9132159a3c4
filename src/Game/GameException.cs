using System;

namespace Game
{
    /// <summary>
    /// An order the player cannot give; the message is shown to the player.
    /// </summary>
    public class GameException : Exception
    {
        public GameException(string message) : base(message)
        {
        }
    }
}
