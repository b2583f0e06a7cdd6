/*
 * Updates a fill image every physics step to show the car's remaining NOS as a fraction of its
 * maximum.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class NOSIndicator : MonoBehaviour
	{
		[SerializeField] private Gameplay_UI gameplayUi;
		[SerializeField] private Image nosValueImage;

		/// <summary>
		/// Clamping keeps the fill in 0 to 1: 30 of 40 gives 0.75, and anything above the maximum
		/// shows as full.
		/// </summary>
		public float NosValue { set => nosValueImage.fillAmount = Mathf.Clamp01(value); }

		private void FixedUpdate()
		{
			if (gameplayUi.car != null) NosValue = gameplayUi.car.NOS_Amount / gameplayUi.car.Max_NOS_Amount;
		}
	}
}
