/*
 * Checks how StateMachine hands events to its registered delegates. Listener writes each callback
 * it receives into heard, and every callback returns its handles flag. The test boots the game and
 * registers two listeners under names, each with the events it wants. It then posts an event,
 * posts one to a single name and broadcasts one, stepping frames in between. After each, it checks
 * which listener heard what.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventTests : GameTest
{
	class Listener : ISMEventDelegate
	{
		public readonly List<string> heard = new List<string>();
		public bool handles;
		public bool OnPost(SMEvent ev) { heard.Add("post " + ev.EventName()); return handles; }
		public bool OnPostedEvent(SMEvent ev) { heard.Add("posted " + ev.EventName() + " " + ev.EventData()); return handles; }
		/// <summary>
		/// Written without a prefix, so a line like "cut 7" shows that a post with no name arrived
		/// through this callback.
		/// </summary>
		public bool OnBroadcaseEvent(SMEvent ev) { heard.Add(ev.EventName() + " " + ev.EventData()); return handles; }
	}

	[Fact]
	public void PostedEventsReachTheDelegatesOnTheNextUpdate()
	{
		Player.Boot(Player.FindDataPath(), save);
		// The boot needs a couple of frames before MainInstance has a machine to register on.
		HeadlessPlayer.Frames(2);
		StateMachine machine = StateMachine.MainInstance();
		Listener cuts = new Listener(), boss = new Listener();
		machine.RegisterEventDelegate("CutManager", cuts, new[] { "target_reached_out_of_bounds", "cut" });
		machine.RegisterEventDelegate("BossManager", boss, new[] { "boss_hit" });

		// as Target and WeaponTargetTable post: to the delegates registered for its name, at the next update, once
		Assert.True(machine.PostEvent(machine.CreateEvent("cut", 7), null));
		// PostEvent returns true at once, but nothing reaches a delegate until an update runs.
		Assert.Empty(cuts.heard);
		HeadlessPlayer.Frames(2);
		Assert.Equal(new[] { "cut 7" }, cuts.heard);
		Assert.Empty(boss.heard);

		// to one delegate by name
		machine.PostEvent(machine.CreateEvent("boss_hit", 9), "BossManager");
		HeadlessPlayer.Step();
		Assert.Equal("posted boss_hit 9", boss.heard[0]);
		// Naming BossManager kept the event from cuts, which still holds only "cut 7".
		Assert.Single(cuts.heard);

		// a delegate that handles a broadcast ends it
		cuts.handles = true;
		machine.BroadcastEvent("target_reached_out_of_bounds");
		HeadlessPlayer.Step();
		// The broadcast carries no data, so the line ends at the space after the name.
		Assert.Equal("target_reached_out_of_bounds ", cuts.heard[1]);
		Assert.Single(boss.heard);
	}
}
