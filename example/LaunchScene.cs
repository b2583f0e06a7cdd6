// The host's part: builds the "launch" scene (index 0) in code, as the editor's scene file would hold it.
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    public static class LaunchScene
    {
        static GameObject globalManager;

        /// <summary>
        /// Camera, loading canvas and Launch_Loading, built under a root that stays inactive until
        /// every field is set, so Awake sees them.
        /// </summary>
        public static void Build()
        {
            GameObject root = new GameObject("Launch");
            root.SetActive(false);
            Transform r = root.transform;

            // Quatilty_Settings (in the global manager Launch_Loading creates) reads Camera.main.
            GameObject cam = B.Obj("Main Camera", r, typeof(Camera), typeof(AudioListener));
            cam.tag = "MainCamera";

            Transform canvas = B.Obj("Canvas", r, typeof(Canvas)).transform;
            Launch_Loading loading = canvas.gameObject.AddComponent<Launch_Loading>();
            loading.global_manager = GlobalManagerPrefab();
            loading.loading_progress = B.Text("LoadingProgress", canvas);
            loading.loading_icon = B.Obj("LoadingIcon", canvas).transform;
            loading.controller_connection = B.Obj("ControllerConnection", canvas).GetComponent<RectTransform>();
            loading.controller_connection.anchoredPosition = new Vector2(0, -50);
            loading.controller_name = B.Text("ControllerName", loading.controller_connection);
            // A settings-style "test vibration" entry: ControlsManager.RumbleGamepad, which nothing in src calls.
            B.Button("RumbleGamepad", canvas, () => loading.controlManager.RumbleGamepad(0.5f));

            root.SetActive(true);
        }

        /// <summary>
        /// The global manager prefab (LevelManager, ControlsManager with PlayerInput,
        /// SteamGlobalManager, Quatilty_Settings with its Volume), a template under Prefabs.Holder.
        /// </summary>
        public static GameObject GlobalManagerPrefab()
        {
            if (globalManager != null)
                return globalManager;
            globalManager = B.Obj("GlobalManager", Prefabs.Holder,
                typeof(LevelManager), typeof(PlayerInput), typeof(ControlsManager), typeof(SteamGlobalManager), typeof(Volume));
            Quatilty_Settings quality = globalManager.AddComponent<Quatilty_Settings>();
            // One post-processing profile per quality level (QualitySettings 0..3, default 3).
            quality.profiles = new VolumeProfile[4];
            for (int i = 0; i < quality.profiles.Length; i++)
            {
                quality.profiles[i] = ScriptableObject.CreateInstance<VolumeProfile>();
                quality.profiles[i].name = "Quality" + i;
            }
            return globalManager;
        }
    }
}
