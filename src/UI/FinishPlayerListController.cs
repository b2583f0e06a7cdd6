/*
 * Fills a fixed set of finish-list cells from the finishing cars and hides the cells that have no
 * car. The row at the player's place shows "YOU" and the player's own car model in the player
 * colour. Every other row gets a random name from NamesSO and that car's model.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
 
namespace UI
{
	public class FinishPlayerListController : MonoBehaviour
	{
		[SerializeField] private Gameplay_UI gameplayUi;
		[SerializeField] private Color defaultCellColor;
		[SerializeField] private Color playerCellColor;
		[SerializeField] private FinishListCell[] cells;
		[SerializeField] private GameObject list;
		[SerializeField] NamesSO names;
 
		public void FillList(Car[] cars, int playerPlace)
		{
			// Cars beyond the number of cells are not shown, and a playerPlace outside the filled
			// rows marks no row as the player.
			for (int i = 0; i < cells.Length; i++)
			{
				if (i >= cars.Length) cells[i].gameObject.SetActive(false);
				else
				{
					cells[i].gameObject.SetActive(true);
                    var isPlayer = i == playerPlace;
					cells[i].Initialize(
						isPlayer ? "YOU" : names.GetRandomName,
						isPlayer ? gameplayUi.car.Car_Model :cars[i].Car_Model,
						isPlayer ? playerCellColor : defaultCellColor);
				}
			}
		}
 
		public void ToggleList(bool toggle) => list.SetActive(toggle);
 
		/// <summary>
		/// An editor context-menu check that shows the first three cars of the current race with
		/// the second row as the player; GetRange throws if the race has fewer than three cars.
		/// </summary>
		[ContextMenu("Test")]
		public void Test()
		{
			var gameplayUi = FindObjectOfType<Gameplay_UI>();
			FillList(gameplayUi.current_race.cars.ToList().GetRange(0, 3).ToArray(), 1);
			ToggleList(true);
		}
	}
}
