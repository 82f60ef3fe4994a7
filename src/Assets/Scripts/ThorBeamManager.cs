/*
 * Runs eight beams on a unit that has a ThorManager, striking the nearest beam targets in range
 * each game tick. Start adds this component to the unit's managers list and pools the beam lines.
 * GameUpdate scans GameSpace.beamTargets only when the beam is enabled, the unit is enabled and
 * armed, and it holds at least one shot's ammo. FireAtSpores then assigns one pooled beam line per
 * target, nearest first, charging ammo and dealing damage per beam, and a looping sound follows
 * whether any beam fired.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThorBeamManager : MonoBehaviour, IManager
{
    private UnitManager um;

    private int NUM_BEAMS = 8;
    /// <summary>
    /// Ammo per beam per tick; a full volley of eight costs about 1.33.
    /// </summary>
    private float FIRE_COST = 0.16666667f;

    private List<ParticleBeamLineManager> particleBeamLines = new List<ParticleBeamLineManager>();
    private bool beamVisible = false;
    private AudioObject beamSound;

	/// <summary>
	/// Range in cells is 40 plus 2 per fire range tech level. DAMAGE_AMT is 2 / (70 - 5 × fire rate
	/// level): about 0.029 per beam per tick with none and 0.044 at level 5.
	/// </summary>
	public static int BASE_RANGE { get { return 32 + 8 + UnitSettings.techFireRangeCount * 2; } }
	private int RANGE { get { return BASE_RANGE; } }
	private float DAMAGE_AMT { get { return 1.0f / (70 - 5 * UnitSettings.techFireRateCount) * 2f; } }

    public float mountPosX;
    public float mountPosY;

    private float mountAngle;
    private float mountDist;

    class SporePair
    {
        public UnitManager sm;
        public float d2;

        public SporePair(UnitManager sm, float d2)
        {
            this.sm = sm;
            this.d2 = d2;
        }
    }

    private void Start()
    {
        um = GetComponent<UnitManager>();
        um.managers.Add(this);
        CreateBeams(NUM_BEAMS);
        // Stores the mount offset as an angle and a distance, with Y negated and the distance
        // scaled by 8, the same factor ScanForSpores applies to RANGE, so FireAtSpores can rotate
        // it with the unit.
        mountAngle = Mathf.Atan2(-mountPosY, mountPosX);
        mountDist = Mathf.Sqrt(mountPosX * mountPosX + mountPosY * mountPosY) * 8;
    }

    public void Reset()
    {
    }

    private void Update()
    {
        HandleSound();
    }

    public void GameUpdate()
    {
        List<SporePair> sporesTargeted = null;
        if (((ThorManager)um).beamEnabled && um.enabled && um.armed && um.ammo >= FIRE_COST)
            sporesTargeted = ScanForSpores();
        FireAtSpores(NUM_BEAMS, sporesTargeted);
    }

    public void Destroy()
    {
        foreach (ParticleBeamLineManager pblm in particleBeamLines)
        {
            pblm.enabled = false;
            Object.Destroy(pblm);
        }
        AudioController.Stop("particleBeamFire");
    }

    private void HandleSound()
    {
        // Create or stop sound based on if beam is visible
        if (!GameSpace.instance.paused && beamVisible && !GameSpace.instance.firstUpdate)
        {
            if (beamSound == null)
            {
                beamSound = AudioController.Play("particleBeamFire");
            }
        }
        else
        {
            if (beamSound != null)
            {
                beamSound.Stop();
                beamSound = null;
            }
        }
    }

    private void CreateBeams(int numBeams)
    {
        for (int i = 0; i < numBeams; i++)
        {
            // Beams are created once here and only toggled afterwards.
            ParticleBeamLineManager pblm = ((GameObject)Instantiate(Resources.Load("ParticleBeamLine"), Vector3.zero, Quaternion.identity)).GetComponent<ParticleBeamLineManager>();
            particleBeamLines.Add(pblm);
            pblm.enabled = false;
        }
    }

    private void FireAtSpores(int numBeams, List<SporePair> spores)
    {
        int lineNum = 0;
        // Recomputed each tick; HandleSound plays the sound only while some beam fired.
        beamVisible = false;
        for (int i = 0; i < numBeams; i++)
        {
            ParticleBeamLineManager pblm = particleBeamLines[i];
            // Beam i takes the i-th nearest target. Beams beyond the target count or the remaining
            // ammo are switched off, so a low-ammo volley can be partial.
            if (spores != null && lineNum < spores.Count && um.ammo >= FIRE_COST)
            {
                // The origin rotates the mount offset by the unit's rotation, converted from
                // degrees.
                float angle = (um.rotation * Mathf.Deg2Rad) + mountAngle;
                float posX = transform.localPosition.x + Mathf.Cos(angle) * mountDist;
                float posY = transform.localPosition.y + Mathf.Sin(angle) * mountDist;
                UnitManager target = spores[lineNum].sm;

                um.ammo -= FIRE_COST;
                pblm.enabled = true;
                pblm.SetPositions(new Vector3(posX, posY, -0.01f), target.transform.localPosition + new Vector3(0, 0, -10), 3);
                lineNum ++;
				target.Damage(DAMAGE_AMT);
                beamVisible = true;
            }
            else
                pblm.enabled = false;
        }
    }

    private List<SporePair> ScanForSpores()
    {
        // Stays null when nothing is in range, which makes FireAtSpores switch all beams off.
        List<SporePair> sporesTargeted = null;

        // RANGE × 8 is compared against localPosition distances: 40 cells gives 320, or 102400
        // squared.
        int range = RANGE * 8;
        int rangeAbs2 = range * range;

        float sporePosX;
        float sporePosY;
        float d2;

        foreach (UnitManager sm in GameSpace.instance.beamTargets)
        {
            if (sm.destroyed) continue;
            sporePosX = sm.transform.localPosition.x - um.coordX;
            sporePosY = sm.transform.localPosition.y - um.coordY;
            d2 = sporePosX * sporePosX + sporePosY * sporePosY;
            if (d2 <= rangeAbs2)
            {
                // Spores with no creeper payload are skipped; every other beam target in range
                // qualifies.
                if (!(sm is SporeManager) || ((SporeManager)sm).CREEPER_PAYLOAD > 0)
                {
                    if (sporesTargeted == null)
                        sporesTargeted = new List<SporePair>();
                    sporesTargeted.Add(new SporePair(sm, d2));
                }
            }
        }
        if (sporesTargeted != null)
            sporesTargeted.Sort((sp1, sp2) => (int)(sp1.d2 - sp2.d2));
        return sporesTargeted;
    }

    public virtual System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc)
    {
        // Writes an empty element; no beam state is saved or read back.
        System.Xml.XmlElement node = XMLHelper.WriteNode(doc, "ThorBeamManager");
        return node;
    }

    public virtual void ReadXML(System.Xml.XmlNode node)
    {
    }
}
