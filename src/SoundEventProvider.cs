/*
 * At Start, points the target event component at an event reference loaded from Resources by path.
 */
using UnityEngine;

public class SoundEventProvider : MonoBehaviour
{
    public string path;

    public AkEvent target;

    private void Start()
    {
        target.data.WwiseObjectReference = Resources.Load<WwiseEventReference>(path);
    }
}
