namespace Games_Logic.Common.UITool
{
    using Spine.Unity;
    using UnityEngine;

    /// <summary>
    /// Drives a Spine skeleton's material, on the MeshRenderer beside it, as an NGUI widget.
    /// </summary>
    public class UIParticle_Skeleton : UIParticle_Renderer
    {
        public void Init(SkeletonRenderer skeletonRenderer, bool enableOriginMode)
        {
            Init(skeletonRenderer.GetComponent<MeshRenderer>(), enableOriginMode, 0);
        }
    }
}
