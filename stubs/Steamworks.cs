// Stand-in for the Steam client (Steamworks.NET and its SteamManager): not the real Steam.
using System;

/// <summary>Steam counts as running, logged in as GAME_STEAM_NAME, only while that env var is set.</summary>
public static class SteamManager
{
    public static bool Initialized => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_STEAM_NAME"));
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            if (!SteamManager.Initialized)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
            return Environment.GetEnvironmentVariable("GAME_STEAM_NAME");
        }
    }
}
