// Stand-in for the Spine runtime: an animated character is only a component here; nothing draws it.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour { }
