/*
 * In the editor only, fills index-aligned arrays of car prefab names and icons from every
 * GameObject under Resources/Cars. The prefabs are sorted by ascending Car price, so a car's
 * position in either array is its price rank.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class Car_List : MonoBehaviour {
    public string[] cars;
    public Sprite[] cars_icons;

    void Start()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            Load_Cars();
        }
    }

    void Load_Cars()
    {
        var loadedResult = Resources.LoadAll<GameObject>("Cars");
        loadedResult = loadedResult.OrderBy(x => x.GetComponent<Car>().price).ToArray();
        cars = new string[loadedResult.Length];
        cars_icons = new Sprite[cars.Length];
        for (int x = 0; x < loadedResult.Length; x++)
        {
            cars[x] = loadedResult[x].name;
            cars_icons[x] = loadedResult[x].GetComponent<Car>().car_icon;
        }
    }
}
