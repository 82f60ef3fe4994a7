/*
 * Builds a named parent object and, under it, a child at depth z that holds an empty mesh with a
 * filter, renderer and collider. The class is not a MonoBehaviour, so its owner must set z and
 * gridEffectLevel and then call Start itself.
 */
using UnityEngine;

public class GridEffect
{		
	public float z;
	public int gridEffectLevel;
	public GameObject go;
	GameObject parentGo;
	
	public GridEffect()
	{	
	}
	
	private void Awake() 
	{
	}

	GameObject CreateGridGameObject(float z, GameObject parentGo)
	{		
		GameObject GameObject = new GameObject();
		// The level number is appended to the name, so level 2 gives "GridEffect2" and a mesh
		// named "GridEffect2Mesh".
		GameObject.name="GridEffect"+this.gridEffectLevel;
		
		GameObject.transform.parent=parentGo.transform;				
		GameObject.transform.position=new Vector3(0,0,z);                
        
		MeshFilter filter = (MeshFilter)GameObject.AddComponent(typeof(MeshFilter));
		GameObject.AddComponent(typeof(MeshRenderer));
		
		Mesh mesh = new Mesh();
		mesh.name = GameObject.name+"Mesh";		
		
		filter.sharedMesh = mesh;            		
		mesh.RecalculateBounds();

		GameObject.AddComponent(typeof(MeshCollider));
	        
		return GameObject;
	}
	
	public void Start() 
	{									
		parentGo=new GameObject();
		parentGo.name="GridEffects";
		
		go=CreateGridGameObject(this.z, parentGo);
	}	
		
	public void SetCell(int x, int y, int cellType)
	{   		   		
	}
	
	public void ClearCell(int x, int y)
	{   
	}
	
	public void ClearAllCells()
	{
	}
}
