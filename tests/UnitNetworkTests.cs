using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The unit network in a mission from the main menu (Mission0, Command Node 1 launched at the start cell 12,12):
// power lines within relay range, packets along them, path finding and line of sight over the map's terrain.
public class UnitNetworkTests
{
	[Fact]
	public void ACollectorJoinedByRelaysIsBuiltAndAddsEnergyAndOneOutOfRangeGetsNothing()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.commandNodes[0];
		Assert.False(cn.droppingFromOrbit);
		float intrinsic = cn.stats_energyProductionVal;
		float energy = cn.energyManager.energyStash;
		// Relays at 15,6 and 31,13 join the chain; the collector at 62,9 is out of everyone's
		// range. 4X for 300 frames is 1200 steps.
		Play.Run("press BuildButtonRelay", "frames 1", Play.Click(gs, 15, 6), "frames 2", Play.Click(gs, 31, 13), "frames 2",
			"press BuildButtonCollector", "frames 1", Play.Click(gs, 36, 14), "frames 2", Play.Click(gs, 62, 9), "frames 2", "press CancelButton", "press 4XButton", "frames 300");
		List<UnitManager> built = new List<UnitManager>();
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("UnitTag"))
		{
			UnitManager um = go.GetComponent<UnitManager>();
			if (um is RelayManager || um is CollectorManager)
			{
				built.Add(um);
			}
		}
		UnitManager relay2 = built.Find(u => u.gameSpaceX == 31);
		UnitManager collector = built.Find(u => u.gameSpaceX == 36);
		UnitManager far = built.Find(u => u.gameSpaceX == 62);
		// Two relays and two collectors; the far collector is placed but never built.
		Assert.Equal(4, built.Count);
		Assert.False(relay2.isBuilding);
		Assert.False(collector.isBuilding);
		Assert.Equal(collector.MAX_HEALTH, collector.health);
		Assert.Same(relay2, collector.paths[0].GetOtherEnd(collector));
		Assert.True(far.isBuilding);
		Assert.Equal(0f, far.health);
		Assert.Empty(far.paths);
		Assert.True(cn.stats_energyProductionVal > intrinsic);
		Assert.True(cn.energyManager.energyStash > energy, energy + " -> " + cn.energyManager.energyStash);
		Assert.Empty(Engine.exceptions);
	}

	// Lines join units within their range: relay to relay 18 cells and not 19; Command Node to collector 14, not 15;
	// collector to collector 9, not 10. Nothing joins an emitter.
	[Fact]
	public void UnitsJoinWithinTheirConnectRange()
	{
		GameSpace gs = Play.Launched();
		// Relay gaps of 18 and 19 cells; node at 12,12 to collectors is 14 and 15 cells; collector
		// gaps of 9 and 10 cells.
		UnitManager r1 = Play.Make("Relay", 10, 30);
		UnitManager r2 = Play.Make("Relay", 28, 30);
		UnitManager r3 = Play.Make("Relay", 47, 30);
		UnitManager c1 = Play.Make("Collector", 26, 12);
		UnitManager c2 = Play.Make("Collector", 12, 27);
		UnitManager c3 = Play.Make("Collector", 12, 36);
		UnitManager c4 = Play.Make("Collector", 60, 44);
		UnitManager c5 = Play.Make("Collector", 70, 44);
		Play.Run("frames 2");
		Assert.NotNull(r1.GetPathTo(r2));
		Assert.Null(r2.GetPathTo(r3));
		CommandNodeManager cn = gs.commandNodes[0];
		Assert.NotNull(cn.GetPathTo(c1));
		Assert.Null(cn.GetPathTo(c2));
		Assert.NotNull(c2.GetPathTo(c3));
		Assert.Null(c4.GetPathTo(c5));
		// The emitter is about 6.4 cells from c5, inside a collector's range, yet gets no line.
		UnitManager em = Play.Make("Emitter", 75, 40);
		Play.Run("frames 2");
		Assert.Null(c5.GetPathTo(em));
		Assert.Empty(em.paths);
	}

	// A packet goes from its dispatcher along the lines to its unit (a relay to relay line twice as fast) and the unit
	// takes it; it is lost with a line it travels; with no line to the unit it is not sent at all.
	[Fact]
	public void APacketTravelsTheLinesToItsUnitAndIsLostWithItsLine()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.commandNodes[0];
		UnitManager r1 = Play.Make("Relay", 12, 26);
		UnitManager r2 = Play.Make("Relay", 12, 43);
		UnitManager target = Play.Make("Relay", 12, 49);
		UnitManager alone = Play.Make("Relay", 40, 60);
		foreach (UnitManager r in new UnitManager[] { r1, r2 })
		{
			// Finished by hand so they pass packets on.
			r.health = r.MAX_HEALTH;
			r.isBuilding = false;
		}
		// Paused, so only Step moves a packet.
		Play.Run("press PauseButton", "frames 2");
		Assert.Equal(new List<UnitManager> { cn, r1, r2, target }, PathFinder.GetTravelPath(cn, target));
		PacketManager p = PacketManager.GetPacket(PacketManager.PACKET_TYPE.CONSTRUCTION, cn, target);
		Assert.False(p.destroyed);
		// A packet with no line to its unit is destroyed at once.
		Assert.True(PacketManager.GetPacket(PacketManager.PACKET_TYPE.CONSTRUCTION, cn, alone).destroyed);
		// 14 cells to the first relay at 2.5 a step, 17 cells to the second at 5 a step, 6 cells to the unit
		float before = target.health;
		// At 8 units a cell: 112/2.5 ≈ 45 steps, 136/5 ≈ 27, 48/2.5 ≈ 19, about 91 in all. 71
		// steps fall short and 21 more reach the unit.
		Step(gs, p, 44 + 27);
		Assert.False(p.destroyed);
		Step(gs, p, 21);
		Assert.True(p.destroyed);
		Assert.Equal(before + 1, target.health);

		PacketManager lost = PacketManager.GetPacket(PacketManager.PACKET_TYPE.CONSTRUCTION, cn, target);
		// 50 steps pass the first relay (about 45), so the packet is on the line to r2, which goes
		// with it.
		Step(gs, lost, 50);
		r2.DestroyUnit(false);
		Play.Run("frames 1");
		Step(gs, lost, 1);
		Assert.True(lost.destroyed);
		Assert.Equal(before + 1, target.health);
		Assert.Null(PathFinder.GetTravelPath(cn, target));
	}

	/// <summary>
	/// Calls GameUpdate directly, whether or not the game is paused, and stops once the packet is
	/// destroyed.
	/// </summary>
	private static void Step(GameSpace gs, PacketManager p, int steps)
	{
		for (int i = 0; i < steps && !p.destroyed; i++)
		{
			p.GameUpdate();
		}
	}

	// The shortest way over the lines; a unit still being built takes packets but passes none on.
	[Fact]
	public void PathFindingTakesTheShortestWayThroughBuiltUnits()
	{
		GameSpace gs = Play.Launched();
		CommandNodeManager cn = gs.commandNodes[0];
		UnitManager near = Play.Make("Relay", 12, 24);
		UnitManager farA = Play.Make("Relay", 24, 20);
		UnitManager farB = Play.Make("Relay", 24, 34);
		UnitManager goal = Play.Make("Relay", 12, 38);
		foreach (UnitManager r in new UnitManager[] { farA, farB })
		{
			r.health = r.MAX_HEALTH;
			r.isBuilding = false;
		}
		Play.Run("press PauseButton", "frames 2");
		// the near relay, still building, passes nothing on: the long way round
		List<UnitManager> path = PathFinder.GetTravelPath(cn, goal);
		Assert.Equal(new List<UnitManager> { cn, farA, farB, goal }, path);
		near.health = near.MAX_HEALTH;
		near.isBuilding = false;
		path = PathFinder.GetTravelPath(cn, goal);
		Assert.Equal(new List<UnitManager> { cn, near, goal }, path);
		// 12 cells to the near relay plus 14 to the goal is 26 cells, at 8 units each.
		Assert.Equal(26f * 8f, PathFinder.GetTravelPathDistance(path), 3);
	}

	// Sight over terrain: higher ground between blocks it, the same or lower does not; collector fields (strict)
	// cover only ground of their own height; walls block.
	[Fact]
	public void LineOfSightIsBlockedByHigherGroundAndWalls()
	{
		GameSpace gs = Play.Launched();
		int w = GameSpace.GAMESPACE_WIDTH;
		int[] t = gs.terrain.terrain;
		int y = 40;
		// Row 40, columns 10 to 20, is levelled at height 3 with walls cleared.
		for (int x = 10; x <= 20; x++)
		{
			t[x + y * w] = 3;
			gs.terrain.walls[x + y * w] = 0;
		}
		Assert.True(Util.hasLOS(10, y, 20, y, false, false));
		t[15 + y * w] = 2;
		Assert.True(Util.hasLOS(10, y, 20, y, false, false));
		// Lower ground between the ends fails only with the fourth argument true.
		Assert.False(Util.hasLOS(10, y, 20, y, false, true));
		t[15 + y * w] = 4;
		Assert.False(Util.hasLOS(10, y, 20, y, false, false));
		// The third argument true lets sight pass higher ground.
		Assert.True(Util.hasLOS(10, y, 20, y, true, false));
		Assert.True(Util.hasLOS(10, y, 15, y, false, false));
		// Ending on the higher cell keeps sight unless the last argument is true.
		Assert.False(Util.hasLOS(10, y, 15, y, false, false, false, false, true));
		t[15 + y * w] = 3;
		gs.terrain.walls[15 + y * w] = 500000;
		Assert.False(Util.hasLOS(10, y, 20, y, true, false));
		// The wall blocks unless the seventh argument is true.
		Assert.True(Util.hasLOS(10, y, 20, y, true, false, true));
		// The span is the shortest signed turn across 360: from 10 to 350 is -20, not 340.
		Assert.Equal(-20f, Util.AngleSpan(10f, 350f));
		Assert.Equal(90f, Util.AngleSpan(-45f, 45f));
	}
}
