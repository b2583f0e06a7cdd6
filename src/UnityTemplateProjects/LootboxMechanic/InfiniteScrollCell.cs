/*
 * View for one prize cell in a scrolling strip. FillCell lays out the icon and text for a prize,
 * and RecalculateScaleBasedOnCurrentPosition shrinks the cell as it moves away from a given centre
 * point. CalculateSizeFactor should run first, since until then the falloff distance stays 1.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using UnityTemplateProjects.LootboxMechanic.Data;

namespace UnityTemplateProjects.LootboxMechanic
{
	[RequireComponent(typeof(RectTransform))]
	public class InfiniteScrollCell : MonoBehaviour
	{
		[SerializeField]
		[Range(0.1f, 1f)]
		private float sizeFactor;
		[SerializeField]
		private Text prizeInfo;
		[SerializeField]
		private Image prizeImage;
		[SerializeField]
		private RectTransform cellRectTransform;
		[SerializeField]
		private RectTransform iconRectTransform;
		[SerializeField]
		private RectTransform sizePanelRectTransform;

		private Vector2 defaultSizeDelta;

		public RectTransform SizePanelRectTransform => sizePanelRectTransform;
		public RectTransform CellRectTransform => cellRectTransform;

		private float normalizedSize = 1f;

		private void Awake()
		{
			// Keeps the prefab's icon size so non-Engine prizes can restore it after the cell has
			// shown an Engine prize.
			defaultSizeDelta = iconRectTransform.sizeDelta;
		}

		public void CalculateSizeFactor(float scrollRectWidth)
		{
			// With a sizeFactor of 0.5 and a width of 800 this is 400, so a cell 100 units from
			// the centre scales to 0.75.
			normalizedSize = sizeFactor * scrollRectWidth;
		}

		public void FillCell(Prize prize)
		{
			if (prize == null)
			{
				throw new ArgumentNullException("prize", "is null!");
			}

			if (prize.Type == PrizeType.Engine)
			{
				iconRectTransform.anchoredPosition = prize.IconPostion;
				iconRectTransform.sizeDelta = prize.IconSizeDelta;
			}
			else
			{
				iconRectTransform.anchoredPosition = new Vector2(0, 0);
				iconRectTransform.sizeDelta = defaultSizeDelta;
			}
			prizeInfo.text = prize.PrizeName;
			prizeImage.sprite = prize.PrizeSprite;
		}

		public void RecalculateScaleBasedOnCurrentPosition(Vector3 scrollCenterPosition)
		{
			// Measured between world positions, so the centre point passed in must be a world
			// position too.
			var realDistance = Vector3.Distance(scrollCenterPosition, transform.position);
			float factor = 1 - Math.Abs(realDistance / normalizedSize);
			cellRectTransform.localScale = new Vector3(factor, factor, factor);
		}
	}
}
