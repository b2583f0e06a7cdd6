/*
 * Labels a race marker's billboard with its type and reward, and passes its lap count to the race.
 * It asks the gameplay UI to offer or close that race as the player's collider enters or leaves.
 */
using UnityEngine;

public class MapEvent : MonoBehaviour {

	public Gameplay_UI game_manager;
	public int event_index;
	public string event_type;
	public int reward;
	public TextMesh title;
	public TextMesh info;
	public Transform billboard;
	public Transform player;
	public Race race;
    public int laps;

	void Start () {
		title.text = event_type + " RACE";
		info.text = "REWARD: " + reward + " C";
        race.laps = laps;
	}
	
	void FixedUpdate () {
	billboard.transform.LookAt(Camera.main.transform);
	}

	void OnTriggerEnter(Collider other){
		// Only colliders whose parent is tagged Player count.
		if(other.transform.parent && other.transform.parent.CompareTag("Player")){
			game_manager.ShowRaceConfirmation(race, this);
		}
	}

	void OnTriggerExit(Collider other){
		if(other.transform.parent && other.transform.parent.CompareTag("Player")){
			game_manager.CloseRaceConfirmation();
		}
	}
}
