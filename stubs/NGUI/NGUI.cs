// Stand-in for the NGUI plugin's UIWidget, UIPanel and UIDrawCall: the members this project calls,
// and the panel's draw-call ordering. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int depth;
    public UIDrawCall drawCall;
    public Action<UIDrawCall> onDrawCallChanged;
    protected int mWidth = 100;
    protected int mHeight = 100;

    private Material m_material;

    /// <summary>
    /// A new material takes the widget out of its draw call; its panel gives it another.
    /// </summary>
    public Material material
    {
        get => m_material;
        set
        {
            if (m_material == value) return;
            m_material = value;
            drawCall = null;
        }
    }
    public virtual Texture mainTexture { get; set; }

    protected virtual void Awake() { }
    protected virtual void OnDestroy() { }
    public virtual void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) { }
}

public class UIDrawCall
{
    private int m_iRenderQueue;
    public Action<int> onRenderQueueChanged;
    public Action onRenderQueueDes;
    public bool isMeshRendererEnabled = true;

    public int renderQueue
    {
        get => m_iRenderQueue;
        set
        {
            if (m_iRenderQueue == value) return;
            m_iRenderQueue = value;
            onRenderQueueChanged?.Invoke(value);
        }
    }

    public void DisableMeshRenderer() => isMeshRendererEnabled = false;
}

public class UIPanel : MonoBehaviour
{
    public int sortingOrder;
    public string sortingLayerName = "Default";

    private static void CollectWidgets(Transform trans, List<UIWidget> list)
    {
        list.AddRange(trans.GetComponents<UIWidget>());
        foreach (Transform child in trans)
        {
            if (!child.GetComponent<UIPanel>()) CollectWidgets(child, list);
        }
    }

    private static bool HasGeometry(UIWidget widget)
    {
        List<Vector3> verts = new List<Vector3>();
        widget.OnFill(verts, new List<Vector2>(), new List<Color>());
        return verts.Count > 0;
    }

    /// <summary>
    /// Each live widget with a material and geometry gets a draw call, in depth order, with render
    /// queue 3000 plus its place.
    /// </summary>
    private void LateUpdate()
    {
        List<UIWidget> widgets = new List<UIWidget>();
        CollectWidgets(transform, widgets);
        widgets = widgets.Where(w => w.enabled && w.gameObject.activeInHierarchy && w.material && HasGeometry(w))
            .OrderBy(w => w.depth).ToList();
        for (int i = 0; i < widgets.Count; i++)
        {
            UIWidget widget = widgets[i];
            if (widget.drawCall == null)
            {
                widget.drawCall = new UIDrawCall();
                widget.onDrawCallChanged?.Invoke(widget.drawCall);
            }
            widget.drawCall.renderQueue = 3000 + i;
        }
    }
}
