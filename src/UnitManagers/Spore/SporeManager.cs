/*
 * Flies a spore toward a target point, one MOVE_SPEED step per GameUpdate. Along the way it arcs
 * in altitude over startingDistance, grows in over 30 ticks and drops a trail. On arrival Kaboom
 * pools it and adds its creeper payload at its cell. A deployed shield covering that cell first
 * absorbs all or part of the payload from its own ammo. Damage that empties health pools it
 * through the same Cleanup with no payload. Cleanup restores health and removes it from the spores
 * and beamTargets lists.
 */
using UnityEngine;

public class SporeManager : AmmoManager {
    public float MOVE_SPEED = 1f;
    [System.NonSerialized] public float targetX, targetY;
    /// <summary>
    /// A payload of zero or less draws the spore white and makes Kaboom skip the shield handling.
    /// </summary>
    [System.NonSerialized] public int CREEPER_PAYLOAD = 5000000;

    private float rotationRate;

    private float _startingDistance = 1f;

    public bool changeAltitude = true;
    public float startingDistance{
        get{
            return _startingDistance;
        }
        // Altitude peaks at 20% of the distance and the shadow offset is half that, so a distance
        // of 50 gives 10 and 5.
        set{
            _startingDistance = value;
            this.MAX_ALTITUDE = this._startingDistance * 0.2f;
            this.SHADOW_DIST = this.MAX_ALTITUDE / 2f;
        }
    }

    public override void Awake(){
        base.Awake();
    }

    public override void Start(){
        base.Start();
        PackedSprite p = GetComponent<PackedSprite>();
        if(CREEPER_PAYLOAD <= 0)
            p.SetColor(Color.white);
        else
            p.SetColor(SporeManager.ModifiedColor(CreeperTexture.GetColorFromLevel(2), 1.3f));
        rotationRate = 1f;
        // Starts at zero scale; GameUpdate grows it.
        transform.localScale = new Vector3(0f, 0f, 1f);
    }

    public override bool Damage(float amt){
        // Returns true only when this hit destroys the spore.
        health -= amt;

        if(health <= 0f){ //destroyed
            health = 0f;

            if(GameSpace.instance.showExplosions) EffectManager.GetEffect("SporeExplosion", this.transform.localPosition + new Vector3(0f,0f,-0.02f), new Vector3(1f,1f,1f), 0.025f);
            AudioController.Play("sporeExplosion");
            // A shot-down spore goes back to the pool without releasing any creeper.
            this.Cleanup();

            return true;
        }
        else{
            return false;
        }
    }

    private void Cleanup(){
        // Health is refilled before pooling so a reused spore starts at full health.
        health = MAX_HEALTH;

        healthBar.active = false;
        GameSpace.instance.spores.Remove(this);
        GameSpace.instance.beamTargets.Remove(this);

        Pool();
    }

    public override void Reset(){
        base.Reset();
    }

    /// <summary>
    /// A multiplier above 1 blends toward white by the excess, so red 0.4 at 1.3 becomes 0.4 + 0.6
    /// * 0.3 = 0.58; otherwise channels are scaled and capped at 1, and alpha is always 1.
    /// </summary>
    public static Color ModifiedColor(Color c, float multiplier){
        float r, g, b;

        if(multiplier > 1){
            float mod = multiplier - 1f;

            r = c.r + (1f - c.r) * mod;
            g = c.g + (1f - c.g) * mod;
            b = c.b + (1f - c.b) * mod;
            if(r > 1f) r = 1f;
            if(g > 1f) g = 1f;
            if(b > 1f) b = 1f;
        }
        else{
            r = c.r * multiplier;
            if(r > 1f) r = 1f;
            g = c.g * multiplier;
            if(g > 1f) g = 1f;
            b = c.b * multiplier;
            if(b > 1f) b = 1f;
        }

        return new Color(r,g,b);
    }

    public override void GameUpdate(){
        float dirX = targetX - coordX;
        float dirY = targetY - coordY;
        float mag = Mathf.Sqrt(dirX * dirX + dirY * dirY);
        // Within one step of the target it snaps onto the target and bursts.
        if(mag < MOVE_SPEED){
            coords = new Vector3(targetX, targetY, coordZ);
            this.Kaboom();
        }
        else{
            if(this.changeAltitude)
                coordZ = -Mathf.Sin(mag / this.startingDistance * Mathf.PI) * MAX_ALTITUDE;
            coords = new Vector3(coordX + dirX / mag * MOVE_SPEED, coordY + dirY / mag * MOVE_SPEED, coordZ);
        }
        float pos = updateCount * 0.15f;
        float scaleX = 1f;
        float scaleY = 1f;

        // Scale rises linearly from 0 to full over the first 30 ticks.
        float scaleModifier = (float)updateCount / 30f;
        if(scaleModifier > 1f) scaleModifier = 1f;

        transform.localScale = new Vector3(scaleModifier * scaleX, scaleModifier * scaleY, 1f);
        this.CreateTrail(Mathf.Sin(pos), Mathf.Cos(pos*1.2f));
        rotation -= rotationRate;
        base.GameUpdate();
    }

    void CreateTrail(float wx, float wy){
        // Every 7th tick a trail puff spawns up to 3 units off the spore, wobbling with the sine
        // and cosine terms.
        if(updateCount % 7 == 0){
            Vector3 pos = this.transform.localPosition + new Vector3(wx * 3f, wy * 3f, 0f);
            pos.z += 0.01f;

            EffectManager.GetEffect("SporeTrail", pos, new Vector3(1f,1f,1f), 0.02f);
        }
    }

    private void Kaboom(){
        //mist effect and fizzle

        this.Cleanup();

        int creeper;

        ShieldGeneratorManager s = this.GetShield();
        // The shield pays 10 ammo; with only 4 it is left 6 short, so 6/10 of a 5,000,000 payload,
        // 3,000,000, gets through and its ammo drops to 0.
        if(s != null && CREEPER_PAYLOAD > 0){
            float sammo = s.ammo;
            //fizzle spore
            sammo-=10f;
            if(sammo < 0){
                creeper = (int)(CREEPER_PAYLOAD * -sammo/10f);
                sammo = 0f;
            }
            else creeper = 0;
            s.ammo = sammo;
            s.Damage(0.35f);
            s.HitShield();
            //mist effect
            int mistDots = (CREEPER_PAYLOAD - creeper)/1000000 * 8;
            if(mistDots > 100f) mistDots = 100;
            for(int idx = 0; idx < mistDots; idx ++){
                MistManager.GetMist(
                    transform.localPosition.x, transform.localPosition.y, transform.localPosition.z,
                    new Color(0.5f,0.6f,1f), 60, 60, 0.1f, 0.7f);
            }
        }
        else{
            creeper = this.CREEPER_PAYLOAD;
        }

        // Creeper is added only when some of it got past the shield.
        if(creeper != 0)
            GameSpace.instance.creeperSimulation.AddCreeper(this.gameSpaceX, this.gameSpaceY, creeper, true, true);

        AudioController.Play("creeperShrapnelHit");
    }

    /// <summary>
    /// Returns the first deployed shield in list order whose range, compared squared, covers the
    /// spore's cell.
    /// </summary>
    private ShieldGeneratorManager GetShield(){
        foreach(ShieldGeneratorManager shield in GameSpace.instance.shieldGenerators){
            if(!shield.deployed) continue;

            int dx = shield.gameSpaceX - this.gameSpaceX;
            int dy = shield.gameSpaceY - this.gameSpaceY;
            int dist = dx * dx + dy * dy;
            if(dist <= shield.RANGE * shield.RANGE) return shield;
        }

        return null;
    }

    public override System.Xml.XmlElement GetXMLRoot(System.Xml.XmlNode doc){
        return XMLHelper.WriteNode(doc, "Spore");
    }

    public override System.Xml.XmlNode WriteXML(System.Xml.XmlNode doc){
        System.Xml.XmlNode SporeManager = base.WriteXML(doc);

        XMLHelper.WriteNode(SporeManager, "tX", this.targetX);
        XMLHelper.WriteNode(SporeManager, "tY", this.targetY);

        XMLHelper.WriteNode(SporeManager, "sD", this.startingDistance);

        XMLHelper.WriteNode(SporeManager, "C_P", this.CREEPER_PAYLOAD);

        return SporeManager;
    }

    public override void ReadXML(System.Xml.XmlNode node){
        this.targetX = XMLHelper.ReadFloatNode(node, "tX");
        this.targetY = XMLHelper.ReadFloatNode(node, "tY");

        // Set through the property so altitude and shadow distance are recomputed on load.
        this.startingDistance = XMLHelper.ReadFloatNode(node, "sD");

        this.CREEPER_PAYLOAD = XMLHelper.ReadIntNode(node, "C_P");

        base.ReadXML(node);
    }
}
