/*
 * Sets a TextMesh's sorting order on its MeshRenderer, which holds that setting.
 */
using UnityEngine;

namespace Alpha
{
    public static class TextMeshExtensions
    {
        public static void SetSortingOrder(this TextMesh textMesh, int order)
        {
            textMesh.GetComponent<MeshRenderer>().sortingOrder = order;
        }
    }
}
