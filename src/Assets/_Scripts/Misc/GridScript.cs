/*
 * Builds a gray line grid over the game space, with cells 8 units wide, once at Start. Show and
 * Hide then toggle its visibility.
 */
using UnityEngine;

public class GridScript : MonoBehaviour {			
	public VectorLine lines;
    public Material lineMaterial;
	
	// Use this for initialization
	void Start () {				
		// Each line needs two points, and there are width+1 vertical and height+1 horizontal
		// lines; for example, width 3 and height 2 give 4*2+3*2=14 points.
		Vector3[] linePoints=new Vector3[(GameSpace.GAMESPACE_WIDTH+1)*2+(GameSpace.GAMESPACE_HEIGHT+1)*2];

		//Create the vertical line for the grid
		int i=0;
		for (int x=0;x<=GameSpace.GAMESPACE_WIDTH;x++)
		{			
			linePoints[i]=new Vector3(x*8,0,0);
			i++;
			linePoints[i]=new Vector3( x*8,GameSpace.GAMESPACE_HEIGHT*8,0);
			i++;
		}
				
		for (int y=0;y<=GameSpace.GAMESPACE_HEIGHT;y++)
		{			
			linePoints[i]=new Vector3(0,y*8,0);
			i++;
			linePoints[i]=new Vector3(GameSpace.GAMESPACE_WIDTH*8,y*8,0);
			i++;
		}

		lines = new VectorLine("gridLines", linePoints, Color.gray, null, 1.0f);
		lines.active = true;
        // Drawn once while active and then deactivated, so the grid starts hidden until Show is
        // called.
        lines.Draw(transform);
		lines.active = false; 
	}
	
	public void Show()
	{
		lines.active = true;
	}
	
	public void Hide()
	{
		lines.active = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
