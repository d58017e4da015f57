// Stand-in for Spine's runtime component: it sits beside the MeshRenderer that draws the skeleton.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour { }
}
