namespace Games_Logic.Common.UITool
{
    using UITool.UIParticle;
    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// Drives one material slot of a plain renderer as an NGUI widget so it draws in the panel's
    /// order.
    /// </summary>
    public class UIParticle_Renderer : UIParticle_Base
    {
        /// <summary>
        /// 原始材质
        /// </summary>
        [SerializeField]
        private Material m_originMat;

        /// <summary>
        /// 渲染组件
        /// </summary>
        [SerializeField]
        private Renderer m_renderer;

        private int m_matIndex;

        public void Init(Renderer render, bool enableOriginMode, int matIndex)
        {
            m_renderer = render;
            m_matIndex = matIndex;
            if (m_renderer.sharedMaterials[m_matIndex])
            {
                m_originMat = m_renderer.sharedMaterials[m_matIndex];
                OriginRenderQueue = m_originMat.renderQueue;
                m_EnableOriginMatMode = enableOriginMode;

                if (material == null)
                {
                    // Outside origin mode only this slot gets its own copy, so the other slots
                    // still hold their originals for their own widgets.
                    material = m_EnableOriginMatMode ? m_originMat : Instantiate(m_originMat);
                    SetSlotMaterial(material);
                }
                else
                {
                    Debug.LogError("已经初始化过了，请不要重新初始化！");
                    return;
                }

                onDrawCallChanged = OnWidgetDrawCallChangedCall;
                mWidth = 1;
                mHeight = 1;
            }
        }

        private void SetSlotMaterial(Material mat)
        {
            var array = m_renderer.sharedMaterials;
            // 材质槽已被去掉时不再写回
            if (m_matIndex >= array.Length)
            {
                return;
            }
            array[m_matIndex] = mat;
            m_renderer.sharedMaterials = array;
        }

        public override void EnableStencilTest(int stencilValue, CompareFunction compare)
        {
            if (material)
            {
                SetStencil(material, stencilValue, compare);
            }
        }

        public override void DisableStencilTest()
        {
            if (material)
            {
                material.SetInt(StencilComps, (int) CompareFunction.Disabled);
            }
        }

        /// <summary>
        /// Puts this slot's original material back on the renderer.
        /// </summary>
        public override void Restore()
        {
            if (material && !m_EnableOriginMatMode)
            {
                Destroy(material);
            }
            material = null;

            if (m_originMat)
            {
                SetSlotMaterial(m_originMat);
                m_originMat = null;
                onDrawCallChanged = null;
            }

            m_renderer = null;
        }
    }
}
