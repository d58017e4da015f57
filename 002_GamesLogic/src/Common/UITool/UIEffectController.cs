/*
 * Makes the particle systems, Spine skeletons and plain renderers under an NGUI panel sort as NGUI
 * widgets by wrapping each one in a UIParticle_Base component. Init finds the parent UIPanel,
 * collects the renderers, copies the panel's sorting layer and order onto them, groups the
 * wrappers by original render queue and sorts the groups in ascending order. RefreshEffectDepth
 * then gives each group one depth, counting up from Depth. Each frame, Update compares the public
 * Depth and stencil fields with private copies and pushes any change to every wrapper. Until Init
 * succeeds, OnEnable and Update keep retrying it, and OnDestroy restores and removes all wrappers.
 */
namespace Common.UITool {
    using System.Collections.Generic;
    using System.Linq;
    using Games_Logic.Common.UITool;
    using Games_Logic.Common.UITool.UIParticle;
    using Spine.Unity;
    using UnityEngine;
    using UnityEngine.Rendering;

    public class UIEffectController : MonoBehaviour {
        /// <summary>
        /// Renderers found by the last GetAllRender call, or null when there were none.
        /// </summary>
        private Renderer[] m_renderers;

        private UIPanel                 m_nguiPanel;
        /// <summary>
        /// Wrappers grouped so that every wrapper in a group shares its first member's original
        /// render queue; after Init the groups are kept sorted ascending by that queue.
        /// </summary>
        private List<DepthList>         m_uiParticleList;
        public  int                     Depth;
        public  bool                    EnableStencilTest;
        public  int                     StencilValue;
        public  CompareFunction         StencilComparison;
        /// <summary>
        /// Copies of the public settings as last applied; Update compares the two sets to detect
        /// changes made in the inspector or by script.
        /// </summary>
        private bool                    m_enableStencilTest;
        private int                     m_stencilValue;
        private CompareFunction         m_stencilComparison;
        private int                     m_depth;
        /// <summary>
        /// Becomes true only at the end of a successful Init; a failed Init leaves it false, so
        /// OnEnable and Update try again.
        /// </summary>
        private bool                    m_isInit;

        /// <summary>
        /// One depth slot: setting Depth writes the same depth onto every wrapper in the group, so
        /// effects that share an original render queue draw at one NGUI depth.
        /// </summary>
        private class DepthList
        {
            private int m_depth;
            public int Depth
            {
                get => m_depth;
                set
                {
                    m_depth = value;
                    ApplyDepth();
                }
            }

            public List<UIParticle_Base> UIParticles { get;}

            public int GetOriginRenderQueue()
            {
                // The first member is the group's key; if that member has been destroyed, the key
                // falls back to 3000.
                return UIParticles[0] == null ? 3000 : UIParticles[0].OriginRenderQueue;
            }

            private void ApplyDepth()
            {
                foreach (var t in UIParticles)
                {
                    t.depth = m_depth;
                }
            }

            /// <summary>
            /// Drops entries whose Unity object has been destroyed and steps i back after each
            /// removal so the next entry is not skipped, then reports whether any entries remain.
            /// </summary>
            public bool CheckParticleExists()
            {
                for (var i = 0; i < UIParticles.Count; i++)
                {
                    if (UIParticles[i] == null)
                    {
                        Destroy(UIParticles[i]);
                        UIParticles.RemoveAt(i);
                        i--;
                    }
                }

                return UIParticles.Count > 0;
            }

            public DepthList(int depth, List<UIParticle_Base> uiParticles)
            {
                UIParticles = uiParticles;
                // UIParticles must be assigned first, because the Depth setter walks it to push
                // the depth to the wrappers at once.
                Depth = depth;
            }
        }

        private void OnEnable() {
            if (!m_isInit) {
                Init();
            }

            //NGUI兼容UIParticle兼容代码
            if (GetComponent<UIParticle>() && Depth == 0) {
                Depth = GetComponent<UIParticle>().depth;
                Destroy(GetComponent<UIParticle>());
            }
        }

        private void Update() {
            if (!m_isInit) {
                Init();
            }

            // m_depth changes only inside RefreshEffectDepth, and only when the list is non-empty,
            // so an empty list makes the refresh run again every frame while the two values
            // differ.
            if (m_depth != Depth)
            {
                RefreshEffectDepth(Depth);
            }

            // Toggling applies or removes stencil on every wrapper using the last applied value
            // and comparison; if those also changed this frame, the blocks below apply them again
            // right after.
            if (EnableStencilTest != m_enableStencilTest) {
                m_enableStencilTest = EnableStencilTest;
                if (m_uiParticleList is not null) {
                    foreach (var uiParticle in
                        from depthList in m_uiParticleList
                        from uiParticle in depthList.UIParticles
                        select uiParticle) {
                        if (m_enableStencilTest) {
                            uiParticle.EnableStencilTest(m_stencilValue, m_stencilComparison);
                        }
                        else {
                            uiParticle.DisableStencilTest();
                        }
                    }
                }
            }

            // A comparison or value change is pushed only while stencil is on; while it is off,
            // the change is stored and used on the next enable.
            if (StencilComparison != m_stencilComparison)
            {
                m_stencilComparison = StencilComparison;
                if (m_enableStencilTest && (m_uiParticleList is not null))
                {
                    foreach (var uiParticle in from depthList in m_uiParticleList from uiParticle in depthList.UIParticles select uiParticle)
                    {
                        uiParticle.EnableStencilTest(m_stencilValue, m_stencilComparison);
                    }
                }
            }

            if (StencilValue != m_stencilValue)
            {
                m_stencilValue = StencilValue;
                if (m_enableStencilTest && (m_uiParticleList is not null))
                {
                    foreach (var uiParticle in from depthList in m_uiParticleList from uiParticle in depthList.UIParticles select uiParticle)
                    {
                        uiParticle.EnableStencilTest(m_stencilValue, m_stencilComparison);
                    }
                }
            }
        }
        
        /// <summary>
        /// Original materials are restored before the references are dropped, so the renderers end
        /// up as they were before Init.
        /// </summary>
        private void OnDestroy() {
            ClearAllParticle();
            m_nguiPanel = null;
            m_renderers = null;
            m_uiParticleList = null;
        }

        public bool HaveInit()
        {
            return m_isInit;
        }

        /// <summary>
        /// m_isInit is reset first, so a repeated call that fails leaves the controller marked
        /// uninitialized; GetUIPanelFromParent returns true when no panel is found.
        /// </summary>
        public void Init() {
            m_isInit = false;
            if (GetUIPanelFromParent()) {
                return;
            }

            GetAllRender();
            if (m_renderers == null || m_renderers.Length == 0) {
                return;
            }

            m_uiParticleList = new List<DepthList>();
            // Each renderer takes the panel's sorting layer and order, so it sits in the same
            // layer and order as the panel's own draw calls.
            foreach (var ps in m_renderers) {
                ps.sortingOrder = m_nguiPanel.sortingOrder;
                ps.sortingLayerName = m_nguiPanel.sortingLayerName;

                AttachUIParticle(ps);
            }

            // Sorting before the depth pass gives lower depths to groups with lower original
            // render queues. Example: wrappers with queues 3100, 3000 and 3000 form the groups
            // [3000 x2] and [3100], and with Depth 10 they get depths 10 and 11.
            SortUiParticleListByRenderQueue();
            RefreshEffectDepth(Depth);
            m_isInit = true;
        }

        private void RefreshEffectDepth(int depth)
        {
            if (m_uiParticleList is not {Count: > 0})
            {
                return;
            }

            // Assigns consecutive depths in list order and removes null or emptied groups; i steps
            // back after a removal so the following group is not skipped.
            var d = depth;
            for (var i = 0; i < m_uiParticleList.Count; i++)
            {
                if (m_uiParticleList[i] is null || !m_uiParticleList[i].CheckParticleExists())
                {
                    m_uiParticleList.RemoveAt(i);
                    i--;    
                }
                else
                {
                    m_uiParticleList[i].Depth = d++;
                }
            }
            m_depth = depth;
        }

        private void AttachUIParticle(Renderer render)
        {
            // When the stored preference is the string "True", wrappers are initialized in
            // origin-material mode; any other value, including the default "False", turns that
            // mode off.
            var develop_particle_env = PlayerPrefs.GetString("develop_particle_env", "False");
            var targetEnv = develop_particle_env == "True";

            UIParticle_Base[] uiParticle = null;

            // A renderer is handled by the first kind it matches: particle system, then Spine
            // skeleton, then any other renderer, which gets one wrapper per material.
            if (render.TryGetComponent(out ParticleSystemRenderer particleRenderer))
            {
                var uiParticleSystem = particleRenderer.gameObject.GetComponent<UIParticle_ParticleSystem>();
                // An existing wrapper is restored first, so its Init starts from the renderer's
                // original materials.
                if (!uiParticleSystem)
                {
                    uiParticleSystem = particleRenderer.gameObject.AddComponent<UIParticle_ParticleSystem>();
                }
                else
                {
                    uiParticleSystem.Restore();
                }

                uiParticleSystem.Init(particleRenderer, targetEnv);

                if (EnableStencilTest)
                {
                    uiParticleSystem.EnableStencilTest(StencilValue, StencilComparison);
                }

                uiParticle = new UIParticle_Base[] { uiParticleSystem };
            }
            else if (render.TryGetComponent(out SkeletonRenderer skeletonRenderer))
            {
                var uiParticleSkeleton = skeletonRenderer.gameObject.GetComponent<UIParticle_Skeleton>();
                if (!uiParticleSkeleton)
                {
                    uiParticleSkeleton = skeletonRenderer.gameObject.AddComponent<UIParticle_Skeleton>();
                }
                else
                {
                    uiParticleSkeleton.Restore();
                }

                uiParticleSkeleton.Init(skeletonRenderer, targetEnv);

                // The skeleton wrapper is told the stencil state whether stencil is on or off.
                if (EnableStencilTest)
                {
                    uiParticleSkeleton.EnableStencilTest(StencilValue, StencilComparison);
                }
                else
                {
                    uiParticleSkeleton.DisableStencilTest();
                }

                uiParticle = new UIParticle_Base[] { uiParticleSkeleton };
            }
            else
            {
                // Wrapper i maps to material slot i, and wrappers beyond the material count are
                // destroyed. For example, 3 wrappers and 2 materials destroys particles[2] and
                // keeps the first two.
                var materials = render.sharedMaterials;
                var particles = render.gameObject.GetComponents<UIParticle_Renderer>();
                var modify = false;
                for (var index = 0; index < particles.Length - materials.Length; index++)
                {
                    Destroy(particles[materials.Length + index]);
                    modify = true;
                }

                // The array is rebuilt without the destroyed entries so the loop below cannot
                // reuse them.
                if (modify)
                {
                    var newParticles = new UIParticle_Renderer[materials.Length];
                    for (var i = 0; i < materials.Length; i++)
                    {
                        newParticles[i] = particles[i];
                    }
                    particles = newParticles;
                }
                
                uiParticle = new UIParticle_Base[materials.Length];
                for (var i = 0; i < materials.Length; i++)
                {
                    // Existing wrappers are restored before they are reinitialized; missing slots
                    // get a new wrapper.
                    if (i < particles.Length)
                    {
                        particles[i].Restore();
                        uiParticle[i] = particles[i];
                    }
                    else
                    {
                        uiParticle[i] = render.gameObject.AddComponent<UIParticle_Renderer>();
                    }
                    ((UIParticle_Renderer) uiParticle[i]).Init(render, targetEnv, i);

                    if (EnableStencilTest)
                    {
                        uiParticle[i].EnableStencilTest(StencilValue, StencilComparison);
                    }
                }
            }

            foreach (var uiParticleBase in uiParticle)
            {
                // A null wrapper stops the whole attach step, so wrappers after it in the array
                // are not grouped.
                if (uiParticleBase == null)
                {
                    Debug.LogError("UI Effect controller Error => UIParticle is null!");
                    return;
                }

                var added = false;
                // A wrapper joins the first group whose key queue equals its own; otherwise it
                // starts a new group, whose depth RefreshEffectDepth later overwrites.
                foreach (var depthList in m_uiParticleList.Where(uiParticle => uiParticle.GetOriginRenderQueue() == uiParticleBase.OriginRenderQueue))
                {
                    depthList.UIParticles.Add(uiParticleBase);
                    added = true;
                    break;
                }
                
                if (!added)
                {
                    m_uiParticleList.Add(new DepthList(Depth, new List<UIParticle_Base>(){uiParticleBase}));
                }
            }
        }

        private void SortUiParticleListByRenderQueue()
        {
            if (m_uiParticleList.Count <= 0)
            {
                Debug.LogError("列表小于0！");
                return;
            }

            m_uiParticleList.Sort((a, b) =>
            {
                var aIndex = a.GetOriginRenderQueue();
                var bIndex = b.GetOriginRenderQueue();
                return aIndex.CompareTo(bIndex);
            });
        }
        
        private void ClearAllParticle() {
            if (m_uiParticleList is not null) {
                // Skips null groups and destroyed wrappers, and restores each remaining wrapper
                // before destroying the component.
                foreach (var uiParticle in from depthList in m_uiParticleList
                                           where depthList != null
                                           from uiParticle in depthList.UIParticles
                                           where uiParticle != null
                                           select uiParticle) {
                    uiParticle.Restore();
                    Destroy(uiParticle);
                }
            }
        }

        /// <summary>
        /// Returns true when there is no UIPanel above, which is the case where Init fails.
        /// </summary>
        private bool GetUIPanelFromParent()
        {
            m_nguiPanel = GetComponentInParent<UIPanel>();

            return m_nguiPanel == null;
        }

        /// <summary>
        /// Collects the renderers in children first and adds the controller's own renderer last.
        /// </summary>
        private void GetAllRender() {
            var list = new List<Renderer>();
            GetRenders(transform, list);
            var render = transform.GetComponent<Renderer>();
            if (render != null) {
                list.Add(render);
            }

            // An empty list clears the old renderers, which may have been destroyed.
            m_renderers = list.Count > 0 ? list.ToArray() : null;
        }

        /// <summary>
        /// Recursion happens before the child itself is checked, so deeper renderers come earlier
        /// in the list.
        /// </summary>
        private void GetRenders(Transform trans, List<Renderer> list) {
            foreach (Transform child in trans) {
                // A child that has its own controller is skipped together with its whole subtree,
                // which leaves it to that controller.
                if (child.GetComponent<UIEffectController>()) {
                    continue;
                }

                if (child.childCount > 0) {
                    GetRenders(child, list);
                }

                // NGUI widgets are left to NGUI, except wrappers added by an earlier Init, so a
                // second Init picks up their renderers again.
                if (!child.GetComponent<UIWidget>() || child.GetComponent<UIParticle_Base>()) {
                    var childRender = child.GetComponent<Renderer>();
                    if (childRender != null) {
                        list.Add(childRender);
                    }
                }
            }
        }
    }
}
