using UnityEngine;
using UnityEngine.Networking;

public class VF2ServerSpawner : MonoBehaviour
{
    public string prefabPath = "";

    /// <summary>
    /// On the server, spawns the prefab as a child of this object and networks it; the spawner
    /// component removes itself on every peer (the object stays, holding the spawned child).
    /// </summary>
    public void OnEnable()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Spawn(Object.Instantiate(Resources.Load<GameObject>(prefabPath), base.transform, false));
        }
        Object.Destroy(this);
    }
}
