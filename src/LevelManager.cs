/*
 * Tracks the player's level and experience, saving both in ObscuredPrefs; each level needs 500 +
 * 300 × level points.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelManager : MonoBehaviour {

	public int player_lever;
	public int player_exp;
	public int max_exp;

	void Start () {
		// A stored level of 0 means nothing has been saved yet, so play starts at level 1, which
		// needs 800.
		if (ObscuredPrefs.GetInt ("PlayerLevel") == 0) {
			ObscuredPrefs.SetInt ("PlayerLevel", 1);
		}
		player_lever = ObscuredPrefs.GetInt ("PlayerLevel");
		player_exp = ObscuredPrefs.GetInt ("PlayerExp");
		max_exp = 500 + player_lever*300;
	}

	public void AddExp(int exp){
			player_exp += exp;
		ObscuredPrefs.SetInt ("PlayerExp", player_exp);

		// At most one level is gained per call. For example, level 1 at 700 plus 2000 gives level
		// 2 with 1900 carried over, above its 1100 threshold.
		if (player_exp >= max_exp) {

			int leftover_exp = player_exp - max_exp;
			player_lever +=1;
			max_exp = 500 + player_lever*300;
			player_exp = leftover_exp;
			ObscuredPrefs.SetInt ("PlayerLevel",player_lever);
			ObscuredPrefs.SetInt ("PlayerExp",player_exp);
			LevelReachedCallback ();

		}
	}

	public void LevelUp(int levels){
		player_lever += levels;
		player_exp = 0;
		ObscuredPrefs.SetInt ("PlayerLevel",player_lever);
		ObscuredPrefs.SetInt ("PlayerExp",player_exp);
		LevelReachedCallback();
	}

	public void LevelReachedCallback(){
		print("Player Level: " + player_lever);
	}
}
