/*
 * Runs a timed score-challenge level. On start it destroys itself when no level is active.
 * Otherwise it freezes the car, forces drift mode, waits out a tutorial popup on the first level,
 * plays a camera move onto the car and shows the level UI. Three seconds later it releases the car
 * and starts a countdown that compares the drift score with the level's target until it ends in a
 * win or a lose popup. The current level index and the win flag live in the shared LevelsSO asset,
 * and reload and menu actions go through Gameplay_UI.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace Levels
{
    public class GameLevelContorller : MonoBehaviour
    { 
        [SerializeField] private GameLevelUI gameLevelUi;
        [SerializeField] private Gameplay_UI gameplayUi;
        [SerializeField] private LevelsSO levelsSo;
        [SerializeField] private Transform[] spawns;
        [SerializeField] private SinematicCameraController sinematicCameraController;
        /// <summary>
        /// These accessors return -1 or null while no level is running.
        /// </summary>
        public int CurentLevelIndex => LevelIsOnNow ? levelsSo.CurrentPlayableLevelIndex : -1;
        
        public Level CurrentLevel => LevelIsOnNow ? levelsSo.Levels[levelsSo.CurrentPlayableLevelIndex] : null;
        /// <summary>
        /// The spawn is picked by the level's MapIndex, not by the level index, so spawns needs an
        /// entry for every map index the levels use.
        /// </summary>
        public Transform PlayerSpawn => LevelIsOnNow ? spawns[CurrentLevel.MapIndex] : null;
        public bool LevelIsOnNow => levelsSo.LevelIsOnNow;
        public int SecondsToEndLevel { get; private set; }

        /// <summary>
        /// Adds the banked drift total to the drift still in progress and truncates to int, so
        /// points not yet banked already count toward the target.
        /// </summary>
        public int Score => (int) (gameplayUi.total_drift_score + gameplayUi.drift_score);
        
        private IEnumerator Start()
        {
            if (!LevelIsOnNow)
            {
                Destroy(gameObject);
                yield break;
            }
            
            // The setup below runs one frame later, after the other objects in the scene have had
            // their own Start.
            yield return null;
            
            gameplayUi.DisableEvents();
            gameplayUi.car.WaitMode = true;
            if (!gameplayUi.drift_mode_global)
                gameplayUi.SetDriftMode();
            
            // The popup is raised only for level index 0, and the loop then waits until the UI
            // clears the flag.
            gameLevelUi.TutorialPopupActive = levelsSo.CurrentPlayableLevelIndex == 0;
            while (gameLevelUi.TutorialPopupActive) yield return null;
            
            var tr = gameplayUi.car.gameObject.transform;
            // The camera target sits 0.3 units above the car along its up axis, facing the car's
            // forward direction with world up kept vertical.
            var pos = tr.localPosition + tr.up * 0.3f;
            var rot = Quaternion.LookRotation(tr.forward, Vector3.up);
            
            sinematicCameraController.StartAnimation(1, pos, rot);
            
            // Waits exactly the length of animation 1 before showing the UI, then gives three more
            // seconds before the car can move.
            yield return new WaitForSeconds(sinematicCameraController.GetAnimationTime(1));
            gameLevelUi.InitializeUI();
            yield return new WaitForSeconds(3f);

            gameplayUi.car.WaitMode = false;
            StartCoroutine(LevelTimer());
        }

        private IEnumerator LevelTimer()
        {
            // A TimeInSeconds of zero or less skips the loop and goes straight to the final score
            // comparison.
            SecondsToEndLevel = CurrentLevel.TimeInSeconds;
           
            // The score is checked at the start of each second and once more when the count
            // reaches zero, so points scored in the last second still win.
            while (SecondsToEndLevel > 0)
            {
                if (Score >= CurrentLevel.PointsToWin)
                {
                    OnWin();
                    yield break;
                }
                yield return new WaitForSeconds(1);
                SecondsToEndLevel--;
            }


            if (Score >= CurrentLevel.PointsToWin)
                OnWin();
            else
                OnLose();
        }

        private void OnWin()
        {
            // The win is stored in the asset before the popup is shown, so code reading
            // PlayerWonCurrentLevel sees it from then on.
            levelsSo.PlayerWonCurrentLevel = true;
            gameLevelUi.ShowWinPopup(CurrentLevel.CoinsReward, CurrentLevel.Prize);
        }

        private void OnLose()
        {
            gameLevelUi.ShowLosePopup();
        }

        public void GoToMenu()
        {
            gameplayUi.BackToMenu();
        }

        public void RetartLevel()
        {
            gameplayUi.ReloadScene();
        }
        
        /// <summary>
        /// Does the same reload as RetartLevel.
        /// </summary>
        public void RetartLevelCallback()
        {
            gameplayUi.ReloadScene();
        }
        
        private void OnDestroy()
        {
            // OnDestroy also runs when Start destroys this object because no level is active, and
            // the null check covers a UI reference that is unassigned or already destroyed.
            if (gameLevelUi != null)
            {
                gameLevelUi.DisableElementsAndDestroy();
            }
        }
    }
}
