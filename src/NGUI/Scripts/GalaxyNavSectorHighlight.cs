/*
 * Draws a 640x480 galaxy map overlay that tints the current sector (GalaxySpace.sectorUID) and
 * highlights the sector under the mouse. LateUpdate finds the hovered sector each frame by testing
 * the hit point against fixed polygon outlines with ContainsPoint, and sends a left click on it to
 * GalaxySpace.instance.FlyToSector. When the hovered sector changes, it plays a sound and calls
 * MarkAsChanged so NGUI rebuilds the geometry through OnFill. OnFill scales outline points into
 * unit space with GetWP, and the 640x480 local scale set by MakePixelPerfect turns them back into
 * map pixels.
 */
using UnityEngine;

/// <summary>
/// Highlights the current and the hovered sector of the galaxy navigation map.
/// </summary>

[ExecuteInEditMode]
public class GalaxyNavSectorHighlight : UIWidget
{
    /// <summary>
    /// Sector outlines in map pixel coordinates (x 0..639, y 0..479), indexed by sector id. Each
    /// has 4 or 8 points, so OnFill always adds whole groups of four vertices, the same size as its
    /// placeholder quad. Repeated points give zero-length edges that ContainsPoint never counts.
    /// </summary>
    Vector2[][] sectors= new Vector2[][] {
        new Vector2[] { new Vector2(0,479),  new Vector2(120,361),  new Vector2(147,335),  new Vector2(275,479) },
        new Vector2[] { new Vector2(275,479),  new Vector2(220,418),  new Vector2(238,349),  new Vector2(369,371),  new Vector2(369,371),  new Vector2(533,398),  new Vector2(463,479),  new Vector2(275,479) },
        new Vector2[] { new Vector2(463,479),  new Vector2(533,398),  new Vector2(639,277),  new Vector2(639,479) },
        new Vector2[] { new Vector2(120,361),  new Vector2(115,190),  new Vector2(191,197),  new Vector2(147,335),  new Vector2(147,335),  new Vector2(191,197),  new Vector2(274,203),  new Vector2(220,418) },
        new Vector2[] { new Vector2(274,203),  new Vector2(216,119),  new Vector2(345,101),  new Vector2(354,201),  new Vector2(274,203),  new Vector2(354,201),  new Vector2(369,371),  new Vector2(238,349) },
        new Vector2[] { new Vector2(369,371),  new Vector2(354,201),  new Vector2(606,316),  new Vector2(533,398) },
        new Vector2[] { new Vector2(0,122),  new Vector2(0,0),  new Vector2(134,0),  new Vector2(216,119),  new Vector2(0,122),  new Vector2(216,119),  new Vector2(274,203),  new Vector2(115,190) },
        new Vector2[] { new Vector2(134,0),  new Vector2(374,0),  new Vector2(345,101),  new Vector2(216,119) },
        new Vector2[] { new Vector2(345,101),  new Vector2(374,0),  new Vector2(533,0),  new Vector2(512,109),  new Vector2(345,101),  new Vector2(512,109),  new Vector2(481,259),  new Vector2(354,201) },
        new Vector2[] { new Vector2(533,0),  new Vector2(639,0),  new Vector2(639,277),  new Vector2(512,109),  new Vector2(512,109),  new Vector2(639,277),  new Vector2(606,316),  new Vector2(481,259) },
        new Vector2[] { new Vector2(0,479),  new Vector2(0,122),  new Vector2(115,190),  new Vector2(120,361) },

    };

    /// <summary>
    /// -1 means no sector is hovered.
    /// </summary>
    int selectedSector = -1;
    /// <summary>
    /// Starts at -2, which selectedSector never holds, so the first LateUpdate always plays the
    /// sound and marks the widget changed.
    /// </summary>
    int lastSelectedSector = -2;
    public override bool keepMaterial { get { return true; } }

    /// <summary>
    /// A fixed 640x480 scale is what makes the unit-space vertices from GetWP match the pixel
    /// outlines.
    /// </summary>
    public override void MakePixelPerfect ()
    {
        Vector3 v = cachedTransform.localScale;
        v.x = 640;
        v.y = 480;
        v.z = 1;
        cachedTransform.localScale = v;
        base.MakePixelPerfect();
    }
    


    void LateUpdate ()
    {
        //Determine if the mouse is hoovering over sectorHighlight boundry
        if( UICamera.hoveredObject !=null && UICamera.hoveredObject.name=="SectorHighlight" ) {
            // Offset of the hit from the widget origin in screen pixels. The y is then flipped
            // against the 480-pixel map height to match the outline coordinates.
            Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(UICamera.lastHit.point) - UICamera.mainCamera.WorldToScreenPoint(this.gameObject.transform.position);
            pos.y =  480-pos.y;
            selectedSector = -1;
            // The first outline that contains the point wins, so points on a shared edge go to the
            // lower index.
            for( int i=0;i<sectors.Length;i++ ) {
                Vector2[] poly = sectors[i];
                if( ContainsPoint(poly, pos ) ) {
                    selectedSector = i;
                    break;
                }
            }
        } else {
            selectedSector = -1;
        }

        //clear the hover if it is the current sector
        if( selectedSector == GalaxySpace.sectorUID ) {
            selectedSector=-1;
        }

        //fail safe
        if( selectedSector > 9 ) {
            selectedSector = -1;
        }

        //hovering and clicked
        if( selectedSector != -1 && Input.GetMouseButtonDown(0)) {
            int id = selectedSector;
            if( id <= 9 ) {
                GalaxySpace.instance.FlyToSector( id );
            }
        }

        //If the sector we are hoveroing over changes play sound
        if( selectedSector != lastSelectedSector ) {
            AudioController.Play( "GalaxyNavMapOver" );
            MarkAsChanged();
        }

        lastSelectedSector = selectedSector;

    }

    /// <summary>
    /// Example: map point (320,240) becomes (0.5,-0.5,0). Negating y makes map rows run downward.
    /// </summary>
    Vector3 GetWP( Vector2 p ) {
        return new Vector3 (p.x/640.0f,-p.y/480.0f,0.0f);
    }

   
    /// <summary>
    /// Fill the geometry's buffers.
    /// </summary>

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {

        //draw current sector
        if( GalaxySpace.sectorUID != -1 ) {
            // Indexes sectors directly, so any sectorUID other than -1 must be 0..10.
            for( int i=0;i<sectors[GalaxySpace.sectorUID].Length;i++ ) {
                Vector3 wc = GetWP(sectors[GalaxySpace.sectorUID][i]);
                verts.Add(wc); 
                uvs.Add(Vector2.one); 
                cols.Add(new Color(0,1,0,0.1f));
            }
        }

        //draw selected sector
        if( selectedSector == -1 ) {//if none selected draw a 1x1 polygon to make it just draw the outline
            // With no hover, a tiny quad stands in for the highlight. At 0.01 units it is 6.4 by
            // 4.8 pixels after the 640x480 scale.
            verts.Add(new Vector3(1.0f/100.0f,0,0));
            verts.Add(new Vector3(1.0f/100.0f, -1.0f/100.0f,0));
            verts.Add(new Vector3(0, -1.0f/100.0f,0));
            verts.Add(new Vector3(0,0,0));
            uvs.Add(Vector2.one);
            uvs.Add(new Vector2(1,0));
            uvs.Add(Vector2.zero);
            uvs.Add(new Vector2(0,1));
            cols.Add(color);
            cols.Add(color);
            cols.Add(color);
            cols.Add(color);
        } else {
            for( int i=0;i<sectors[selectedSector].Length;i++ ) {
                Vector3 wc = GetWP(sectors[selectedSector][i]);
                verts.Add(wc); 
                uvs.Add(Vector2.one); 
                cols.Add(color);
            }
        }
    }

    /// <summary>
    /// Even-odd ray test: each edge (j,i) that a rightward ray from p crosses toggles inside. j
    /// starts at the last point, so the closing edge is included. The half-open y test skips
    /// horizontal edges, which avoids dividing by zero, and counts a shared vertex only once.
    /// Example: square (0,0),(10,0),(10,10),(0,10) with p=(5,5) gives one crossing, at x=10, so it
    /// returns true.
    /// </summary>
    bool ContainsPoint( Vector2[] polyPoints, Vector2 p ) {
        int j = polyPoints.Length-1;
        bool inside = false;
        for (int i = 0; i < polyPoints.Length; j = i++)
        {
            if (((polyPoints[i].y <= p.y && p.y < polyPoints[j].y) ||
                (polyPoints[j].y <= p.y && p.y < polyPoints[i].y)) &&
                (p.x < (polyPoints[j].x - polyPoints[i].x) * (p.y - polyPoints[i].y) / (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x))
            {
                inside = !inside;
            }
        }
        return inside;
    }


}
