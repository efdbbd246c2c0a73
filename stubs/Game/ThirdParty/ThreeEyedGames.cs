// Stand-in for Decalicious (namespace ThreeEyedGames), the decal library the game ships: a decal
// holds its material. Nothing is projected. Not the library (see README).
using UnityEngine;

namespace ThreeEyedGames
{
    public class Decal : MonoBehaviour
    {
        [SerializeField] Material material;
        public Material Material { get => material; set => material = value; }
    }
}
