/*
 * Scrolls the _Layer3 texture on the child mesh to follow where the main camera looks, working on
 * the flattened horizontal plane. Each frame the camera's view ray is intersected with a circle
 * around the dome. The angle of the first hit from the start-up forward direction is then mapped
 * to an offset, plus mHorizontalOffset.
 */
using System;
using Core;
using UnityEngine;

public class SkydomeScrollWithCamera : MonoBehaviour
{
    private void Start()
    {
        this.mRenderer = transform.GetComponentInChildren<MeshRenderer>();
        this.mForward = Util.Vector3To2(transform.forward).normalized;
        this.mRight = Util.Vector3To2(transform.right).normalized;
    }

    private void Update()
    {
        if (this.mRenderer == null || Camera.main == null)
        {
            return;
        }
        Circle2D circle2D = new Circle2D(Util.Vector3To2(transform.position), this.mRenderer.bounds.extents.x * this.mRadiusMultiplier);
        Ray2D ray2D = new Ray2D(Util.Vector3To2(Camera.main.transform.position), Util.Vector3To2(Camera.main.transform.forward));

        Vector2[] array = circle2D.Intersection(ray2D);
        if (array.Length < 1)
        {
            return;
        }
        Vector2 v = (array[0] - circle2D.center).normalized;
        float num = Vector2.Angle(this.mForward, -v);
        if (Vector2.Dot(this.mRight, v) < 0f)
        {
            // Angle only spans 0..180, so the right-side dot product selects the other half. For
            // example, 90 on the negative side becomes 270.
            num = 360f - num;
        }
        Vector2 a = new Vector2(0f, -this.mRenderer.material.GetTextureScale("_Layer3").x);
        Vector2 textureOffset = this.mRenderer.material.GetTextureOffset("_Layer3");
        // 0..360 maps onto 0 down to minus the layer's x scale. For example, 180 with scale 1
        // gives -0.5 before the offset is added.
        textureOffset.x = Mathf.Lerp(a.x, a.y, num / 360f);
        textureOffset.x += this.mHorizontalOffset;
        this.mRenderer.material.SetTextureOffset("_Layer3", textureOffset);
    }

    private MeshRenderer mRenderer;

    [Range(0f, 1f)]
    public float mHorizontalOffset = 0.5f;

    public float mRadiusMultiplier = 1f;

    private Vector2 mForward = Vector2.zero;

    private Vector2 mRight = Vector2.zero;
}
