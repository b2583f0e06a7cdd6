/*
 * Asset holding names; each read of GetRandomName picks one entry, each with equal chance.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "NamesList", menuName = "ScriptableObjects/Names", order = 0)]
public class NamesSO : ScriptableObject
{
    [SerializeField]
    private string[] names;

    public string GetRandomName => names[UnityEngine.Random.Range(0, names.Length)];
}
