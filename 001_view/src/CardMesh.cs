/*
 * Bends a card's quad mesh in place to fake a 3D flip, and can also morph or restore its vertices.
 * Awake caches the instance mesh, its starting vertices, the mirror sign of the x scale and the
 * renderer's sorting order. Rotate and TweenVertices then drive DOTween virtual tweens that
 * rewrite the vertex list on every update, and Reset puts back the cached vertices and sorting
 * order.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CardMesh : MonoBehaviour
{
    Mesh mesh;
    float sign;
    List<Vector3> origVerts = new List<Vector3>();
    int sortingOrder;

    private void Awake()
    {
        // Reading .mesh gives this object its own mesh instance, so the vertex edits below don't
        // change the shared asset.
        mesh = this.GetComponent<MeshFilter>().mesh;
        mesh.GetVertices(origVerts);
        // Sign is -1 when the card is mirrored on x; Rotate uses it to swap which vertex indices
        // form each edge and to flip the x of the positions it writes.
        sign = Mathf.Sign(transform.localScale.x);
        sortingOrder = GetComponent<Renderer>().sortingOrder;
    }

    public Tween Rotate(float angle, float duration, float vertexTimeDiff, Ease ease)
    {
        // Fraction of the tween by which the two edges are offset. With duration 1 and
        // vertexTimeDiff 0.2, margin is 0.2, so one edge turns while t goes from 0 to 0.8 and the
        // other while t goes from 0.2 to 1. InverseLerp clamps the result to 0..1.
        float margin = Mathf.InverseLerp(0, duration, vertexTimeDiff);
        float angleSign = Mathf.Sign(angle);
        var tween = DOVirtual.Float(0, 1, duration, (t) =>
        {
            // Each update starts from the current vertices, so a pair that is not being moved
            // keeps its last written position, and the y of every vertex is kept.
            List<Vector3> vertices = new List<Vector3>();
            this.mesh.GetVertices(vertices);

            if (t < 1f - margin)
            {
                // Progress of the leading edge, remapped to 0..1 over its own window and turned
                // into radians. At t 0.4 with margin 0.2, it is 0.5 of angle.
                float radian = Mathf.InverseLerp(0, 1f - margin, t) * angle * Mathf.PI / 180;

                if (angleSign > 0)
                {
                    int index = sign > 0f ? 1 : 3;
                    // The two vertices of an edge go to opposite points on a circle of radius 0.5
                    // in the x-z plane, so the edge turns about the card's vertical centre line.
                    // Indices 0 to 3 require a mesh of at least four vertices.
                    vertices[index] = new Vector3(sign * 0.5f * Mathf.Cos(radian), vertices[index].y, -0.5f * Mathf.Sin(radian));
                    index = sign > 0f ? 3 : 1;
                    vertices[index] = new Vector3(-sign * 0.5f * Mathf.Cos(radian), vertices[index].y, 0.5f * Mathf.Sin(radian));
                }
                else
                {
                    int index = sign > 0f ? 0 : 2;
                    vertices[index] = new Vector3(-sign * 0.5f * Mathf.Cos(radian), vertices[index].y, 0.5f * Mathf.Sin(radian));
                    index = sign > 0f ? 2 : 0;
                    vertices[index] = new Vector3(sign * 0.5f * Mathf.Cos(radian), vertices[index].y, -0.5f * Mathf.Sin(radian));
                }
            }

            if (t > margin)
            {
                // The trailing edge moves only after margin has passed. With a positive angle it
                // moves the pair that the negative branch of the leading step uses, and the
                // reverse.
                float radian = Mathf.InverseLerp(margin, 1, t) * angle * Mathf.PI / 180;

                if (angleSign > 0)
                {
                    int index = sign > 0f ? 0 : 2;
                    vertices[index] = new Vector3(-sign * 0.5f * Mathf.Cos(radian), vertices[index].y, 0.5f * Mathf.Sin(radian));
                    index = sign > 0f ? 2 : 0;
                    vertices[index] = new Vector3(sign * 0.5f * Mathf.Cos(radian), vertices[index].y, -0.5f * Mathf.Sin(radian));
                }
                else
                {
                    int index = sign > 0f ? 1 : 3;
                    vertices[index] = new Vector3(sign * 0.5f * Mathf.Cos(radian), vertices[index].y, -0.5f * Mathf.Sin(radian));
                    index = sign > 0f ? 3 : 1;
                    vertices[index] = new Vector3(-sign * 0.5f * Mathf.Cos(radian), vertices[index].y, 0.5f * Mathf.Sin(radian));
                }
            }

            this.mesh.SetVertices(vertices);
        }).SetEase(ease);

        return tween;
    }

    /// <summary>
    /// Blends every vertex linearly from a snapshot taken now toward destVertices, with ease
    /// applied to t, and sets destVertices exactly on completion. destVertices needs at least as
    /// many entries as the mesh. The tween is not returned, so callers can't kill it.
    /// </summary>
    public void TweenVertices(List<Vector3> destVertices, float duration, Ease ease)
    {
        List<Vector3> originVertices = new List<Vector3>();
        List<Vector3> currVertices = new List<Vector3>();

        this.mesh.GetVertices(originVertices);

        DOVirtual.Float(0, 1, duration, (t) =>
        {
            currVertices.Clear();
            for (int i = 0; i < originVertices.Count; ++i)
            {
                currVertices.Add(new Vector3((1 - t) * originVertices[i].x + t * destVertices[i].x, (1 - t) * originVertices[i].y + t * destVertices[i].y, (1 - t) * originVertices[i].z + t * destVertices[i].z));
            }
            this.mesh.SetVertices(currVertices);
        }).SetEase(ease).OnComplete(() =>
        {
            this.mesh.SetVertices(destVertices);
        });
    }

    /// <summary>
    /// Returns a new list on each call, so callers may edit it without touching the mesh until they
    /// pass it to SetVertices.
    /// </summary>
    public List<Vector3> GetVertices()
    {
        List<Vector3> vertices = new List<Vector3>();

        mesh.GetVertices(vertices);

        return vertices;
    }

    public void SetVertices(List<Vector3> vertices)
    {
        this.mesh.SetVertices(vertices);
    }

    public void Reset()
    {
        // Restores what Awake cached, undoing both vertex tweens and any sorting order change made
        // since.
        this.mesh.SetVertices(origVerts);
        this.GetComponent<Renderer>().sortingOrder = sortingOrder;
    }
}
