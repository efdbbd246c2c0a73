using UnityEngine;
using UnityEngine.Networking;

public class VF2ServerSpawner : MonoBehaviour
{
    public string prefabPath = "";

    /// <summary>
    /// On the server, spawns the prefab as a child of this object and networks it; the spawner
    /// destroys itself on every peer.
    /// </summary>
    public void OnEnable()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Spawn(Object.Instantiate(Resources.Load<GameObject>(prefabPath), base.transform, false));
        }
        Object.Destroy(base.gameObject);
    }
}
