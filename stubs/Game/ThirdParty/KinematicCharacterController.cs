// Stand-in for Kinematic Character Controller (namespace KinematicCharacterController), the
// character motor library the game ships: the motor keeps its grounding state. No movement is
// simulated. Not the library (see README).
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CharacterGroundingReport GroundingStatus;

        /// <summary>Leaves the ground now.</summary>
        public void ForceUnground(float time = 0.1f)
        {
            GroundingStatus.FoundAnyGround = false;
            GroundingStatus.IsStableOnGround = false;
        }
    }
}
