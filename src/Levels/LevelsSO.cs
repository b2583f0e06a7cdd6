/*
 * Asset holding the level list, the map sprites and the player's progress.
 * CurrentPlayableLevelIndex and LastOpenLevelIndex read and write ObscuredPrefs on every access
 * and default to 0, so they outlast a restart. LevelIsOnNow and PlayerWonCurrentLevel are plain
 * properties on the asset instance and are never written to prefs.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Levels
{
	[CreateAssetMenu(fileName = "LevelsSO", menuName = "ScriptableObjects/LevelsSO", order = 0)]
	public class LevelsSO : ScriptableObject
	{
		[SerializeField]
		private Sprite[] mapSprites;
		[SerializeField]
		private int mapCount;
		[SerializeField]
		private Level[] levels;
		[SerializeField]
		private int levelsCount;

		private const string CURRENT_PLAYEBLE_LVL_PPK = "currentPlayableLevel";
		private const string LAST_OPEN_LVL_PPK = "lastOpenLevel";
		private const string PLAYER_WON_LEVEL_PPK = "playerWonLevel";

		public Level[] Levels => levels;
		public Sprite[] MapSprites => mapSprites;
		public int CurrentPlayableLevelIndex
		{
			get => ObscuredPrefs.GetInt(CURRENT_PLAYEBLE_LVL_PPK, 0);
			set => ObscuredPrefs.SetInt(CURRENT_PLAYEBLE_LVL_PPK, value);
		}
		public int LastOpenLevelIndex
		{
			get => ObscuredPrefs.GetInt(LAST_OPEN_LVL_PPK, 0);
			set => ObscuredPrefs.SetInt(LAST_OPEN_LVL_PPK, value);
		}
		public bool LevelIsOnNow { get; set; }
		public bool PlayerWonCurrentLevel { get; set; }

	}
}
