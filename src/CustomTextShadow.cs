/*
 * Draws the text's shadow as several copies offset around effectDistance, giving a thicker,
 * outline-like shadow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomTextShadow : Shadow
{
    private int area_x = 0x02;
    private int area_y = 0x02;

    public override void ModifyMesh(Mesh mesh)
    {
        if (!IsActive())
            return;

        List<UIVertex> verts = new List<UIVertex>();
        using (var helper = new VertexHelper(mesh))
        {
            helper.GetUIVertexStream(verts); 
        }

        int start = 0;
        int end = verts.Count;
        // Offsets run from -2 to 2 on each axis, but any zero offset is skipped, so 16 copies are
        // drawn at offsets such as (-2,-1) or (1,2).
        for (int i = (-area_x); i < area_x + 1; i++)
        {
            for (int j = (-area_y); j < area_y + 1; j++)
            {
                if (i == 0 || j == 0)
                {
                    continue;
                }

                ApplyShadow(verts, effectColor, start , verts.Count, effectDistance.x + i, effectDistance.y + j);  

                start = end;
                end = verts.Count;  
            }
        }

        // Rebuilds the mesh from the expanded vertex list, replacing its previous contents.
        using (var helper = new VertexHelper())
        {
            helper.AddUIVertexTriangleStream(verts);
            helper.FillMesh(mesh);
        }
    }
}
