/*
 * Holds mod and car name lists, loaded mod objects and per-car Car_Info records (scale, front and
 * rear base, Z and Y values, part names) set in the Inspector. It runs no logic of its own, as
 * Awake is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

public class Mod_Manager : MonoBehaviour
{
    public List<string> mod_list = new List<string>();
    public List<string> car_list = new List<string>();
    public List<GameObject> mods = new List<GameObject>();

    public List<Car_Info> car_info;
    /// <summary>
    /// Serializable so each Car_Info entry in car_info can be edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public class Car_Info
    {
        public bool mod_active;
        public string name;
        public float scale;
        public float frontbase;
        public float rearbase;
        public float frontZ;
        public float rearZ;
        public float frontY;
        public float rearY;
        public string[] parts;
    }

    public Transform model_transform;
    public Material[] default_materials;
    public string mod_path;
    public string current_mod_loading;

    void Awake ()
    {
        
    }
                       
}
