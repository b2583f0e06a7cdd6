/*
 * Plays a scripted camera move. StartAnimation places this rig at the given pose, parents the
 * camera to it and plays the Animator state named in the chosen animationInformations entry for
 * that entry's time, with the CAM controller and game UI switched off. After the wait, the camera
 * is moved to the rig's position and unparented, and control and UI return. A new StartAnimation
 * stops a running one first; the stopped one's restore steps never run, and the new one performs
 * them when it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SinematicCameraController : MonoBehaviour
{
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private GameObject gameUI;
    [SerializeField] private CAM cameraController;
    [SerializeField] private Animator camAnimator;
    [SerializeField] private AnimationInformation[] animationInformations;

    private Vector3 startAnimationPosition;
    private Quaternion startAnimationRotation;

    private int currentAnimationIndex;

    public float GetAnimationTime(int animationIndex)
    {
        return animationInformations[animationIndex].AnimationTime;
    }

    public void StartAnimation(int animationIndex, Vector3 newStartAnimationPosition, Quaternion newStartAnimationRotation)
    {
        StopAllCoroutines();
        startAnimationPosition = newStartAnimationPosition;
        startAnimationRotation = newStartAnimationRotation;
        currentAnimationIndex = animationIndex;
        StartCoroutine(Animation());
    }
    
    private IEnumerator Animation()
    {
        cameraController.enabled = false;
        gameUI.SetActive(false);
        transform.position = startAnimationPosition;
        transform.rotation = startAnimationRotation;
        cameraTransform.SetParent(transform);
        
        MoveCameraInStartPosition();

        camAnimator.enabled = true;
        camAnimator.Play(animationInformations[currentAnimationIndex].AnimationName);
        // The wait uses AnimationTime rather than the clip's own length, so the camera is released
        // at that time whatever the clip's duration.
        yield return new WaitForSeconds(animationInformations[currentAnimationIndex].AnimationTime);
        camAnimator.enabled = false;
        
        MoveCameraInStartPosition();
        cameraTransform.SetParent(null);
        cameraController.enabled = true;
        gameUI.SetActive(true);
    }

    private void MoveCameraInStartPosition()
    {
         cameraTransform.position = transform.position;
         cameraTransform.localRotation = default(Quaternion);
    }
}
