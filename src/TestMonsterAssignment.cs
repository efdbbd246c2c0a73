/*
 * Copies the Lemurian body's camera parameters onto the assigned CameraTargetParams when this
 * component wakes.
 */
using UnityEngine;
using RoR2;

public class TestMonsterAssignment : MonoBehaviour
{
    public CameraTargetParams cameraTargetParamsTarget;

    private void Awake()
    {
        cameraTargetParamsTarget.cameraParams = Resources.Load<GameObject>("prefabs/characterbodies/LemurianBody").GetComponent<CameraTargetParams>().cameraParams;
    }
}
