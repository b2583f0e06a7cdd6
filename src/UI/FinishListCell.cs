/*
 * Fills one row of the race finish list with the player and car names and tints all three texts in
 * the given colour.
 */
using UnityEngine;
using UnityEngine.UI;
 
namespace UI
{
	public class FinishListCell : MonoBehaviour
	{
		[SerializeField] private Text playerName;
		[SerializeField] private Text carName;
		[SerializeField] private Text place;
 
		public void Initialize(string playerNameText, string carNameText, Color cellColor)
		{
			playerName.text = playerNameText;
            carName.text = carNameText;
            playerName.color = cellColor;
            carName.color= cellColor;
            // The place text is only recoloured; its content is left as it is.
            place.color= cellColor;
        }
	}
}
