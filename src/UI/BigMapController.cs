/*
 * Switches the gameplay map between the minimap and a full-screen big map. ToggleBigMap flips
 * Gameplay_UI's big map flag and the event markers, swaps the active map objects and mask sprite,
 * recentres the scroll view and reparents the shared map transform. It then starts or stops a
 * coroutine that reads two-finger gestures. While two fingers are down, scroll dragging is off;
 * pinching scales the map between its normal and maximum scale, and twisting rotates it. Leaving
 * the big map stops the coroutine and resets scale and rotation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Mathf = UnityEngine.Mathf;
 
namespace UI
{
	public class BigMapController : MonoBehaviour
	{
		[SerializeField] private Gameplay_UI gameplayUi;
		[Space]
		//MAP CHANGING
		[SerializeField] private Image mapMaskImage;
		[SerializeField] private Sprite minimapMask;
		[SerializeField] private Sprite bigmapMask;
		[SerializeField] private GameObject minimap;
		[SerializeField] private GameObject bigmap;
		[Space]
		//MAP MOVING
		[SerializeField] private RectTransform mapRectTransform;
		[SerializeField] private RectTransform minimapParent;
		[SerializeField] private RectTransform bigmapParent;
		[Space]
		//MAP RESIZE
		[SerializeField] private float maxMapScale;
		[SerializeField] private float normalMapScale;
		[SerializeField] private float scaleSpeedMultiplier;
		/// <summary>
		/// Per-frame changes at or below these thresholds (screen pixels and degrees) are ignored.
		/// </summary>
		[SerializeField] private float distanceThreshold = 1f;
		[SerializeField] private float angleThreshold = 1f;
		[Space]
		[SerializeField] private ScrollRect scrollRect;
 
		private float prevTouchDistance;
		private Vector2 prevVector;
 
		public void ToggleBigMap(bool toggle)
		{
			ToggleMapEventsUI(toggle);
			ToggleMapsGameObjects(toggle);
			MoveMap(toggle);
			ToggleSizeChange(toggle);
		}
 
		private void ToggleMapEventsUI(bool toggle)
		{
			gameplayUi.BigMapMode = toggle;
			foreach (var eventUI in gameplayUi.MapEventsUI)
			{
				if (eventUI != null) eventUI.SetUIActive(toggle);
			}
		}
 
		private void ToggleMapsGameObjects(bool toggle)
		{
			minimap.SetActive(!toggle);
			bigmap.SetActive(toggle);
			mapMaskImage.sprite = toggle ? bigmapMask : minimapMask;
			scrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);
		}
 
		private void MoveMap(bool toggle)
		{
			// The one map RectTransform is moved between the two parents, which keeps its content
			// and markers while the view changes.
			var parent = toggle ? bigmapParent : minimapParent;
			mapRectTransform.SetParent(parent);
			// Zero position and size delta place the map exactly on its new parent's anchors with
			// no extra offset.
			mapRectTransform.anchoredPosition = new Vector2(0, 0);
			mapRectTransform.sizeDelta = new Vector2(0, 0);
		}
 
		private void ToggleSizeChange(bool toggle)
		{
			if (toggle) EnableSizeChange();
			else DisableSizeChange();
		}
 
		private void EnableSizeChange() => StartCoroutine(ChangeSizeCoroutine());
 
		private IEnumerator ChangeSizeCoroutine()
		{
			prevTouchDistance = 0f;
			prevVector = new Vector2();
			bool throwOff = true;
			while (true)
			{
				if (Input.touchCount >= 2)
				{
					scrollRect.horizontal = false;
					scrollRect.vertical = false;
 
					var touchPosition0 = Input.touches[0].position;
					var touchPosition1 = Input.touches[1].position;
					var newVector = touchPosition0 - touchPosition1;
					var newTouchDistance = newVector.magnitude;
                    
					// The first frame of a gesture only records a baseline. The continue returns
					// to the loop top in the same frame, where the same touches give zero deltas,
					// so nothing moves yet.
					if (throwOff)
					{
						prevTouchDistance = newTouchDistance;
						prevVector = newVector;
						throwOff = false;
						continue;
					}
                    
					var deltaDistance = newTouchDistance - prevTouchDistance;
					// The sign of the cross product's z gives the turn direction: if the fingers
					// turn 10 degrees counterclockwise, the z is negative, deltaAngle is -10, and
					// the map is rotated by +10, following the fingers.
					var deltaAngle = Mathf.Sign(Vector3.Cross(newVector, prevVector).z) * Vector2.Angle(prevVector, newVector);
					
					if(Mathf.Abs(deltaAngle) > angleThreshold)
					
						mapRectTransform.localRotation = mapRectTransform.localRotation * Quaternion.Euler(0, 0, -deltaAngle);
					
					if (Mathf.Abs(deltaDistance) > distanceThreshold)
					{
						// Example: at scale 1, a 20-pixel spread over a 0.02 s frame with
						// multiplier 0.5 gives 1.2, which is then clamped to the range from
						// normalMapScale to maxMapScale.
						var targetScale = Mathf.Clamp(mapRectTransform.localScale.x + deltaDistance * Time.deltaTime * scaleSpeedMultiplier, normalMapScale, maxMapScale);
						var resultScale = new Vector3(targetScale, targetScale, targetScale);
						mapRectTransform.localScale = resultScale;
					}
					// The baseline is updated every frame even when nothing was applied, so slow
					// gestures below the thresholds never build up.
					prevTouchDistance = newTouchDistance;
					prevVector = newVector;
				}
				else
				{
					// Lifting a finger resets the baseline for the next gesture and gives dragging
					// back to the scroll view.
					throwOff = true;
					scrollRect.horizontal = true;
					scrollRect.vertical = true;
				}
				yield return null;
			}
		}

		private void DisableSizeChange()
		{
			// Stops every coroutine on this component, which ends the gesture loop.
			StopAllCoroutines();
			mapRectTransform.localScale = new Vector3(normalMapScale, normalMapScale, normalMapScale);
			mapRectTransform.localRotation = Quaternion.identity;
		}
	}
}
