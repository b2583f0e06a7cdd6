/*
 * Shows two progress bars on the singleplayer submenu: the share of open-world events marked as
 * passed in ObscuredPrefs, and the share of levels unlocked according to the LevelsSO asset.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Levels;

namespace SingleplayerSubmenu
{
    public class SingleplayerSubmenuUI : MonoBehaviour
    {
        [SerializeField] private SliderWithPercent openWorldSlider;
        [SerializeField] private SliderWithPercent levelsSlider;
        [SerializeField] private LevelsSO levelsSo;
        [SerializeField] private int eventsCount;
        [SerializeField] private int levelsCount;

        private void Start()
        {
            // Multiplying by 1f forces float division, so 3 passed events out of 12 gives 0.25
            // rather than 0; a count of 0 divides 0f by 0 and gives NaN.
            openWorldSlider.Value = GetPassedEventsCount() * 1f / eventsCount;
            levelsSlider.Value = levelsSo.LastOpenLevelIndex * 1f / levelsCount;
        }

        private int GetPassedEventsCount()
        {
            var passedEventsCount = 0;
            for (int i = 0; i < eventsCount; ++i)
                if (ObscuredPrefs.GetInt("Event" + i + "Passed") == 1) passedEventsCount++;
            return passedEventsCount;
        }
    }
}
