/*
 * Runs a race over the children of checkpoints, in order. StartRace resets counters and starts a
 * countdown coroutine that gathers every Car, releases them on GO and starts the clock.
 * NextCheckpoint, called with a car and a checkpoint index, advances that car's checkpoint and lap
 * and puts it into WaitMode when it finishes; only the player's finish reaches game_manager and
 * stops timing. FixedUpdate recomputes the player's place on each physics step. A race_type of
 * "Circuit" loops laps times; any other value ends at the last checkpoint.
 */
using UnityEngine;
using UnityEngine.UI;
using Dreamteck.Splines;
using System.Collections;
using Photon.Pun;

public class Race : MonoBehaviour
{
    public string race_type;
    public GameObject roadLine;
    public bool another_scene;
    public Transform spawn_points;
    public Transform checkpoints;
    public Transform path;
    public int checkpoint;
    public bool started, finished;
    public int lap;
    public int laps;
    public int player_place;
    public Car[] cars;
    public Car player_car;
    public Gameplay_UI game_manager;
    public float race_time;
    public bool race_started;
    /// <summary>
    /// player_car and game_manager must be set before calling. race_started stays false until GO,
    /// so placing and the timer stay idle through the countdown.
    /// </summary>
    public void StartRace()
    {
        race_started = false;
        player_place = 0;
        race_time = 0;
        lap = 1;
        checkpoint = 0;
        for (int i = 0; i < checkpoints.childCount; i++)
        {
            checkpoints.GetChild(i).gameObject.SetActive(true);
        }
        StartCoroutine(start_race());



    }

    /// <summary>
    /// Timeline from the call: cars are collected at 0.1 s, the title shows 3 at 2.1 s, 2 at 3.1 s
    /// and 1 at 4.1 s, GO at 5.1 s releases the cars and starts timing, and the title clears at 6.1
    /// s.
    /// </summary>
    IEnumerator start_race()
    {
        game_manager.DeactivateMapCheckpoint(0);
        yield return new WaitForSeconds(0.1f);
        // Only cars present after the 0.1 s wait take part in placing, and each of them, the
        // player included, starts on lap 1.
        cars = FindObjectsOfType<Car>();
        foreach (Car car in cars)
        {
            car.lap = 1;
            if (race_type == "Circuit")
            {
                car.circuit_race = true;
            }
        }
        yield return new WaitForSeconds(2f);
        game_manager.race_title.text = "3";
        yield return new WaitForSeconds(1);
        game_manager.race_title.text = "2";
        yield return new WaitForSeconds(1);
        game_manager.race_title.text = "1";
        yield return new WaitForSeconds(1);
        game_manager.race_title.text = "GO";
        // Clearing WaitMode matters for placing as well as driving, because a rival still in
        // WaitMode counts as finished and ahead.
        foreach (Car car in cars)
        {
            car.WaitMode = false;
            car.EBrakeValue = 0;
        }
        // The player's checkpoint goes back to 0 and the GPS points at the first checkpoint;
        // rivals' checkpoint values are not reset here.
        player_car.checkpoint = 0;
        game_manager.gps_target = checkpoints.GetChild(player_car.checkpoint);
        race_started = true;
        yield return new WaitForSeconds(1);
        game_manager.race_title.text = "";
    }


    /// <summary>
    /// Place counts the rivals ahead: one that has finished (and waits), a higher lap, a later
    /// checkpoint on the same lap, or the same checkpoint but closer to it.
    /// </summary>
    public void FixedUpdate()
    {
        if (!finished && race_started)
        {
           
            // Example with four cars: a rival on lap 2 while the player is on lap 1 adds 1; a
            // rival on the same lap at checkpoint 5 against the player's 3 adds 1; a rival at the
            // same checkpoint 10 m from it while the player is 15 m away adds 1. That gives place
            // 4, and a rival on a lower lap or an earlier checkpoint adds nothing.
            player_place = 1;
            for (int i = 0; i < cars.Length; i++)
            {
                if (cars[i] != player_car)
                {
                    // A rival in WaitMode has finished, so it counts as ahead whatever its lap.
                    if (cars[i].lap > player_car.lap || cars[i].WaitMode)
                    {
                        player_place++;
                    }
                    else
                    {
                        if (cars[i].lap == player_car.lap)
                        {
                            if (cars[i].checkpoint > player_car.checkpoint)
                            {
                                player_place++;
                            }

                            if (cars[i].checkpoint == player_car.checkpoint)
                            {
                                // Ties on lap and checkpoint go to whichever car is nearer the
                                // checkpoint it is heading for; an equal distance leaves the rival
                                // behind.
                                if (Vector3.Distance(cars[i].transform.position,
                                        checkpoints.GetChild(cars[i].checkpoint).position)
                                    < Vector3.Distance(player_car.transform.position,
                                        checkpoints.GetChild(player_car.checkpoint).position))
                                {
                                    player_place++;
                                }
                            }
                        }
                    }
                }
            }
        }

        if (race_started && !finished)
        {
            // Adds 0.02 per physics step, which equals seconds at Unity's default fixed timestep
            // of 0.02 s; it stops once the player finishes.
            race_time += 0.02f;
        }
    }

    public void NextCheckpoint(Car car_target, int c_index)
    {
        // A trigger for any checkpoint other than the car's current one is ignored, so checkpoints
        // count only in order and touching one again does nothing.
        if (car_target.checkpoint == c_index)
        {
            // For any checkpoint before the last, the car advances; for the player, the GPS is
            // retargeted and the map marker for the next index is updated.
            if (car_target.checkpoint < checkpoints.childCount - 1)
            {
                car_target.checkpoint++;
                if (car_target == player_car)
                {
                    game_manager.gps_target = checkpoints.GetChild(player_car.checkpoint);
                    game_manager.DeactivateMapCheckpoint(c_index + 1);
                }
            }
            else
            {
                if (race_type == "Circuit")
                {
                    // With laps set to 3, reaching the last checkpoint on laps 1 and 2 wraps to
                    // checkpoint 0 and raises lap; on lap 3 the car finishes.
                    if (car_target.lap < laps)
                    {
                        car_target.checkpoint = 0;
                        if (car_target == player_car)
                        {
                            game_manager.gps_target = checkpoints.GetChild(player_car.checkpoint);
                            game_manager.DeactivateMapCheckpoint(0);
                        }

                        car_target.lap++;
                    }
                    else
                    {

                        // Finishing puts the car in WaitMode, so FixedUpdate counts it as ahead.
                        // For the player, Finish gets the place computed on the last physics step.
                        car_target.WaitMode = true;
                        if (car_target == player_car)
                        {
                            game_manager.gps_target = null;
                            game_manager.Finish(player_place, race_time);
                            // Set when the player finishes, which stops the timer and placing; a
                            // rival's finish only stops that rival.
                            finished = true;
                        }
                    }
                }
                else
                {

                    car_target.WaitMode = true;
                    if (car_target == player_car)
                    {
                        game_manager.gps_target = null;
                        game_manager.Finish(player_place, race_time);
                        finished = true;
                    }
                }
            }
        }
    }
}
