/*
 * Wraps one material slot of a ParticleSystemRenderer, plus its trail material, so that the NGUI
 * draw-call render queue is written onto them. Init records the original materials and
 * OriginRenderQueue, then picks the material to drive: the shared material in origin mode, or
 * otherwise the renderer's per-instance copy. Restore undoes Init by destroying copies, putting
 * the originals back and dropping the renderer, so Init must run again before the wrapper is
 * reused.
 */
namespace Games_Logic.Common.UITool
{
    using UITool.UIParticle;
    using UnityEngine;
    using UnityEngine.Internal;
    using UnityEngine.Rendering;

    public class UIParticle_ParticleSystem : UIParticle_Base
    {
        /// <summary>
        /// 原始材质
        /// </summary>
        [SerializeField]
        private Material m_originMat;

        /// <summary>
        /// 粒子组件
        /// </summary>
        [SerializeField]
        private ParticleSystemRenderer m_particleSystemRenderer;

        [SerializeField]
        private Material m_originTrailMat;

        [SerializeField]
        private Material m_trailMat;

        private int m_matIndex;

        public void Init(ParticleSystemRenderer particleRenderer, bool enableOriginMode, int matIndex = 0)
        {
            m_particleSystemRenderer = particleRenderer;
            m_matIndex = matIndex;
            // An empty slot leaves the wrapper with no material and no draw-call callback, and
            // OriginRenderQueue keeps its earlier value.
            if (m_particleSystemRenderer.sharedMaterials[m_matIndex])
            {
                m_originMat = m_particleSystemRenderer.sharedMaterials[m_matIndex];
                OriginRenderQueue = m_originMat.renderQueue;
                m_EnableOriginMatMode = enableOriginMode;

                m_originTrailMat = m_particleSystemRenderer.trailMaterial;
                // A non-null material means Init already ran without a Restore in between;
                // UIEffectController calls Restore on existing wrappers before calling this.
                if (material == null)
                {
                    material = m_EnableOriginMatMode ? m_particleSystemRenderer.sharedMaterials[m_matIndex] : m_particleSystemRenderer.materials[matIndex];
                    if (m_originTrailMat)
                    {
                        // A trail that shares the main material reuses the driven material;
                        // otherwise, origin mode drives the shared trail material and the other
                        // mode drives a private copy.
                        m_trailMat = m_originTrailMat == m_originMat ? material : (m_EnableOriginMatMode ? m_originTrailMat : Instantiate(m_originTrailMat));
                        m_particleSystemRenderer.trailMaterial = m_trailMat;
                    }
                }
                else
                {
                    Debug.LogError("已经初始化过了，请不要重新初始化！");
                    return;
                }

                // The 1 by 1 size matches the unit quad that OnFill emits.
                onDrawCallChanged = OnWidgetDrawCallChangedCall;
                mWidth = 1;
                mHeight = 1;
            }
        }
        
        public override void EnableStencilTest(int stencilValue, CompareFunction compare)
        {
            if (material)
            {
                SetStencil(material, stencilValue, compare);
            }

            // Stencil settings also go to the trail material when there is one.
            if (!m_trailMat)
            {
                return;
            }

            SetStencil(m_trailMat, stencilValue, compare);
        }

        public override void DisableStencilTest()
        {
            if (material)
            {
                // Only the comparison is reset; the stored stencil value stays on the material.
                material.SetInt(StencilComps, (int) CompareFunction.Disabled);
            }

            if (!m_trailMat)
            {
                return;
            }

            m_trailMat.SetInt(StencilComps, (int) CompareFunction.Disabled);
        }

        public override void Restore()
        {
            // Copies made outside origin mode are destroyed; in both modes the widget lets go of
            // its material so Init can run again.
            if (material && !m_EnableOriginMatMode)
            {
                Destroy(material);
            }
            material = null;

            if (m_trailMat && !m_EnableOriginMatMode)
            {
                Destroy(m_trailMat);
            }
            m_trailMat = null;

            // The original material goes back into its slot through both sharedMaterials and
            // materials.
            if (m_originMat)
            {
                var array = m_particleSystemRenderer.sharedMaterials;
                array[m_matIndex] = m_originMat;
                m_particleSystemRenderer.sharedMaterials = array;
                m_particleSystemRenderer.materials = array;
                m_originMat = null;
                onDrawCallChanged = null;
            }

            if (m_originTrailMat)
            {
                m_particleSystemRenderer.trailMaterial = m_originTrailMat;
                m_originTrailMat = null;
            }

            m_particleSystemRenderer = null;
        }
        
        protected override void OnDCRenderQueueChange(int rq)
        {
            if (material)
            {
                material.renderQueue = rq;
            }

            // The trail's queue is set separately only when it is a different material. For
            // example, a draw call moved to queue 3005 sets both materials to 3005.
            if (m_trailMat && material != m_trailMat)
            {
                m_trailMat.renderQueue = rq;
            }
        }
    }
}
