/*
 * Holds a post-processing Volume reference; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class AutoDOF : MonoBehaviour
{
    public Volume volume;

    void Start()
    {

    }

    void Update()
    {

    }


}
