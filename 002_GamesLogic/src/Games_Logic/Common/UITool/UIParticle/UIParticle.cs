namespace Games_Logic.Common.UITool.UIParticle {
    using UnityEngine;

    /// <summary>
    /// The older component; UIEffectController carries its depth over and removes it.
    /// </summary>
    public class UIParticle : MonoBehaviour {
        public int depth;
    }
}
