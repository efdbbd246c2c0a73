/*
 * Each frame snaps this object's world position and rotation to target, while target exists.
 */
using UnityEngine;

namespace BellTowerCSharp {
public class CopyTransform : MonoBehaviour
{
	public GameObject target;

	private void Update()
	{
		if (target)
		{
			base.transform.position = this.target.transform.position;
			base.transform.rotation = this.target.transform.rotation;
		}
	}
}
}
