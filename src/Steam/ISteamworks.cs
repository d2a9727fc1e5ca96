namespace Telmetra.StarDynasties.Engine.Steam
{
    /// <summary>
    /// Reads and writes Steam stats as bool or int, by key type, and unlocks achievements.
    /// </summary>
    public interface ISteamworks
    {
        bool GetStat(SteamStatBoolKey key);
        void SetStat(SteamStatBoolKey key, bool value);
        int GetStat(SteamStatIntKey key);
        void SetStat(SteamStatIntKey key, int value);
        void UnlockAchievement(SteamAchievementKey key);
    }
}
