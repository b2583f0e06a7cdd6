// The host's part: the build's scene list (launch, menu, open_city) and the prefabs they use.
using UnityEngine;

namespace Example
{
    public static class Scenes
    {
        /// <summary>Registers the prefabs and the three scenes; safe to call again (e.g. after EngineLoop.Reset).</summary>
        public static void Register()
        {
            Prefabs.Register();
            EngineLoop.RegisterScene(0, "launch", LaunchScene.Build);
            EngineLoop.RegisterScene(1, "menu", MenuScene.Build);
            EngineLoop.RegisterScene(2, "open_city", OpenCityScene.Build);
        }
    }
}
