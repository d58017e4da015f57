/*
 * Base for wrappers that let a non-NGUI renderer take part in NGUI depth sorting. OnFill gives
 * NGUI one transparent unit quad so the widget gets a draw call, and OnWidgetDrawCallChangedCall
 * then disables that draw call's mesh renderer and copies its render-queue changes onto the
 * wrapped material. Awake starts the parent UIEffectController's Init when the wrapper already
 * holds a material, and OnDestroy calls the subclass's Restore.
 */
using UnityEngine.Rendering;

namespace Games_Logic.Common.UITool.UIParticle {
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class UIParticle_Base : UIWidget {
        protected static readonly int StencilRef = Shader.PropertyToID("_StencilRef");
        protected static readonly int Stencil = Shader.PropertyToID("_Stencil");
        protected static readonly int StencilComps = Shader.PropertyToID("_StencilComp");

        protected bool m_EnableOriginMatMode;

        public abstract void Restore();

        public abstract void EnableStencilTest(int stencilValue, CompareFunction compare);

        public abstract void DisableStencilTest();

        public int OriginRenderQueue { get; protected set; }

        public override Texture mainTexture {
            get => null;
            set => throw new System.NotImplementedException(GetType() + " has no mainTexture setter");
        }

        protected override void Awake() {
            // The component is never saved with the scene or build, so it has to be created again
            // at run time.
            hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            base.Awake();

            if (material)
            {
                var effectController = GetComponentInParent<global::Common.UITool.UIEffectController>();
                if (effectController && !effectController.HaveInit())
                {
                    effectController.Init();
                }
            }
        }

        /// <summary>
        /// Writes the stencil value and comparison that EnableStencilTest sets on a material.
        /// </summary>
        protected static void SetStencil(Material mat, int stencilValue, CompareFunction compare) {
            // The value is written to both _Stencil and _StencilRef, and the comparison is stored
            // as its integer enum value.
            mat.SetInt(Stencil, stencilValue);
            mat.SetInt(StencilRef, stencilValue);
            mat.SetInt(StencilComps, (int) compare);
        }

        protected virtual void OnDCRenderQueueChange(int rq) {
            if (material != null) {
                material.renderQueue = rq;
            }
        }

        protected virtual void OnDCDestroy() {
            drawCall = null;
        }

        protected virtual void OnWidgetDrawCallChangedCall(UIDrawCall dc) {
            if (dc == null) {
                return;
            }

            dc.DisableMeshRenderer();
            dc.onRenderQueueChanged = OnDCRenderQueueChange;
            dc.onRenderQueueDes = OnDCDestroy;
        }

        public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) {
            // All four vertex colours are fully transparent, so the quad itself draws nothing.
            var color = new Color32(0, 0, 0, 0);
            verts.Add(new Vector3(0.0f, 0.0f));
            verts.Add(new Vector3(0.0f, 1f));
            verts.Add(new Vector3(1f, 1f));
            verts.Add(new Vector3(1f, 0.0f));
            uvs.Add(new Vector2(0.0f, 0.0f));
            uvs.Add(new Vector2(0.0f, 1f));
            uvs.Add(new Vector2(1f, 1f));
            uvs.Add(new Vector2(1f, 0.0f));
            cols.Add(color);
            cols.Add(color);
            cols.Add(color);
            cols.Add(color);
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Restore();
        }
    }
}
