/*
 * At Start, points the target bank component at a bank reference loaded from Resources by path.
 */
using UnityEngine;

public class SoundBankProvider : MonoBehaviour
{
    public string path;

    public AkBank target;

    private void Start()
    {
        target.data.WwiseObjectReference = Resources.Load<WwiseBankReference>(path);
    }
}
