/*
 * Fills the ISteamworks contract with fixed answers. Every bool stat reads true and every int stat
 * reads zero, while stat writes and achievement unlocks do nothing.
 */
namespace Telmetra.StarDynasties.Engine.Steam
{
	// This is used when steam is not available.
    internal class DummySteamWrapper : ISteamworks
    {
        public bool GetStat(SteamStatBoolKey key)
		{
			return true;
        }

        public int GetStat(SteamStatIntKey key)
        {
            return 0;
        }

        public void SetStat(SteamStatBoolKey key, bool value)
        {
           
        }

        public void SetStat(SteamStatIntKey key, int value)
        {
            
        }

        public void UnlockAchievement(SteamAchievementKey key)
        {
        }
    }
}
