using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace UnityTemplateProjects.LootboxMechanic
{
    /// <summary>
    /// Awake reads scrollRect.content straight away, so a ScrollRect has to sit on this object and
    /// be assigned to the field.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class InfiniteScrollToMisteryBox : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        [Range(0, 10)]
        private float scrollSpeed;                  //Регулируемая скорость прокрутки

        [SerializeField]
        [Range(0, 15)]
        private float stopSpeed;                    //Регулируемое замедление прокрутки

        /// <summary>
        /// Measured in cells: the position jumps back this many cells each time the first cell
        /// moves to the end. With 10 cells and a value of 1 the jump is 0.1.
        /// </summary>
        [SerializeField]
        private float physicalScaleValue;           //"Длина" одной ячейки в прокрутке, для переноса её в конец, чтобы сделать прокрутку бесконечной

        [SerializeField]
        private float scrollRectWidth;

        /// <summary>
        /// Set once in Awake. For example, 10 children give 0.1.
        /// </summary>
        private float oneChildNormalizedScale;      //(1 разделить на количество ячеек в прокрутке)
        
        private readonly List<InfiniteScrollCell> infiniteScrollCells = new List<InfiniteScrollCell>(); //Список ячеек

        private Box currentBox;                     //Текущая выданная коробка
        private Prize currentPrizeWon;              //Текущий выигранный в этой попытке приз
        
        private const float NORMALIZED_SCROLL_CENTER = 0.5f; //Позиция центра прокрутки

        #region Unity Methods

        //В Awake мы заполняем список ячеек и считаем oneChildNormalizedScale
        private void Awake()
        {
            FillInfiniteScrollCellsList();

            //Заполняется один раз при создании ScrollView, так как количество ячеек не будет меняться
            var contentChildCount = scrollRect.content.childCount;

            // Zero children give float infinity here rather than an exception, so the content
            // needs at least one cell.
            oneChildNormalizedScale = 1f / contentChildCount;
        }

        #endregion

        /// <summary>
        /// Запуск бесконечной прокрутки
        /// </summary>
        /// <param name="box">Коробка, по которой будет производиться прокрутка</param>
        /// <param name="prizeWon">Призовая ячейка</param>
        /// <param name="onScrollComplete">Действие, которое будет выполнено при завершении прокрутки</param>
        public void StartScroll(Box box, Prize prizeWon, Action onScrollComplete)
        {
            currentBox = box;
            currentPrizeWon = prizeWon;

            // The cells are refilled before the coroutine starts, so the strip never shows prizes
            // left over from an earlier box.
            FillCellsWithRandomPrizesFromCurrentBox();

            // A second call restarts the spin. Two coroutines would otherwise drive the same
            // ScrollRect.
            StopAllCoroutines();

            StartCoroutine(Scroll(onScrollComplete));
        }

        /// <summary>
        /// Заполнить список ячеек бесконечной прокрутки данными
        /// </summary>
        private void FillInfiniteScrollCellsList()
        {
            //Окно прокрутки 
            var contentChildCount = scrollRect.content.childCount;

            infiniteScrollCells.Clear();
            for (int i = 0; i < contentChildCount; i++)
            {
                var cell = scrollRect.content.GetChild(i).GetComponent<InfiniteScrollCell>();

                if (cell != null)
                {
                    infiniteScrollCells.Add(cell);
                    
                    //Важно, что мы вызываем этот метод до основного цикла Scroll() 
                    cell.CalculateSizeFactor(scrollRectWidth);
                }
            }
        }
    
        /// <summary>
        /// Заполнить ячейки бесконечной прокрутки случайными призами из текущей коробки
        /// </summary>
        private void FillCellsWithRandomPrizesFromCurrentBox()
        {
            foreach (var prizeCell in infiniteScrollCells)
            {
                // Draws from the box's current prize list. An empty list makes Random.Range(0, 0)
                // return 0, and the indexer then throws.
                prizeCell.FillCell(currentBox.GetRandomPrize());
            }
        }
    
        /// <summary>
        /// Основной цикл бесконечной прокрутки
        /// </summary>
        /// <param name="onScrollComplete">Действие, которое будет выполнено при завершении прокрутки</param>
        private IEnumerator Scroll(Action onScrollComplete)
        {
            // Speed is in normalized units per second and drops linearly by stopSpeed each second.
            // A speed of 5 with stopSpeed 10 reaches 0.3 after about 0.47 s.
            var modifiedScrollSpeed = scrollSpeed;

            var stopped = false;

            //Ячейка, в которую будет помещён выигранный приз
            Transform necessaryCellTransform = null;

            while (true)
            {
                //Прокручиваем ячейки
                scrollRect.horizontalNormalizedPosition += modifiedScrollSpeed * Time.deltaTime;

                //Модифицируем скорость нормированной прокрутки
                modifiedScrollSpeed -= stopSpeed * Time.deltaTime;

                //Когда скорость упала, выбираем ячейку под приз и заполняем её выигранным призом
                if (modifiedScrollSpeed <= 0.3f && 
                    necessaryCellTransform == null)
                {
                    // The prize goes into the third cell from the end, so it still has to travel
                    // to the centre. With fewer than three children the last cell is used.
                    var index = scrollRect.content.childCount - 3;

                    if (index < 0)
                    {
                        index = scrollRect.content.childCount - 1;
                    }
                    
                    necessaryCellTransform = scrollRect.content.GetChild(index);

                    // The null check on necessaryCellTransform makes this run once, so the prize
                    // cell is filled a single time.
                    necessaryCellTransform.GetComponent<InfiniteScrollCell>()?.FillCell(currentPrizeWon);
                }

                //Останавливаем прокрутку как только скорость достигла определённого значения
                if (modifiedScrollSpeed <= 0.1f)
                {
                    // Speed is held at 0.1, not zero, so the strip keeps creeping until the prize
                    // cell reaches the centre. The end condition is only checked after a wrap.
                    modifiedScrollSpeed = 0.1f;
                    stopped = true;
                }
            
                //Каждый кадр изменяем размер ячеек в зависимости от их расстояния до центра виджета
                foreach (var cell in infiniteScrollCells)
                {
                    // This runs after the move so the scales match the position shown this frame.
                    cell.RecalculateScaleBasedOnCurrentPosition(transform.position);
                }

                //--------------------
                //Перенос ячейки из начала контента в конец, чтобы мы не видели как прокрутка прыгает, когда задевает левый
                //конец контента.
                //--------------------

                if (scrollRect.horizontalNormalizedPosition >= NORMALIZED_SCROLL_CENTER)
                {
                    // Moving the first child to the end keeps the strip endless.
                    var firstChild = scrollRect.content.GetChild(0);

                    firstChild.SetAsLastSibling();

                    //Заполнение ячейки
                    if (necessaryCellTransform == null || 
                        necessaryCellTransform != firstChild) //Если ячейка, которая сейчас уйдет за край - не призовая
                    {
                        firstChild.GetComponent<InfiniteScrollCell>()?.FillCell(currentBox.GetRandomPrize());
                    }

                    // This offsets the moved child. With 10 cells and physicalScaleValue 1 the
                    // position becomes 0.5 - 0.1 = 0.4.
                    scrollRect.horizontalNormalizedPosition = NORMALIZED_SCROLL_CENTER - physicalScaleValue * oneChildNormalizedScale;                

                    //Прокрутка завершается, когда она остановилась и призовая ячейка оказалась в центре
                    var contentCenterCell = scrollRect.content.GetChild(scrollRect.content.childCount / 2 - 1);

                    if (stopped && contentCenterCell == necessaryCellTransform)
                    {
                        onScrollComplete?.Invoke();
                        break;
                    }                
                
                    // After a wrap the coroutine yields twice, so the next move comes one frame
                    // later.
                    yield return null;
                }

                //--------------------

                yield return null;
            }
        }
    }
}
