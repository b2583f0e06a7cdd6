/*
 * Keeps sky traffic around the player: Start spawns trafficDensity random prefabs ahead of the
 * Player-tagged car. FixedUpdate moves any SkyCar that falls outside a speed-scaled zone back in
 * front of the player, with a new height, speed and colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkyTraffic : MonoBehaviour
{
    public Car player;
    public int trafficDensity;
    public GameObject[] prefabs;
    public SkyCar[] trafficCars;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // The player is looked up after the first frame ends; the list gathered after spawning
        // holds every SkyCar in the scene, not only the ones spawned here.
        yield return new WaitForEndOfFrame();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
        for (int i = 0; i < trafficDensity; i++)
        {
            Instantiate(prefabs[Random.Range(0, prefabs.Length)], player.transform.position + player.transform.forward * Random.Range(0, 100) + player.transform.right * Random.Range(-120, 120), Quaternion.Euler(0, Random.Range(0f, 360f), 0));
        }
        trafficCars = FindObjectsOfType<SkyCar>();

    }

    void FixedUpdate()
    {
        for (int i = 0; i < trafficCars.Length; i++)
        {
            // The zone centre sits 50+Speed ahead with a radius of 130+2.2×Speed: at Speed 0 that
            // is 50 ahead and 130 across, at Speed 50 it is 100 ahead and 240. Recycled cars are
            // placed 100+2×Speed ahead.
            if(Vector3.Distance(trafficCars[i].transform.position, player.transform.position + player.transform.forward * (50 + player.Speed*1)) > 130 + player.Speed*2.2f)
            {
                trafficCars[i].transform.position = player.transform.position + player.transform.forward * (100 + player.Speed*2) + player.transform.right * Random.Range(-50, 50);
                trafficCars[i].transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);
                trafficCars[i].SetDestination();
            }
        }
    }
}
