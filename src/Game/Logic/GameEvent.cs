namespace Game.Logic
{
    /// <summary>
    /// Something that happens on the map: Result holds what the event concerns (the cities of a
    /// disaster or riot, the general who appears, or the battle), Description the message.
    /// </summary>
    public class GameEvent
    {
        public GameEvent(GameEventType type, string name)
        {
            Type = type;
            Name = name;
        }

        public GameEventType Type { get; private set; }

        public string Name { get; private set; }

        public object Result { get; set; }

        public string Description { get; set; }
    }
}
