// Stand-in for the GameSparks SDK's GameSparks.Platforms.IGameSparksTimer: the base of the game's own IControlledTimer (no member is called).
namespace GameSparks.Platforms
{
	public interface IGameSparksTimer
	{
	}
}
