// Namespaces that BattleMessageController imports; nothing in them is used.
namespace Game.Logic.Message { }
namespace Game.Logic.UI { }
namespace Game.Logic.Path { }
