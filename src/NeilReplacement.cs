/*
 * Replaces a player's body with a model from NeilAssets and holds it at the uniform scale
 * NeilAssets gives for the controller. The scale is set when model scripts are added, and after
 * any unusable scale the dead body is also reset each LateUpdate.
 */
using UnityEngine;
using ModelReplacement;

namespace NeilModel
{
    public class NeilReplacement : BodyReplacementBase
    {
        /// <summary>
        /// Static, so one instance's unusable scale turns on dead-body checks for every instance;
        /// nothing shown clears it.
        /// </summary>
        private static bool apiScaleUnusable = false;
        private bool scaleReported = false;

        protected override GameObject LoadAssetsAndReturnModel()
        {
            return NeilAssets.GetTemplate(controller);
        }

        protected override void AddModelScripts()
        {
            EnforceScale(replacementModel);
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            if (apiScaleUnusable && replacementDeadBody != null)
            {
                EnforceScale(replacementDeadBody);
            }
        }

        private void EnforceScale(GameObject model)
        {
            if (model == null)
            {
                return;
            }

            float scale = NeilAssets.GetScale(controller);

            Vector3 current = model.transform.localScale;
            bool usable = !float.IsNaN(current.x) && !float.IsInfinity(current.x) && current.x > 0f;
            if (!usable)
            {
                apiScaleUnusable = true;
            }

            // Allows 1% per axis: with scale 1.5 the limit is 0.015, so an x of 1.52 gets reset.
            if (!usable || Mathf.Abs(current.x - scale) > scale * 0.01f || Mathf.Abs(current.y - scale) > scale * 0.01f || Mathf.Abs(current.z - scale) > scale * 0.01f)
            {
                if (!scaleReported)
                {
                    // Set first so the message is logged once per instance.
                    scaleReported = true;
                    Plugin.Log.LogInfo("API scale was " + current.x.ToString("0.000") + ", using " + scale.ToString("0.000") + ".");
                }
                model.transform.localScale = new Vector3(scale, scale, scale);
            }
        }
    }
}
