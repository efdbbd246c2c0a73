/*
 * Scales this object once at start by a random factor between the two multipliers.
 */
using UnityEngine;

namespace PriraTix;
public class RandomizedScale : MonoBehaviour
{
	public float multiplierMinimum = 0.75f;
    public float multiplierMaximum = 1.25f;

	private void Start()
	{
		transform.localScale *= Random.Range(multiplierMinimum, multiplierMaximum);
	}
}
