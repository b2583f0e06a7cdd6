/*
 * Serializable data for one level (time limit, points needed, coin reward, map index and optional
 * prize), edited as an element of the LevelsSO array and read by the menu and the level UI through
 * its properties.
 */
using System;

using UnityEngine;

using UnityTemplateProjects.LootboxMechanic.Data;

namespace Levels
{
	[Serializable]
	public class Level
	{
		[SerializeField]
		private int timeInSeconds;
		[SerializeField]
		private int pointsToWin;
		[SerializeField]
		private int coinsReward;
		[SerializeField]
		private int mapIndex;
		[SerializeField]
		private Prize prize;

		public int TimeInSeconds { get => timeInSeconds; set => timeInSeconds = value; }
		public int PointsToWin { get => pointsToWin; set => pointsToWin = value; }
		public int CoinsReward { get => coinsReward; set => coinsReward = value; }
		public int MapIndex { get => mapIndex; set => mapIndex = value; }
		public Prize Prize { get => prize; set => prize = value; }
	}
}
