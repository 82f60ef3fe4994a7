using UnityEngine;

/// <summary>
/// Builds a UV sphere mesh at runtime and spins it about local Y by rotationRate degrees each
/// frame, so spin speed follows frame rate.
/// </summary>
public class GalaxyWorldSphere  : MonoBehaviour {
	public float radius;
	public int numSegments;
	public int numStrips;
	public float rotationRate;
	public int worldType;
	public bool fullUV;
	
	void Start() {
	}
	
	/// <summary>
	/// Start builds nothing. The caller sets the public fields and then calls Init.
	/// </summary>
	public void Init() {
		MakeSphere(radius,numSegments,numStrips,worldType);
	}

	void Update () {
		transform.Rotate(0,rotationRate,0);
	}
	

	private void MakeSphere(float radius, int numSegments, int numStrips, int worldType) {
		
		// The non-fullUV mode treats the texture as a 4x4 atlas. worldType 6 picks column 2, row
		// 1, offset (0.5, 0.25), so worldType should stay within 0..15.
		float uvSize = 1.0f/4;
		
		float uvSize_X = uvSize;
		float uvSize_Y = uvSize;
		int worldX = worldType%4;
		int worldY = worldType/4;
		float uvColOffset=uvSize_X*worldX;
		float uvRowOffset=uvSize_Y*worldY;
		
		MeshFilter meshFilter = (MeshFilter)GetComponent(typeof(MeshFilter));
		// Reading MeshFilter.mesh gives this object its own mesh instance, so building here leaves
		// other spheres untouched.
		Mesh mesh = meshFilter.mesh;
        
		// Each ring repeats its first point as a last one at u = 1. This gives a UV seam instead
		// of wrapping back to u = 0.
		int numPointsPerRingAround = numSegments+1;
		int numRings = numStrips+1;	// need the extra ring to make up for the vertices
									// (and add a little UV distortion)
									// This will cover the last little bit of pixels
		
        // vertices, normals and UVs
        Vector3[] vertices	= new Vector3[numRings*numPointsPerRingAround];
        Vector3[] normals	= new Vector3[vertices.Length]; 
        Vector2[] uvs		= new Vector2[vertices.Length];		// 1 vertex for every uv
              
        // triangles
        int nbFaces = numStrips*numSegments * 2;// // 2 triangles per square section
        int nbTriangles = nbFaces*3;
        int[] triangles = new int[ nbTriangles ]; // all the mesh triangles (by index, not values)
        
        // Many numbers to calculate over and over,
        //   So pre-calc them now:
		Vector3[] circlePoints = new Vector3[numSegments+1];
		for(int i = 0; i <= numSegments; i++) {// the extra segment will go back to the 0 degree x, z
			// numSegments and numStrips must be at least 1, or these divisions produce NaN
			// positions.
			float percentAroundCircle = i*1.0f/(numSegments*1.0f);
			float angle = percentAroundCircle * 360 * Mathf.Deg2Rad;
			circlePoints[i].x	=  Mathf.Sin (angle);
			circlePoints[i].z		=  Mathf.Cos (angle);
		}
		
		//	Now that we pre-calculated the circlePoints, we loop around the
		//	points and make the top "side" of the stripe
		for(int heightRing = 0; heightRing <= numStrips; heightRing++) {
			float percentAroundCircle = heightRing*1.0f/(numStrips*1.0f);			// percent description of which ring we're working on... first, is 0% last is 100%
			// Rings run from the top pole (y = 1) to the bottom (y = -1). The ring radius is sin
			// of the same angle.
			float ringY = Mathf.Cos (percentAroundCircle*Mathf.PI);
			float ringYFactor = Mathf.Sin (percentAroundCircle*Mathf.PI);// this is how diameter gets bigger and smaller for each ring going down
			
			for(int currPntAroundCircle = 0; currPntAroundCircle <= numSegments; currPntAroundCircle++) {
				// here we actually calculate the real vertices
				float ringPercent = currPntAroundCircle*1.0f/(numSegments*1.0f);
				Vector3 tempVertexSpotAround = circlePoints[currPntAroundCircle];
		        vertices[heightRing * numPointsPerRingAround + currPntAroundCircle] = tempVertexSpotAround * ringYFactor;
		       	vertices[heightRing * numPointsPerRingAround + currPntAroundCircle].y=ringY;
		       	normals[heightRing * numPointsPerRingAround + currPntAroundCircle] = tempVertexSpotAround*ringYFactor;
		       	normals[heightRing * numPointsPerRingAround + currPntAroundCircle].y=ringY;
		       	// The normals come from the unit-sphere point before this scaling, so they stay
		       	// unit length.
		       	vertices[heightRing * numPointsPerRingAround + currPntAroundCircle] *= radius;
		       	
				if (fullUV) {
		       		//	typical uv setup using all the texture
					uvs[heightRing * numPointsPerRingAround + currPntAroundCircle] = new Vector2(ringPercent, 1-percentAroundCircle);
		       	} else {
		       		//	customized to a 4 by 4 block of textures
		       		uvs[heightRing * numPointsPerRingAround + currPntAroundCircle] = new Vector2(uvColOffset+(ringPercent*uvSize_X), uvRowOffset+((1.0f-percentAroundCircle)*uvSize_Y));
		        }
				
			}
		}
		// here we are loop around the stripes connecting the top ring to the bottom ring
		// drawing 2 triangles and creating faces between them
		// 
		//	B - F
		//	| \ |
		//	A - C
		//
	    for(int i=0; i<numStrips; i++) {
			for(int j=0; j<numSegments; j++) {        
				// Each quad between ring i and ring i+1 takes 6 indices. Changing the index order
				// flips the faces.
				int triOffset = (i*numSegments+j)*6; // where we are starting to think about triangles
				
				//	pointA is our start point, and we will just continue 2 triangles... 
				//aVertOffset is  = tells you how where to start for the "1st pt" on that ring and next ring
				int aVertOffset = (i*numPointsPerRingAround)+j; 
				int bVertOffset = aVertOffset+1;
				int cVertOffset = ((i+1)*numPointsPerRingAround)+j;
				int dVertOffset = cVertOffset+1;
			   
				triangles[triOffset+0] = aVertOffset;
				triangles[triOffset+1] = cVertOffset;
				triangles[triOffset+2] = bVertOffset;
				
				triangles[triOffset+3] = bVertOffset;
				triangles[triOffset+4] = cVertOffset;
				triangles[triOffset+5] = dVertOffset;
			}
		}
		
        // Vertices go in before triangles, because Unity rejects indices past the current vertex
        // count.
        mesh.vertices = vertices;
        mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = triangles;
	}
}
