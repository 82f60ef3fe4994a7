// Stand-in for NGUI 2.x: UIWidget and the widgets the game uses (UILabel, UISprite, UISlicedSprite, UIFilledSprite,
// UITexture). Widgets keep their values (text, colour, sprite name, fill, texture); nothing is drawn.
// The values live in [SerializeField] fields, so Instantiate copies them and scene descriptions can set them.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		Center
	}

	[SerializeField]
	private Color mColor = Color.white;

	// Set by MarkAsChanged: the geometry would be rebuilt (OnFill) at the next draw; nothing draws here.
	internal bool changed = true;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				changed = true;
			}
		}
	}

	public float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public Transform cachedTransform { get { return transform; } }

	// Whether the widget keeps its own material instead of the atlas's.
	public virtual bool keepMaterial { get { return false; } }

	public void MarkAsChanged()
	{
		changed = true;
	}

	// Snaps the widget to whole pixels: position and scale rounded.
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		t.localPosition = pos;
		Vector3 scale = t.localScale;
		scale.x = Mathf.RoundToInt(scale.x);
		scale.y = Mathf.RoundToInt(scale.y);
		t.localScale = scale;
		changed = true;
	}

	// Adds the widget's geometry; a plain widget has none.
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
	}
}

public class UILabel : UIWidget
{
	[SerializeField]
	private string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			if (mText != value)
			{
				mText = value;
				MarkAsChanged();
			}
		}
	}
}

public class UISprite : UIWidget
{
	[SerializeField]
	private string mSpriteName = "";

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				MarkAsChanged();
			}
		}
	}
}

public class UISlicedSprite : UISprite
{
}

public class UIFilledSprite : UISprite
{
	[SerializeField]
	private float mFillAmount = 1f;

	// The filled part, 0 to 1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp(value, 0f, 1f);
			if (mFillAmount != v)
			{
				mFillAmount = v;
				MarkAsChanged();
			}
		}
	}
}

public class UITexture : UIWidget
{
	[SerializeField]
	private Material mMat;

	[SerializeField]
	private Texture mTexture;

	public Material material
	{
		get { return mMat; }
		set
		{
			mMat = value;
			MarkAsChanged();
		}
	}

	// The texture shown: the material's when it has one.
	public Texture mainTexture
	{
		get { return mMat != null && mMat.mainTexture != null ? mMat.mainTexture : mTexture; }
		set
		{
			mTexture = value;
			if (mMat != null)
			{
				mMat.mainTexture = value;
			}
			MarkAsChanged();
		}
	}
}
