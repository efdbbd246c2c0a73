/*
 * On wake, copies the Lemurian body prefab's camera parameters onto the assigned camera target,
 * which must already be set at that point.
 */
using UnityEngine;
using RoR2;

namespace BribeVel
{
    public class TestMonsterAssignment : MonoBehaviour
    {
        public CameraTargetParams cameraTargetParamsTarget;

        private void Awake()
        {
            cameraTargetParamsTarget.cameraParams = Resources.Load<GameObject>("prefabs/characterbodies/LemurianBody").GetComponent<CameraTargetParams>().cameraParams;
        }
    }
}
