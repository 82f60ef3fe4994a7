/*
 * Reads three coordinate fields each frame, clamps them, and on any change builds a procedural
 * map, showing its preview on this UI texture and on a spinning sample object sized by the map's
 * area.
 */
using System;
using UnityEngine;

public class PreviewManager : MonoBehaviour {

	UIInput inputWorldX, inputWorldY, inputWorldZ;

	/// <summary>
	/// Starting at -1 makes the first frame generate a map, since clamped inputs are never
	/// negative.
	/// </summary>
	int lastX = -1, lastY = -1, lastZ = -1;

	GameObject swGo;

	void Start () {
		GetComponent<UITexture>().material = new Material(Shader.Find("Unlit/Transparent Colored"));

		inputWorldX = GameObject.Find("InputWorldX").GetComponent<UIInput>();
		inputWorldY = GameObject.Find("InputWorldY").GetComponent<UIInput>();
		inputWorldZ = GameObject.Find("InputWorldZ").GetComponent<UIInput>();

		swGo = GameObject.Find("SampleWorld");

	}
	
	// Update is called once per frame
	void Update () {

	// Spins about Y at -60 degrees per second.
	swGo.transform.Rotate(0, -2 * Time.deltaTime * 30, 0);

	int iX, iY, iZ;
	iX = 0; iY = 0; iZ = 0;
	// Unparseable text leaves the value at 0.
	try{
	iX = int.Parse(inputWorldX.text);
	} catch(Exception exception){ }
	try{
	iY = int.Parse(inputWorldY.text);
	} catch(Exception exception){ }
	try{
		iZ = int.Parse(inputWorldZ.text);
	} catch(Exception exception){ }
	if(iX < 0){ iX = 0; }
	if(iX > 9999){ iX = 9999; }
	if(iY < 0){ iY = 0; }
	if(iY > 9999){ iY = 9999; }
	if(iZ < 0){ iZ = 0; }
	// Z is held to 0..15, X and Y to 0..9999.
	if(iZ > 15){ iZ = 15; }

	if(iX != lastX || iY != lastY || iZ != lastZ){

	// The coordinates are joined with commas, e.g. "12,5,3".
	ProceduralMap map = new ProceduralMap(ProceduralMap.GetSettingsForGUID(iX + "," + iY + "," + iZ, false));
	map.CreateMap();

		Texture2D imageTexture = map.GeneratePreviewTexture(FilterMode.Point);
	GetComponent<UITexture>().material.mainTexture = imageTexture;

	transform.localScale = new Vector3(map.GAMESPACE_WIDTH, map.GAMESPACE_HEIGHT, 1);

		lastX = iX;
		lastY = iY;
		lastZ = iZ;

		
		Texture2D sampleWorldTex = new Texture2D(map.GAMESPACE_WIDTH * 2, map.GAMESPACE_HEIGHT, TextureFormat.ARGB32, false);
		sampleWorldTex.wrapMode = TextureWrapMode.Repeat;
		sampleWorldTex.filterMode = FilterMode.Point;
		
		Color[] cols1 = imageTexture.GetPixels();
		sampleWorldTex.SetPixels(0, 0, map.GAMESPACE_WIDTH, map.GAMESPACE_HEIGHT, cols1);
		
		for(int i = 0; i < map.GAMESPACE_HEIGHT; i++){
			// Column ii is copied to 2W-1-ii, mirroring into the right half; with width 4, column
			// 0 lands at 7.
			for(int ii = map.GAMESPACE_WIDTH - 1; ii >= 0; ii--){
				Color pxl = imageTexture.GetPixel(ii, i);
				sampleWorldTex.SetPixel(map.GAMESPACE_WIDTH * 2 - 1 - ii, i, pxl);
			}
		}
		
		sampleWorldTex.Apply(false);
		
		swGo.renderer.material.mainTexture = imageTexture;
		
		// A 200 by 50 map gives sqrt(10000)/100 = 1.
		float scale = Mathf.Sqrt(map.GAMESPACE_WIDTH * map.GAMESPACE_HEIGHT) / 100;
		swGo.transform.localScale = new Vector3(scale, scale, scale);

	}
	}
}
