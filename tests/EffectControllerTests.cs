/*
 * Tests an effect controller that sits under a UI panel. After it runs, every renderer below it
 * takes the panel's sorting order and layer, and each material slot gets a UI widget whose depth
 * and render queue follow the slots' original render queues. Stencil settings reach every
 * material, and destroying the controller restores the renderers' own materials. The shared Scene
 * builds a panel, an fx object and three renderers with known queues, and its Widgets list fixes
 * the order the assertions index into. With the develop preference set, the same ordering is
 * expected on the shared materials themselves.
 */
using System.IO;
using System.Linq;
using Common.UITool;
using Games_Logic.Common.UITool;
using Games_Logic.Common.UITool.UIParticle;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace NewPoker.Tests
{
    public class EffectControllerTests
    {
        /// <summary>
        /// The ids are read once and reused, so every assertion reads the same three stencil
        /// properties of a material.
        /// </summary>
        private static readonly int s_iStencil = Shader.PropertyToID("_Stencil");
        private static readonly int s_iStencilRef = Shader.PropertyToID("_StencilRef");
        private static readonly int s_iStencilComp = Shader.PropertyToID("_StencilComp");

        private static Material Mat(string name, int iQueue) => new Material(Shader.Find("fx")) { name = name, renderQueue = iQueue };

        /// <summary>
        /// Makes a named child of parent that carries a renderer of type T, with one slot for each
        /// given material.
        /// </summary>
        private static T Child<T>(GameObject parent, string name, params Material[] materials) where T : Renderer, new()
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            T render = go.AddComponent<T>();
            render.sharedMaterials = materials;
            return render;
        }

        private class Scene
        {
            public GameObject Panel = new GameObject("panel");
            public GameObject Fx = new GameObject("fx");
            public Material PsMat = Mat("ps", 3100), Trail = Mat("trail", 3200), SkelMat = Mat("skel", 3000),
                MeshMat0 = Mat("mesh0", 3000), MeshMat1 = Mat("mesh1", 3300);
            public ParticleSystemRenderer Ps;
            public MeshRenderer Skel, Mesh;

            public Scene()
            {
                UIPanel panel = Panel.AddComponent<UIPanel>();
                panel.sortingOrder = 5;
                panel.sortingLayerName = "UI";
                Fx.transform.parent = Panel.transform;
                Ps = Child<ParticleSystemRenderer>(Fx, "ps", PsMat);
                Ps.trailMaterial = Trail;
                Skel = Child<MeshRenderer>(Fx, "skel", SkelMat);
                Skel.gameObject.AddComponent<SkeletonRenderer>();
                Mesh = Child<MeshRenderer>(Fx, "mesh", MeshMat0, MeshMat1);
            }

            /// <summary>
            /// The particle widget comes first, then the skeleton, then one widget per mesh slot in
            /// slot order; the index asserts rely on this, so widgets[3] is the mesh's second slot.
            /// </summary>
            public UIWidget[] Widgets => new UIWidget[] { Ps.GetComponent<UIParticle_ParticleSystem>(), Skel.GetComponent<UIParticle_Skeleton>() }
                .Concat(Mesh.GetComponents<UIParticle_Renderer>()).ToArray();
        }

        [Fact]
        public void ControllerOrdersStencilsAndRestoresRenderers()
        {
            Scene scene = new Scene();
            UIEffectController controller = scene.Fx.AddComponent<UIEffectController>();
            controller.Depth = 10;
            Frames.For(30);

            Assert.All(new Renderer[] { scene.Ps, scene.Skel, scene.Mesh }, r => Assert.Equal((5, "UI"), (r.sortingOrder, r.sortingLayerName)));
            UIWidget[] widgets = scene.Widgets;
            // ps (3100), skeleton (3000), mesh slots (3000, 3300): groups by original queue
            Assert.Equal(new[] { 11, 10, 10, 12 }, widgets.Select(w => w.depth));
            // Render queues start at 3000 and follow depth: the two depth-10 widgets take 3000 and
            // 3001, the particle at depth 11 takes 3002, and the 3300 slot at depth 12 takes 3003.
            Assert.Equal(new[] { 3002, 3000, 3001, 3003 }, widgets.Select(w => w.drawCall.renderQueue));
            Assert.All(widgets, w => Assert.Equal(w.drawCall.renderQueue, w.material.renderQueue));
            Assert.Equal(3002, scene.Ps.trailMaterial.renderQueue);
            // PsMat still has 3100, so the widget's material is not the shared one, and the mesh
            // renderer's second slot holds the widget's material itself.
            Assert.Equal(3100, scene.PsMat.renderQueue);
            Assert.Same(widgets[3].material, scene.Mesh.sharedMaterials[1]);

            controller.StencilValue = 2;
            controller.StencilComparison = CompareFunction.Equal;
            controller.EnableStencilTest = true;
            Frames.For(20);
            Material[] mats = widgets.Select(w => w.material).Concat(new[] { scene.Ps.trailMaterial }).ToArray();
            // Stencil and StencilRef both take StencilValue, and StencilComp takes the
            // CompareFunction as an int: Equal is 3 and, below, NotEqual is 6.
            Assert.All(mats, m => Assert.Equal((2, 2, 3), (m.GetInt(s_iStencil), m.GetInt(s_iStencilRef), m.GetInt(s_iStencilComp))));
            controller.StencilValue = 4;
            controller.StencilComparison = CompareFunction.NotEqual;
            Frames.For(20);
            Assert.All(mats, m => Assert.Equal((4, 4, 6), (m.GetInt(s_iStencil), m.GetInt(s_iStencilRef), m.GetInt(s_iStencilComp))));
            controller.EnableStencilTest = false;
            Frames.For(20);
            Assert.All(mats, m => Assert.Equal((int)CompareFunction.Disabled, m.GetInt(s_iStencilComp)));

            controller.Depth = 20;
            Frames.For(20);
            Assert.Equal(new[] { 21, 20, 20, 22 }, widgets.Select(w => w.depth));
            // With the particle widget gone, its 3100 group disappears, so at depth 30 the 3300
            // slot gets 31 instead of 32.
            Object.Destroy(widgets[0]);
            controller.Depth = 30;
            Frames.For(20);
            Assert.Equal(new[] { 30, 30, 31 }, widgets.Skip(1).Select(w => w.depth));

            // set up again after the scene changed: the mesh loses a slot, a new mesh comes
            scene.Mesh.sharedMaterials = new[] { scene.MeshMat0 };
            MeshRenderer added = Child<MeshRenderer>(scene.Fx, "added", Mat("added", 3300));
            controller.Init();
            Frames.For(20);
            // The widget for the dropped second slot must be gone.
            Assert.Single(scene.Mesh.GetComponents<UIParticle_Renderer>());
            Assert.All(scene.Widgets.Append(added.GetComponent<UIParticle_Renderer>()), w => Assert.Equal(w.drawCall.renderQueue, w.material.renderQueue));

            // Destroying the controller removes every widget and puts the original materials back,
            // the trail included.
            Object.Destroy(controller);
            Assert.All(new Renderer[] { scene.Ps, scene.Skel, scene.Mesh }, r => Assert.Empty(r.GetComponents<UIParticle_Base>()));
            Assert.Same(scene.PsMat, scene.Ps.sharedMaterials[0]);
            Assert.Same(scene.Trail, scene.Ps.trailMaterial);
            Assert.Same(scene.SkelMat, scene.Skel.sharedMaterials[0]);
            Assert.Equal(new[] { scene.MeshMat0 }, scene.Mesh.sharedMaterials);

            // a particle widget on a later slot puts that slot back
            ParticleSystemRenderer two = Child<ParticleSystemRenderer>(scene.Fx, "two", Mat("a", 3000), Mat("b", 3000));
            Material second = two.sharedMaterials[1];
            UIParticle_ParticleSystem widget = two.gameObject.AddComponent<UIParticle_ParticleSystem>();
            widget.Init(two, false, 1);
            Assert.NotSame(second, two.sharedMaterials[1]);
            widget.Restore();
            Assert.Same(second, two.sharedMaterials[1]);
            // Destroying the panel takes its behaviours off UnityHost's static list, so they do
            // not run in the frames of later tests.
            Object.Destroy(scene.Panel);
        }
    
        [Fact]
        public void LegacyDepthIsCarriedOverOnce()
        {
            Scene scene = new Scene();
            // A legacy UIParticle with depth 7 is in place before the controller is added.
            scene.Fx.AddComponent<UIParticle>().depth = 7;
            UIEffectController controller = scene.Fx.AddComponent<UIEffectController>();
            Frames.For(20);
            Assert.Equal(7, controller.Depth);
            Assert.Null(scene.Fx.GetComponent<UIParticle>());
            // The same spacing as depth 10 in the first test, shifted to 7: 8, 7, 7, 9.
            Assert.Equal(new[] { 8, 7, 7, 9 }, scene.Widgets.Select(w => w.depth));
            Object.Destroy(scene.Panel);
        }

        [Fact]
        public void DevelopPreferenceEditsSharedMaterialsInPlace()
        {
            // PlayerPrefs is one static dictionary, so the preference is set back to False right
            // after the Init below, before any assertion can fail and leave it on for other tests.
            PlayerPrefs.SetString("develop_particle_env", "True");
            Scene scene = new Scene();
            UIEffectController controller = scene.Fx.AddComponent<UIEffectController>();
            Frames.For(20);
            // set up again in the same mode: no wrapper refuses
            StringWriter log = new StringWriter();
            TextWriter console = System.Console.Out;
            // Console output is captured because Debug.Log writes to Console, and it is restored
            // before the assertions.
            System.Console.SetOut(log);
            controller.Init();
            System.Console.SetOut(console);
            PlayerPrefs.SetString("develop_particle_env", "False");
            Assert.DoesNotContain("已经初始化过了", log.ToString());

            // In this mode the widget uses PsMat itself, and the queues 3002, 3000, 3001 and 3003
            // are written onto the scene's own materials.
            Assert.Same(scene.PsMat, scene.Widgets[0].material);
            Assert.Same(scene.Trail, scene.Ps.trailMaterial);
            Assert.Equal(new[] { 3002, 3000, 3001, 3003 }, new[] { scene.PsMat, scene.SkelMat, scene.MeshMat0, scene.MeshMat1 }.Select(m => m.renderQueue));
            Object.Destroy(scene.Panel);
        }
    }
}
