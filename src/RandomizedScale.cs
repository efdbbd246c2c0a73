/*
 * At Start, multiplies the local scale by one random factor between multiplierMinimum and
 * multiplierMaximum, keeping proportions.
 */
using UnityEngine;

public class RandomizedScale : MonoBehaviour
{
    public float multiplierMinimum = 0.75f;

    public float multiplierMaximum = 1.25f;

    private void Start()
    {
        base.transform.localScale *= Random.Range(multiplierMinimum, multiplierMaximum);
    }
}
