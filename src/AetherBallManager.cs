/*
 * Ammo ball that rises from its start point while fading, then flies at a constant height toward
 * the current numen. It then sinks onto the numen while brightening and is pooled on landing,
 * adding one to totem energy. It is pooled at once if no numen exists. Mode, step counter and
 * alpha are saved so a loaded ball resumes mid-move.
 */
using System;
using System.Xml;
using UnityEngine;

public class AetherBallManager : AmmoManager
{
	public enum MODE
	{
		LAUNCHING = 0,
		LANDING = 1,
		FLYING = 2
	}

	private const float FLY_SPEED = 5f;

	private const float FLY_HEIGHT = 30f;

	[NonSerialized]
	public float MOVE_TIME = 40f;

	public Color color;

	[NonSerialized]
	public float bottomAlpha = 1f;

	[NonSerialized]
	public float topAlpha = 0.2f;

	[NonSerialized]
	public MODE mode;

	private int moveCounter;

	private PackedSprite sprite;

	private float deltaX;

	private float deltaY;

	private float deltaZ;

	private float deltaScale;

	private float deltaAlpha;

	public void Awake()
	{
		base.Awake();
		sprite = GetComponent<PackedSprite>();
		MAX_ALTITUDE = 30f;
	}

	public override void Start()
	{
		showHealthBar = false;
		base.Start();
	}

	public void Setup(Vector3 startPos)
	{
		mode = MODE.LAUNCHING;
		coords = startPos;
		sprite.color = new Color(color.r, color.g, color.b, bottomAlpha);
		moveCounter = 0;
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
		if (GameSpace.instance.numen == null)
		{
			Pool();
			return;
		}
		if (mode == MODE.LAUNCHING || mode == MODE.LANDING)
		{
			// With MOVE_TIME at 40, each step moves z by -0.75 and alpha by (0.2-1)/40 = -0.02.
			deltaZ = -30f / MOVE_TIME;
			deltaAlpha = (topAlpha - bottomAlpha) / MOVE_TIME;
		}
		if (mode == MODE.LAUNCHING)
		{
			coords = new Vector3(coordX, coordY, coordZ + deltaZ);
			sprite.SetColor(new Color(color.r, color.g, color.b, sprite.color.a + deltaAlpha));
			// The check follows the move, so MOVE_TIME+1 steps run. That is 41 at the default,
			// lowering z by 30.75 and leaving alpha near 0.18.
			if ((float)moveCounter >= MOVE_TIME)
			{
				mode = MODE.FLYING;
				moveCounter = 0;
			}
			else
			{
				moveCounter++;
			}
		}
		else if (mode == MODE.LANDING)
		{
			// Reverses the launch steps. moveCounter starts at 0 here because it was reset when
			// flying began.
			coords = new Vector3(coordX, coordY, coordZ - deltaZ);
			sprite.SetColor(new Color(color.r, color.g, color.b, sprite.color.a - deltaAlpha));
			if ((float)moveCounter >= MOVE_TIME)
			{
				Pool();
				GameSpace.instance.totemEnergy++;
			}
			else
			{
				moveCounter++;
			}
		}
		else
		{
			float dx = GameSpace.instance.numen.coordX - coordX;
			float dy = GameSpace.instance.numen.coordY - coordY;
			float distance = Mathf.Sqrt(dx * dx + dy * dy);
			// Within one 5-unit step the ball snaps onto the numen instead of overshooting, then
			// starts landing.
			if (distance <= 5f)
			{
				coords = new Vector3(GameSpace.instance.numen.coordX, GameSpace.instance.numen.coordY, -30f);
				mode = MODE.LANDING;
			}
			else
			{
				// The ball moves along the unit direction times 5. From 30 units away it takes
				// five moves and then the snap, six ticks in all.
				coords = new Vector3(coordX + dx / distance * 5f, coordY + dy / distance * 5f, -30f);
			}
		}
	}

	public override XmlElement GetXMLRoot(XmlNode doc)
	{
		return XMLHelper.WriteNode(doc, "AetherBall");
	}

	public override XmlNode WriteXML(XmlNode doc)
	{
		XmlNode xmlNode = base.WriteXML(doc);
		XMLHelper.WriteNode(xmlNode, "m", (int)mode);
		XMLHelper.WriteNode(xmlNode, "mc", moveCounter);
		XMLHelper.WriteNode(xmlNode, "al", sprite.color.a);
		return xmlNode;
	}

	public override void ReadXML(XmlNode node)
	{
		base.ReadXML(node);
		mode = (MODE)Enum.ToObject(typeof(MODE), XMLHelper.ReadIntNode(node, "m"));
		moveCounter = XMLHelper.ReadIntNode(node, "mc");
		sprite.SetColor(new Color(color.r, color.g, color.b, XMLHelper.ReadFloatNode(node, "al")));
	}
}
