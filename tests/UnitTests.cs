using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The units of the build panel and the enemies doing their jobs in Mission0 (Play.Launched). Where a
// test is about a unit's job rather than the economy, its Command Node's energy is kept full (Charge).
public class UnitTests
{
	private static void Charge(GameSpace gs)
	{
		foreach (CommandNodeManager cn in gs.commandNodes)
		{
			cn.energyManager.energyStash = cn.energyManager.energyStashMax;
		}
	}

	// Steps at 4X in chunks of 25 frames, the Command Nodes charged before each chunk.
	private static void Run(GameSpace gs, int chunks)
	{
		// Charge runs only at the start of each chunk, so energy can still run low within the 25
		// frames.
		Play.Run("press 4XButton");
		for (int i = 0; i < chunks; i++)
		{
			Charge(gs);
			Play.Run("frames 25");
		}
	}

	/// <summary>
	/// Sums creeper over the square of side 2r+1 centred on (cx, cy); r = 9 covers 19 × 19 = 361
	/// cells.
	/// </summary>
	private static int Creeper(GameSpace gs, int cx, int cy, int r)
	{
		int total = 0;
		for (int x = cx - r; x <= cx + r; x++)
		{
			for (int y = cy - r; y <= cy + r; y++)
			{
				// A negative reading counts as zero, so it cannot cancel creeper in other cells.
				total += Math.Max(0, gs.creeperSimulation.GetCreeper(x, y, false));
			}
		}
		return total;
	}

	private static int AmmoCount(string name)
	{
		// Counts only shots alive at this moment, matched by their exact object name.
		return GameObject.FindGameObjectsWithTag("AmmoTag").Count(go => go.name == name);
	}

	// A Command Node dropped by an emitter; a Pulse Cannon and a Mortar built there get ammo packets and fire: the
	// creeper in the cannon's range falls to a fraction of what it was. A Sniper shoots a runner.
	[Fact]
	public void WeaponsGetAmmoPacketsAndFireAtTheCreeper()
	{
		GameSpace gs = Play.Launched();
		EmitterManager em = gs.emitters[0];
		int ex = em.gameSpaceX;
		int ey = em.gameSpaceY;
		// DeployCommandNode takes world coordinates, so the cells are converted first.
		gs.DeployCommandNode(1, gs.GetWorldX(ex - 12), gs.GetWorldY(ey));
		Play.Run("frames 100");
		UnitManager cannon = Play.Make("PulseCannon", ex - 8, ey - 4);
		UnitManager mortar = Play.Make("Mortar", ex - 12, ey - 6);
		UnitManager sniper = Play.Make("Sniper", ex - 16, ey + 4);
		// One point short of BUILD_COST, so very little more finishes construction.
		cannon.health = cannon.BUILD_COST - 1;
		mortar.health = mortar.BUILD_COST - 1;
		sniper.health = sniper.BUILD_COST - 1;
		int before = Creeper(gs, ex - 8, ey - 4, 9);
		Run(gs, 1);
		Assert.False(cannon.isBuilding);
		UnitManager runner = Play.Make("Runner", ex - 24, ey + 12);
		Run(gs, 6);
		Assert.True(runner.destroyed);
		int after = 0;
		for (int i = 0; i < 4; i++)
		{
			Run(gs, 1);
			// Each of the four samples is divided by 4 before adding, with integer truncation:
			// 401, 400, 400, 400 gives 100 + 100 + 100 + 100 = 400.
			after += Creeper(gs, ex - 8, ey - 4, 9) / 4;
		}
		// before / 2 truncates too; the message prints both totals when it fails.
		Assert.True(after < before / 2, before + " -> " + after);
		Assert.False(mortar.isBuilding);
		Assert.True(AmmoCount("PulseBullet") > 0);
		Assert.True(AmmoCount("MortarShell") > 0);
		Assert.True(cannon.ammo > 0f);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Sets health to one point short of BUILD_COST, so the unit finishes building within the first
	/// chunks of Run.
	/// </summary>
	private static UnitManager Built(string unit, int gsx, int gsy)
	{
		UnitManager um = Play.Make(unit, gsx, gsy);
		um.health = um.BUILD_COST - 1;
		return um;
	}

	// A Guppy pad by the Command Node fills with packets; the player sends its Guppy to a far cell (select the pad,
	// click the cell): it flies there, lands and builds a relay the network does not reach.
	[Fact]
	public void TheGuppyCarriesPacketsByAir()
	{
		GameSpace gs = Play.Launched();
		SupplyDroneLandingPadManager pad = (SupplyDroneLandingPadManager)Built("SupplyDroneLandingPad", 15, 6);
		Run(gs, 3);
		Assert.False(pad.isBuilding);
		Assert.Equal(pad.MAX_AMMO, pad.ammo);
		UnitManager far = Play.Make("Relay", 40, 14);
		Play.Run("frames 2");
		// The relay at (40, 14) starts outside the network's reach.
		Assert.Empty(far.paths);
		// The Guppy lands at (36, 14), four cells short of the relay, and links to it there.
		Play.Run("press 1XButton", Play.Click(gs, 15, 6), "frames 2", Play.Click(gs, 36, 14), "frames 2");
		SupplyDroneManager drone = pad.supplyDrone.GetComponent<SupplyDroneManager>();
		Assert.NotEqual(SupplyDroneManager.State.Landed, drone.currentState);
		Run(gs, 5);
		Assert.Equal(SupplyDroneManager.State.Landed, drone.currentState);
		Assert.Equal(36, drone.gameSpaceX);
		Assert.Same(drone, far.paths[0].GetOtherEnd(far));
		Assert.False(far.isBuilding);
		Assert.True(drone.ammo < drone.MAX_AMMO);
		Play.Run("press 1XButton", Play.Click(gs, 15, 6), "frames 2", "press ReturnSupplyDroneImmediatelyButton", "frames 2");
		Assert.NotEqual(SupplyDroneManager.State.Landed, drone.currentState);
		Run(gs, 2);
		Assert.True(drone.OnPad());
		// Once the Guppy is back on its pad, the relay's link to it is gone.
		Assert.Empty(far.paths);
		Assert.Empty(Engine.exceptions);
	}

	// A Nullifier in range of an emitter is armed by packets and takes the emitter down; a power zone is left.
	[Fact]
	public void TheNullifierNullifiesAnEmitterAndAPowerZoneIsLeft()
	{
		GameSpace gs = Play.Launched();
		EmitterManager em = gs.emitters[0];
		int ex = em.gameSpaceX;
		int ey = em.gameSpaceY;
		// With no production and the 25 × 25 square cleared, no creeper lies around the emitter
		// while the Nullifier is built and armed.
		em.pm.productionBaseAmt = 0;
		for (int x = ex - 12; x <= ex + 12; x++)
		{
			for (int y = ey - 12; y <= ey + 12; y++)
			{
				gs.creeperSimulation.SetCreeper(0, x, y, false);
			}
		}
		int count = gs.emitters.Count;
		gs.DeployCommandNode(1, gs.GetWorldX(ex - 14), gs.GetWorldY(ey));
		Play.Run("frames 100");
		NullifierManager nullifier = (NullifierManager)Built("Nullifier", ex - 8, ey);
		Run(gs, 4);
		Assert.True(em.destroyed);
		// The Nullifier is used up along with the emitter.
		Assert.True(nullifier.destroyed);
		Assert.Equal(count - 1, gs.emitters.Count);
		Assert.Contains(gs.powerZones, pz => pz.gameSpaceX == ex && pz.gameSpaceY == ey);
		Assert.True(UnitManager.OverPowerZone(ex, ey));
		Assert.Empty(Engine.exceptions);
	}

	// The Terp levels the cells marked for terraforming within its range to their marked height.
	[Fact]
	public void TheTerpLevelsMarkedTerrain()
	{
		GameSpace gs = Play.Launched();
		int w = GameSpace.GAMESPACE_WIDTH;
		// The target is two above the height of cell (8, 18); the arrays are indexed x + y ×
		// width.
		int level = gs.terrain.terrain[8 + 18 * w] + 2;
		for (int x = 6; x <= 8; x++)
		{
			gs.terrain.terraformLevels[x + 18 * w] = level;
		}
		Built("TerraPod", 15, 6);
		Run(gs, 4);
		for (int x = 6; x <= 8; x++)
		{
			Assert.Equal(level, gs.terrain.terrain[x + 18 * w]);
			// A cell no longer marked for terraforming holds -1.
			Assert.Equal(-1, gs.terrain.terraformLevels[x + 18 * w]);
		}
		Assert.Empty(Engine.exceptions);
	}

	// Creeper over a unit wears it down and destroys it; its lines go, and a packet on its way through it is lost.
	[Fact]
	public void CreeperDestroysAUnitWithItsLinesAndPackets()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.commandNodes[0];
		UnitManager relay = Built("Relay", 12, 26);
		UnitManager beyond = Play.Make("Collector", 12, 32);
		Run(gs, 1);
		Assert.False(relay.isBuilding);
		Assert.NotNull(cn.GetPathTo(relay));
		// Pausing stops the packet from arriving before the relay is gone; the extra frame lets
		// the pause take effect.
		Play.Run("press PauseButton", "frames 1");
		// The Collector is reached through the relay, so this packet's route runs through it.
		PacketManager p = PacketManager.GetPacket(PacketManager.PACKET_TYPE.CONSTRUCTION, cn, beyond);
		Assert.False(p.destroyed);
		// A tiny health and a huge amount of creeper make sure the relay falls within the 15
		// frames.
		relay.health = 0.05f;
		gs.creeperSimulation.AddCreeper(12, 26, 20000000, true, false);
		// The pause button toggles, so pressing it again resumes play.
		Play.Run("press PauseButton", "press 1XButton", "frames 15");
		Assert.True(relay.destroyed);
		Assert.Null(cn.GetPathTo(relay));
		Assert.Empty(beyond.paths);
		Assert.True(p.destroyed);
		Assert.Null(PathFinder.GetTravelPath(cn, beyond));
	}

	// A Strafer and a Bomber pad by an emitter fill up; sent at the emitter (select the pad, click the start and the
	// finish), their drones fly there and fire (strafe bullets, bombs); Return brings the Strafer back to its pad.
	[Fact]
	public void ArmedDronesFlyToTheirTargetsAndFire()
	{
		GameSpace gs = Play.Launched();
		EmitterManager em = gs.emitters[0];
		int ex = em.gameSpaceX;
		int ey = em.gameSpaceY;
		gs.DeployCommandNode(1, gs.GetWorldX(ex - 16), gs.GetWorldY(ey));
		Play.Run("frames 100");
		LandingPadManager strafer = (LandingPadManager)Built("StrafeDroneLandingPad", ex - 20, ey - 4);
		LandingPadManager bomber = (LandingPadManager)Built("BomberDroneLandingPad", ex - 20, ey + 4);
		Run(gs, 4);
		Assert.False(strafer.isBuilding);
		Assert.Equal(strafer.MAX_AMMO, strafer.ammo);
		FlyManager sd = strafer.flyingUnit.GetComponent<FlyManager>();
		FlyManager bd = bomber.flyingUnit.GetComponent<FlyManager>();
		Assert.Equal(FlyManager.State.Landed, sd.currentState);
		// Brings the emitter area into view before the clicks aim at its cells.
		gs.MoveMap(new Vector3(gs.GetWorldX(ex - 10), gs.GetWorldY(ey), gs.mainCamera.transform.position.z));
		Play.Run("press 1XButton", "frames 1", Play.Click(gs, ex - 20, ey - 4), "frames 2", Play.Click(gs, ex - 2, ey - 2), "frames 2", Play.Click(gs, ex + 2, ey + 2), "frames 2");
		// The Bomber is sent by calls rather than clicks, with start and finish both on the
		// emitter.
		bomber.SetStart(ex, ey);
		bomber.SetFinish(ex, ey);
		Assert.Equal(FlyManager.State.TakingOff, sd.currentState);
		Assert.Equal(FlyManager.State.TakingOff, bd.currentState);
		// Taking off moves all of the pad's ammo into the drone.
		Assert.Equal(0f, strafer.ammo);
		Run(gs, 3);
		Assert.True(AmmoCount("StrafeBullet") > 0);
		Assert.True(AmmoCount("Bomb") > 0);
		Assert.True(sd.ammo < sd.MAX_AMMO);
		Play.Run("press 1XButton", Play.Click(gs, ex - 20, ey - 4), "frames 2", "press ReturnImmediatelyButton", "frames 2");
		Run(gs, 3);
		Assert.Equal(FlyManager.State.Landed, sd.currentState);
		Assert.Equal(strafer.gameSpaceX, sd.gameSpaceX);
		Assert.Empty(Engine.exceptions);
	}

	// A built Thor rises and goes to its place; selected, the Thor Fire button fires its big guns (a heavy shell each
	// at the deepest creeper in range, 50 ammo a gun).
	[Fact]
	public void TheThorFiresItsBigGunsWhenTold()
	{
		GameSpace gs = Play.Launched();
		EmitterManager em = gs.emitters[0];
		int ex = em.gameSpaceX;
		int ey = em.gameSpaceY;
		gs.DeployCommandNode(1, gs.GetWorldX(ex - 25), gs.GetWorldY(ey));
		Play.Run("frames 100");
		ThorManager thor = (ThorManager)gs.commandCenter.CreateUnit("Thor", ex - 30, ey, true).GetComponent<ThorManager>();
		thor.health = thor.BUILD_COST - 1;
		Run(gs, 7);
		Assert.False(thor.isBuilding);
		Assert.NotEqual(ThorManager.State.Landed, thor.currentState);
		float ammo = thor.ammo;
		// Three guns at 50 ammo each need 150.
		Assert.True(ammo >= 150f);
		Assert.Equal(0, AmmoCount("BerthaShell"));
		thor.selected = true;
		Play.Run("press 1XButton", "press ThorFireButton", "frames 1");
		Assert.Equal(3, AmmoCount("BerthaShell"));
		// The one point of slack allows for ammo arriving in the frame the guns fire.
		Assert.True(thor.ammo <= ammo - 150f + 1f, ammo + " -> " + thor.ammo);
		Assert.Empty(Engine.exceptions);
	}

	// Digitalis grows from an emitter on a growth spot along the growth cells (connected), a runner nest on it spawns
	// runners, and when the emitter is gone the digitalis withers away.
	[Fact]
	public void DigitalisGrowsFromItsEmitterCarriesRunnersAndWithersWhenCut()
	{
		GameSpace gs = Play.Launched();
		int dx = 40;
		int dy = 60;
		for (int x = dx; x <= dx + 8; x++)
		{
			// Growth spots run from x = 40 to 48 on row 60 only, so digitalis must stop at x = 49
			// and stay off row 61.
			gs.digitalis.AddGrowthSpot(x, dy, false);
		}
		EmitterManager em = (EmitterManager)Play.Make("Emitter", dx, dy);
		em.pm.productionBaseAmt = 1000;
		RunnerNestManager nest = (RunnerNestManager)Play.Make("RunnerNest", dx + 4, dy);
		// A nest this close to BUILD_COST finishes almost at once.
		nest.health = nest.BUILD_COST - 0.05f;
		Play.Run("press 4XButton", "frames 60");
		Assert.True(gs.digitalis.GetDigitalis(dx + 8, dy) > 0);
		Assert.True(gs.digitalis.IsConnected(dx + 8, dy));
		Assert.Equal(0, gs.digitalis.GetDigitalis(dx + 9, dy));
		Assert.Equal(0, gs.digitalis.GetDigitalis(dx + 6, dy + 1));
		Assert.False(nest.isBuilding);
		Assert.NotEmpty(gs.runners);
		Assert.Same(nest, gs.runners[0].nest);
		em.DestroyUnit(false);
		Play.Run("frames 40");
		Assert.False(gs.digitalis.IsConnected(dx + 8, dy));
		Assert.Equal(0, gs.digitalis.GetDigitalis(dx + 8, dy));
		Assert.Empty(Engine.exceptions);
	}

	// A spore tower launches spores at player units; a Beam by them burns them out of the air before they land.
	// AE towers and Inhibitors hold their fields on the AE map.
	[Fact]
	public void BeamsShootDownSporesAndEnemyFieldsHold()
	{
		GameSpace gs = Play.Launched();
		UnitManager collector = Built("Collector", 16, 18);
		UnitManager beam = Built("ParticleBeam", 12, 18);
		SporeTowerManager tower = (SporeTowerManager)Play.Make("SporeTower", 40, 30);
		// No initial delay and a 60-step interval give several waves within the six chunks.
		tower.initialDelay = 0;
		tower.waveInterval = 60;
		UnitManager ae = Play.Make("AETower", 90, 50);
		InhibitorManager inhibitor = (InhibitorManager)Play.Make("Inhibitor", 100, 80);
		int seen = 0;
		for (int i = 0; i < 6; i++)
		{
			Run(gs, 1);
			// The peak is kept because the Beam may clear spores between samples.
			seen = Math.Max(seen, gs.spores.Count);
		}
		Assert.True(seen > 0);
		Assert.Equal(0, Creeper(gs, 14, 18, 4));
		Assert.False(collector.destroyed);
		// The AE field reaches exactly 20 cells to the right of the tower: the cell 20 away is
		// covered, the one 21 away is not.
		Assert.True(gs.aeMap[(90 + 20) + 50 * GameSpace.GAMESPACE_WIDTH] > 0);
		Assert.Equal(0, gs.aeMap[(90 + 21) + 50 * GameSpace.GAMESPACE_WIDTH]);
		Assert.True(gs.aeMap[(100 + inhibitor.RANGE) + 80 * GameSpace.GAMESPACE_WIDTH] > 0);
		inhibitor.DestroyUnit(false);
		// The Inhibitor's field is gone with no frames run after its destruction.
		Assert.Equal(0, gs.aeMap[(100 + inhibitor.RANGE) + 80 * GameSpace.GAMESPACE_WIDTH]);
		Assert.Empty(Engine.exceptions);
	}

	// The unit menu on a Pulse Cannon selected by a click: Deactivate stops its packet requests, Stop Resupply its
	// ammo, Destroy takes it and its lines away.
	[Fact]
	public void TheUnitMenuDeactivatesStopsResupplyAndDestroys()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.commandNodes[0];
		UnitManager cannon = Play.Make("PulseCannon", 15, 6);
		Play.Run("press 1XButton", Play.Click(gs, 15, 6), "frames 2");
		Assert.True(cannon.selected);
		Assert.Contains("label UnitTitle: Pulse Cannon", Play.Screen());
		Play.Run("press UnitDeactivateButton", "frames 30");
		Assert.False(cannon.enabled);
		Assert.False(cannon.NeedsPacket());
		float health = cannon.health;
		Play.Run("frames 30");
		// Unchanged health shows that no construction packets reached the deactivated cannon.
		Assert.Equal(health, cannon.health);
		Assert.Contains("button UnitDeactivateButton: ACTIVATE", Play.Screen());
		Play.Run("press UnitDeactivateButton", "frames 1");
		Assert.True(cannon.enabled);
		cannon.health = cannon.BUILD_COST - 1;
		Run(gs, 1);
		Assert.False(cannon.isBuilding);
		Assert.True(cannon.ammo > 0f);
		Play.Run(Play.Click(gs, 15, 6), "frames 2", "press UnitStopResupplyButton", "frames 1");
		Assert.False(cannon.resupplied);
		// Ammo is emptied so the 40 frames show that none comes back.
		cannon.ammo = 0f;
		Play.Run("frames 40");
		Assert.Equal(0f, cannon.ammo);
		Assert.NotNull(cn.GetPathTo(cannon));
		Play.Run("press UnitDestroyButton", "frames 2");
		Assert.True(cannon.destroyed);
		Assert.Null(cn.GetPathTo(cannon));
		Assert.Empty(Engine.exceptions);
	}

	// The Artifact of Odin, armed by operate packets, rises to orbit and gives the orbital freeze; fired at a clicked
	// cell, the freeze comes down there and holds its field.
	[Fact]
	public void TheArtifactOfOdinGivesAnOrbitalWeaponFiredAtAClickedCell()
	{
		GameSpace gs = Play.Launched();
		UnitManager relay = Built("Relay", 15, 6);
		ProspectorArtifactManager artifact = (ProspectorArtifactManager)Play.Make("ProspectorArtifact", 18, 6);
		Run(gs, 6);
		Assert.True(artifact.destroyed);
		// Picking up the artifact counts one type-0 weapon, which firing then spends (see below).
		Assert.Equal(1, gs.prospectorArtifactType0Count);
		Assert.Single(gs.artifactsToApplyOnVictory);
		Play.Run("press 1XButton", "frames 2", "press WeaponFreezeFireButton", "frames 1", Play.Click(gs, 30, 14), "frames 2");
		OrbitalFreezeManager freeze = null;
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			if (go.GetComponent<OrbitalFreezeManager>() != null)
			{
				freeze = go.GetComponent<OrbitalFreezeManager>();
			}
		}
		Assert.NotNull(freeze);
		Assert.Equal(30, GameSpace.instance.GetGameSpaceX(freeze.transform.position.x));
		Assert.Equal(0, gs.prospectorArtifactType0Count);
		// With the count back to zero, the fire button is disabled.
		Assert.False(UberFind.Find("UI Root (2D)", "WeaponFreezeFireButton").GetComponent<MyUIButton>().isEnabled);
		Play.Run("press 4XButton", "frames 60");
		Assert.True(gs.freezeMap[30 + 14 * GameSpace.GAMESPACE_WIDTH] > 0);
		// An artifact of the Mass the same way: it comes down by the emitter and clears the creeper there.
		((ProspectorArtifactManager)Play.Make("ProspectorArtifact", 18, 6)).artifactType = ArtifactStats.ARTIFACT_TYPE.PROSPECTOR_TYPE1;
		Run(gs, 6);
		int tx = gs.emitters[0].gameSpaceX - 4;
		int ty = gs.emitters[0].gameSpaceY;
		Assert.True(Creeper(gs, tx, ty, 3) > 0);
		Play.Run("press 1XButton", "set ZoomSlider 0", "frames 2", "press WeaponMassFireButton", "frames 1");
		Play.Run(Play.Click(gs, tx, ty), "frames 30");
		Assert.Equal(0, Creeper(gs, tx, ty, 3));
		Assert.Empty(Engine.exceptions);
	}

	// An Ore Mine on an ore deposit sends ore to a Command Node's refinery; the refinery's anti-creeper goes out in
	// AC packets to a Sprayer, which sprays it.
	[Fact]
	public void OreBecomesAntiCreeperForTheSprayer()
	{
		GameSpace gs = Play.Launched();
		OreDepositManager ore = gs.oreDeposits[0];
		gs.DeployCommandNode(1, gs.GetWorldX(ore.gameSpaceX - 10), gs.GetWorldY(ore.gameSpaceY));
		Play.Run("frames 100");
		CommandNodeManager cn = gs.commandNodes.Find(c => c.commandNodeNumber == 1);
		Built("OreMine", ore.gameSpaceX, ore.gameSpaceY);
		UnitManager sprayer = Built("Sprayer", ore.gameSpaceX - 10, ore.gameSpaceY + 6);
		Run(gs, 6);
		Assert.True(cn.refineryManager.containedAC > 0 || sprayer.ammoAC > 0f);
		Assert.True(sprayer.ammoAC > 0f);
		Assert.Empty(Engine.exceptions);
	}

	// Totems fed with operate packets send aether to the Forge, which spends it on a tech (Forge panel); a tech pod
	// selected and upgraded (Upgrade) takes packets up to its price and raises its tech a level.
	[Fact]
	public void TheForgeUpgradesATechWithAetherAndTechPodsUpgrade()
	{
		GameSpace gs = Play.Launched();
		Built("Numen", 12, 20);
		for (int i = 0; i < 4; i++)
		{
			Built("Totem", 6 + i * 4, 6);
		}
		TechPodManager pod = (TechPodManager)Built("TechPodEnergyStorage", 18, 12);
		Run(gs, 7);
		Assert.True(gs.totemEnergy >= 10, "aether " + gs.totemEnergy);
		int aether = gs.totemEnergy;
		Play.Run("press 1XButton", "press ForgeButton", "frames 2", "press TechPacketSpeedButton", "frames 2");
		Assert.Equal(1, UnitSettings.techPacketSpeedCount);
		// The tech costs 10 aether, so the test first waits until at least 10 have gathered.
		Assert.Equal(aether - 10, gs.totemEnergy);
		Assert.False(pod.isBuilding);
		Play.Run("press CancelButton", Play.Click(gs, 18, 12), "frames 2", "press UpgradeTechPodButton", "frames 1");
		Assert.True(pod.isUpgrading);
		Run(gs, 4);
		Assert.Equal(1, pod.upgradeLevel);
		Assert.Equal(2, UnitSettings.techEnergyStorageCount);
		Assert.Empty(Engine.exceptions);
	}

	// An emitter puts its amount of creeper on its cell every productionInterval game steps: none while the game
	// is paused, four times as often at 4X.
	[Fact]
	public void EmittersProduceCreeperOnTheGameClock()
	{
		GameSpace gs = Play.Launched();
		EmitterManager em = gs.emitters[0];
		int x = em.gameSpaceX;
		int y = em.gameSpaceY;
		em.pm.productionInterval = 30;
		em.pm.productionBaseAmt = 5000000;
		Play.Run("press PauseButton", "frames 1");
		// The emitter's cell is emptied while paused, so any creeper found later was made after
		// this point.
		gs.creeperSimulation.SetCreeper(0, x, y, false);
		Play.Run("frames 60");
		// Sixty frames paused with a 30-step interval would have produced twice at any running
		// speed, so zero here means the clock was stopped.
		Assert.Equal(0, gs.creeperSimulation.GetCreeper(x, y, false));
		Play.Run("press PauseButton", "press 1XButton", "frames 30");
		int after30 = gs.creeperSimulation.GetCreeper(x, y, false);
		Assert.True(after30 > 0);
		Play.Run("press PauseButton", "frames 1");
		// The wider 17 × 17 square also catches creeper that has flowed off the emitter's cell.
		int total = Creeper(gs, x, y, 8);
		Play.Run("press PauseButton", "press 4XButton", "frames 30", "press PauseButton", "frames 1");
		int more = Creeper(gs, x, y, 8) - total;
		// Four intervals at 4X would give 20,000,000; the bound of 14,000,000 is far above one
		// interval's 5,000,000, so it passes only if the speed-up took effect.
		Assert.True(more > 3 * 5000000 - 1000000, "added " + more);
	}
}
