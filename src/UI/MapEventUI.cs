/*
 * Drives one event marker on the map: it sets the race type label, binds the button to the given
 * callback, shows or hides both elements and scales the marker by event style.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
 
namespace UI
{
	public class MapEventUI : MonoBehaviour
	{
		[SerializeField] private Text raceTypeText;
		[SerializeField] private Button mapEventBtn;
		private const float DEFAULT_SCALE = 1f;
		private const float BOSS_SCALE = 1.5f;
 
		public void Initialize(
			string raceType, UnityEngine.Events.UnityAction onClick, bool uiIsActive, EventStyle eventStyle)
		{
			raceTypeText.text = raceType;
			// Clearing first means a marker initialized again runs only the new callback.
			mapEventBtn.onClick.RemoveAllListeners();
			mapEventBtn.onClick.AddListener(onClick);
			SetUIActive(uiIsActive);
			SetEventStyle(eventStyle);
		}
 
		/// <summary>
		/// Hides the button and label objects while the marker's own object stays active.
		/// </summary>
		public void SetUIActive(bool uiIsActive)
		{
			mapEventBtn.gameObject.SetActive(uiIsActive);
			raceTypeText.gameObject.SetActive(uiIsActive);
		}
 
		private void SetEventStyle(EventStyle eventStyle)
		{
			RectTransform rectTransform = GetComponent<RectTransform>();
			switch (eventStyle)
			{
				case EventStyle.Default:
					rectTransform.localScale = new Vector3(DEFAULT_SCALE, DEFAULT_SCALE, DEFAULT_SCALE);
					break;
				case EventStyle.BossEvent:
					rectTransform.localScale = new Vector3(BOSS_SCALE, BOSS_SCALE, BOSS_SCALE);
					break;
				// Any style other than Default or BossEvent throws.
				default:
					throw new ArgumentOutOfRangeException(nameof(eventStyle), eventStyle, null);
			}
		}
	}
}
