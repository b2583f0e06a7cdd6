/*
 * Holds sprite arrays grouped by category, with no behavior of its own.
 */
using UnityEngine;

public class Vinyls: MonoBehaviour {

	public Sprite[] shapes;
	public Sprite[] numbers;
	public Sprite[] logos;
	public Sprite[] patterns;
	public Sprite[] other;
	public Sprite[] emojis;
}
