/*
 * Inspector-editable pair: an Animator state name and how many seconds to play it.
 */
using UnityEngine;

[System.Serializable]
public class AnimationInformation
{
    [SerializeField] private string animationName;
    [SerializeField] private float animationTime;

    public string AnimationName => animationName;
    public float AnimationTime => animationTime;
}
