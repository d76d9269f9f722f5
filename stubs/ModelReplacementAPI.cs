// Stand-in for ModelReplacementAPI, the library that swaps a player's body for a model while he
// wears a given suit. It holds only the members that src/ calls and one for the host to dress a
// player; the API's rendering and animation are not rebuilt.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ModelReplacement
{
    public static class ModelReplacementAPI
    {
        private static readonly Dictionary<string, Type> suits = new Dictionary<string, Type>();

        public static void RegisterSuitModelReplacement(string suitNameToReplace, Type type)
        {
            suits[suitNameToReplace] = type;
        }

        // The host's part: the game puts a suit on a player. A registered suit brings its body
        // replacement; any other leaves the player as he is.
        public static void WearSuit(PlayerControllerB player, string suitName)
        {
            if (suits.TryGetValue(suitName, out Type type))
            {
                player.gameObject.AddComponent(type);
            }
        }
    }

    public abstract class BodyReplacementBase : MonoBehaviour
    {
        public PlayerControllerB controller;
        public GameObject replacementModel;
        public GameObject replacementDeadBody;

        protected abstract GameObject LoadAssetsAndReturnModel();

        protected virtual void AddModelScripts()
        {
        }

        // The API drives the model from the player's animation here; that is not rebuilt.
        public virtual void LateUpdate()
        {
        }

        private void Awake()
        {
            controller = GetComponent<PlayerControllerB>();
            replacementModel = Object.Instantiate(LoadAssetsAndReturnModel());
            replacementModel.SetActive(true);
            AddModelScripts();
        }
    }
}

namespace ModelReplacement.AvatarBodyUpdater
{
    public class OffsetBuilder : MonoBehaviour
    {
        public Vector3 rootPositionOffset;
        public bool GenerateViewModel;
        public GameObject itemHolder;
    }
}
