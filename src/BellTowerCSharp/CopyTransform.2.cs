/*
 * Each frame snaps this object's world position and rotation to those of target. With no target,
 * the transform stays where it is.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace BellTowerCSharp
{
    public class CopyTransform : MonoBehaviour
    {
        private void Update()
        {
            if(target)
            {
                transform.position = target.transform.position;
                transform.transform.rotation = target.transform.rotation;
            }
        }

        public GameObject target;
    }
}
