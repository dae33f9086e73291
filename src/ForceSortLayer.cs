/*
 * Applies one sorting layer name and order to the renderer on this object and on each descendant,
 * recursively, and sets the render queue of their shared materials. It runs at Start and, through
 * ExecuteInEditMode, on every editor frame while not playing, so inspector edits show at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ForceSortLayer : MonoBehaviour
{

    public int layerorder;
    public string sortLayer = "Default";

    void Start()
    {
        SetSortLayer(transform);
    }

    void Update()
    {

        if (!Application.isPlaying)
        {

            SetSortLayer(transform);
        }

    }

    private void SetSortLayer(Transform root)
    {
        Renderer r = root.GetComponent<Renderer>();
        if (r != null)
        {
            r.sortingLayerName = sortLayer;
            r.sortingOrder = layerorder;

            if (r.sharedMaterials != null)
            {
                for (int i = 0; i < r.sharedMaterials.Length; i++)
                {
                    // The queue is offset from the order, e.g. layerorder 5 gives render queue
                    // 1005.
                    if (r.sharedMaterials[i] != null)
                        r.sharedMaterials[i].renderQueue = layerorder + 1000;
                }
            }
        }

        for (int i = 0; i < root.childCount; i++)
        {
            SetSortLayer(root.GetChild(i));
        }

    }

}
