/*
 * Each frame, also in the editor, sets the line renderer's two points to this object's position
 * and endPoint's position, so the line follows both ends as they move.
 */
using UnityEngine;
using UnityEngine.Networking;

// BeamController
namespace BellTowerCSharp
{
    [ExecuteAlways]
    public class BeamController : MonoBehaviour
    {
        private void Update()
        {
            this.lineRenderer.SetPositions(new Vector3[]
            {
                base.transform.position,
                this.endPoint.transform.position
            });
        }

        public Transform endPoint;

        public LineRenderer lineRenderer;
    }
}
