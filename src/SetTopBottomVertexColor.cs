/*
 * Recolors a UI graphic's mesh as a vertical two-color gradient. Each setter stores its color and
 * marks the graphic's vertices dirty, which makes Unity rebuild the mesh and call ModifyMesh.
 * ModifyMesh gives vertices 1 and 2 the top color and vertices 0 and 3 the bottom color.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTopBottomVertexColor : BaseMeshEffect
{
    [SerializeField]
    Color topVertexColor;
    [SerializeField]
    Color bottomVertexColor;

    public Color TopVertexColor
    {
        set
        {
            topVertexColor = value;
            this.graphic.SetVerticesDirty();
        }
    }

    public Color BottomVertexColor
    {
        set
        {
            bottomVertexColor = value;
            this.graphic.SetVerticesDirty();
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        int vertexCount = vh.currentVertCount;
        // With fewer than four vertices there is no quad to color, and the index reads below would
        // be out of range, so the mesh is left as it is.
        if (vertexCount < 4)
        {
            return;
        }
        UIVertex vertex;

        vertex = new UIVertex();
        // Only the first four vertices are rewritten; any further vertices keep their own colors.
        vh.PopulateUIVertex(ref vertex, 2);
        vertex.color = topVertexColor;
        vh.SetUIVertex(vertex, 2);

        vh.PopulateUIVertex(ref vertex, 1);
        vertex.color = topVertexColor;
        vh.SetUIVertex(vertex, 1);

        vh.PopulateUIVertex(ref vertex, 0);
        vertex.color = bottomVertexColor;
        vh.SetUIVertex(vertex, 0);

        vh.PopulateUIVertex(ref vertex, 3);
        vertex.color = bottomVertexColor;
        vh.SetUIVertex(vertex, 3);
    }
}
