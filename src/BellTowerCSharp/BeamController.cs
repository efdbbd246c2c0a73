/*
 * Each frame, in the editor too, draws the line as two points from this object to endPoint.
 */
using UnityEngine;

namespace BellTowerCSharp {
    [ExecuteAlways]
    public class BeamController : MonoBehaviour {
        public Transform endPoint;
        public LineRenderer lineRenderer;

        void Update() {
            this.lineRenderer.SetPositions(new Vector3[] {
                transform.position,
                endPoint.transform.position
            });
        }
    }
}
