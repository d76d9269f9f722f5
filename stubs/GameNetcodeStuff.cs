// Stand-in for the game's player class: only the member that src/ reads, the player's skinned
// body, whose bones are the rig the plugin measures.
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public SkinnedMeshRenderer thisPlayerModel;
    }
}
