/*
 * Runs the startup loading screen. It caps the frame rate, sets a default volume, and creates the
 * global manager if none exists. It then shows a controller banner and finally loads the menu
 * scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using CodeStage.AntiCheat.ObscuredTypes;

public class Launch_Loading : MonoBehaviour {

	public GameObject global_manager;
	public ControlsManager controlManager;
	public Text loading_progress;
	public Transform loading_icon;
	public bool controller_connected;
	public RectTransform controller_connection;
	public Text controller_name;

	void Awake () {
		Application.targetFrameRate = 60;

		// The NewVolume flag makes the master volume default apply only while the flag is not yet
		// 1, normally just on the first launch.
		if (ObscuredPrefs.GetInt ("NewVolume") != 1) {
			ObscuredPrefs.SetFloat ("MasterVolume", 1);
			ObscuredPrefs.SetInt ("NewVolume", 1);
		}

		// Spawning is skipped when a LevelManager already exists, so re-entering this scene does
		// not add a second persistent manager.
		if(!FindObjectOfType<LevelManager>()){
			DontDestroyOnLoad(Instantiate(global_manager, Vector3.zero, Quaternion.identity));
		}

		controlManager = FindObjectOfType<ControlsManager> ();
	}

	IEnumerator  Start(){
		ShowProgressText("Loading...");

		yield return new WaitForSeconds(1);
        if (Gamepad.current != null)
        {
            controller_connected = true;
			controller_name.text = Gamepad.current.name;
        }
        else
        {
            controller_connected = false;
        }

		// The banner shows for 5 seconds, then hides. The menu load starts 10 seconds later, after
		// LoadGarage's extra second, about 17 seconds after Start.
		yield return new WaitForSeconds(5);
		controller_connected = false;
		yield return new WaitForSeconds(10);
		Mods_done();
	}

     public void Mods_done()
    {
       StartCoroutine(LoadGarage());
    }

	IEnumerator LoadGarage(){
		yield return new WaitForSeconds(1);
		ShowProgressText ("Loading garage...");
		Application.LoadLevelAsync("menu");
	}

	public void ShowProgressText(string text){
		loading_progress.text = text;
	}

	public void FixedUpdate () {
		loading_icon.Rotate(0,0,-8);
		if (controller_connected) {
			// Each fixed step moves the banner 14% of the remaining distance toward y 60 (shown)
			// or -50 (hidden).
			controller_connection.anchoredPosition = new Vector2(controller_connection.anchoredPosition.x, Mathf.Lerp (controller_connection.anchoredPosition.y, 60f, 0.14f));
		} else {
			controller_connection.anchoredPosition = new Vector2(controller_connection.anchoredPosition.x, Mathf.Lerp (controller_connection.anchoredPosition.y, -50f, 0.14f));
		}
	}
}
