/*
 * Holds the references for one cell of the level carousel. MenuLevelController scales
 * SizePanelRectTransform by how far CellRectTransform sits from the viewport centre, shows Cover
 * on locked levels and CheckMark on levels before the last unlocked one, and rebinds LevelButton
 * to select the level.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Levels
{
    public class LevelCell : MonoBehaviour
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text title;
        [SerializeField]
        private GameObject cover;
        [SerializeField]
        private GameObject checkMark;
        [SerializeField]
        private Button levelButton;
        [SerializeField]
        private RectTransform sizePanelRectTransform;
        [SerializeField]
        private RectTransform cellRectTransform;

        public RectTransform SizePanelRectTransform => sizePanelRectTransform;
        public RectTransform CellRectTransform => cellRectTransform;
        public Image Icon { get => icon; set => icon = value; }
        public Text Title { get => title; set => title = value; }
        public GameObject Cover => cover;
        public GameObject CheckMark => checkMark;
        public Button LevelButton { get => levelButton; set => levelButton = value; }
    }

}
