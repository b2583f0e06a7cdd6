/*
 * Asset holding two sprite arrays, one for customization parts and one for wheels, exposed
 * read-only.
 */
using UnityEngine;

namespace UnityTemplateProjects
{
	[CreateAssetMenu(fileName = "IconsToMisteryBox", menuName = "ScriptableObjects/IconsToMisteryBox", order = 0)]
	public class IconsToMisteryBox : ScriptableObject
	{
		[SerializeField]
		private Sprite[] customizationPartsSprites;
		[SerializeField]
		private Sprite[] wheelSprites;


		public Sprite[] CustomizationPartsSprites => customizationPartsSprites;
		public Sprite[] WheelSprites => wheelSprites;
	}
}
