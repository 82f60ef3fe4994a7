// Stand-in for EZ GUI / SpriteManager 2 (Above and Beyond Software), as modified for the game (UpdateColorsCW3):
// SpriteRoot, PackedSprite, ISpriteMesh, UVAnimation, SPRITE_FRAME. A sprite holds its colour, size, animation
// and frame; its mesh is four vertices round its centre. Nothing is drawn.
// A PackedSprite's animations come from its `animations` field, each "Name" or "Name:FrameCount"
// (e.g. animations=TakeOff:31,Rotations:30 in a prefab description); GetAnim gives null for any other name.
using System.Collections.Generic;
using UnityEngine;

// One frame of a sprite animation: which animation, which frame.
public struct SPRITE_FRAME
{
	internal string animation;

	internal int index;
}

public interface ISpriteMesh
{
	// The four corners, top left, bottom left, bottom right, top right; edits show after UpdateVerts.
	Vector3[] vertices { get; }

	void UpdateVerts();

	// The colour of the four corners, leaving the sprite's colour as it is.
	void UpdateColorsCW3(Color color);
}

internal class SpriteMesh : ISpriteMesh
{
	private Vector3[] verts = new Vector3[4];

	internal Vector3[] shown = new Vector3[4];

	internal Color[] colors = new Color[4];

	public Vector3[] vertices { get { return verts; } }

	internal void SetSize(float width, float height, Color color)
	{
		float w = width / 2f;
		float h = height / 2f;
		verts[0] = new Vector3(-w, h, 0f);
		verts[1] = new Vector3(-w, -h, 0f);
		verts[2] = new Vector3(w, -h, 0f);
		verts[3] = new Vector3(w, h, 0f);
		UpdateVerts();
		UpdateColorsCW3(color);
	}

	public void UpdateVerts()
	{
		shown = (Vector3[])verts.Clone();
	}

	public void UpdateColorsCW3(Color color)
	{
		for (int i = 0; i < 4; i++)
		{
			colors[i] = color;
		}
	}
}

public class SpriteRoot : MonoBehaviour
{
	public Color color = Color.white;

	public float width;

	public float height;

	private SpriteMesh mesh;

	internal SpriteMesh Mesh
	{
		get
		{
			if (mesh == null)
			{
				mesh = new SpriteMesh();
				mesh.SetSize(width, height, color);
			}
			return mesh;
		}
	}

	public void SetColor(Color c)
	{
		color = c;
		Mesh.UpdateColorsCW3(c);
	}

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
		Mesh.SetSize(w, h, color);
	}
}

public class PackedSprite : SpriteRoot
{
	public string[] animations = new string[0];

	private string animName;

	private SPRITE_FRAME frame;

	private Dictionary<string, UVAnimation> anims;

	public ISpriteMesh spriteMesh { get { return Mesh; } }

	public UVAnimation GetAnim(string name)
	{
		if (anims == null)
		{
			anims = new Dictionary<string, UVAnimation>();
			foreach (string a in animations)
			{
				string[] parts = a.Split(':');
				int frames = parts.Length > 1 ? int.Parse(parts[1]) : 1;
				anims[parts[0].Trim()] = new UVAnimation(parts[0].Trim(), frames);
			}
		}
		UVAnimation anim;
		return anims.TryGetValue(name, out anim) ? anim : null;
	}

	// Plays the named animation from the given frame.
	public void PlayAnim(string name, int frameIndex)
	{
		animName = name;
		UVAnimation anim = GetAnim(name);
		if (anim != null)
		{
			anim.SetCurrentFrame(frameIndex);
			SetFrameInfo(anim.GetCurrentFrame());
		}
		else
		{
			SPRITE_FRAME f = new SPRITE_FRAME();
			f.animation = name;
			f.index = frameIndex;
			SetFrameInfo(f);
		}
	}

	public void SetFrameInfo(SPRITE_FRAME f)
	{
		frame = f;
	}
}

public class UVAnimation
{
	private string name;

	private int frameCount;

	private int current;

	internal UVAnimation(string name, int frameCount)
	{
		this.name = name;
		this.frameCount = frameCount < 1 ? 1 : frameCount;
	}

	internal void SetCurrentFrame(int index)
	{
		current = index < 0 ? 0 : (index >= frameCount ? frameCount - 1 : index);
	}

	// Goes to the frame at this point of the animation, 0 (first frame) to 1 (last frame).
	public void SetPosition(float pos)
	{
		pos = Mathf.Clamp(pos, 0f, 1f);
		SetCurrentFrame((int)((frameCount - 1) * pos));
	}

	public SPRITE_FRAME GetCurrentFrame()
	{
		SPRITE_FRAME f = new SPRITE_FRAME();
		f.animation = name;
		f.index = current;
		return f;
	}
}
