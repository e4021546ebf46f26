/*
 * Job 2, body: the spawned Scavenger has his stats and growth, his size with the camera that
 * follows it, the Weapon machine, his four skills, the lobby model and the player's death and
 * hit-stun settings. Job 3, primary Alloy Cannon: the press winds up, fires the fan of blasts from
 * the cannon on the arc that lands them on the aim point, they explode for 700% of his damage,
 * and he is free to move before the shots land; then the arc rule's branches.
 */
using System;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace MegaScavenger.Tests
{
    public class BodyAndPrimaryTests
    {
        [Fact]
        public void TheBodyIsBuiltAsAPlayerOfTheConfiguredSize()
        {
            // The setting string is section, key and value joined by bars, so this start sets Size
            // under Stats to 1.5 before the body is built.
            CharacterBody player = TestGame.Start(0, "Stats|Size|1.5");

            // These are the level 1 numbers: 300 health, 1.5 regen, 20 armor, 12 damage and 6 move
            // speed.
            Assert.Equal("300 1.5 20 12 6", $"{player.maxHealth} {player.regen} {player.armor} {player.damage} {player.moveSpeed}");
            player.level = 2f;
            // Level 2 adds 90 health (300 to 390), 0.3 regen (1.5 to 1.80) and 2.4 damage (12 to
            // 14.40), and armor stays at 20; regen and damage are formatted to two places so
            // rounding noise does not fail the string match.
            Assert.Equal("390 1.80 20 14.40", $"{player.maxHealth} {player.regen:0.00} {player.armor} {player.damage:0.00}");
            // The collider height and the two camera values below are the expected results for
            // Size 1.5, so they change if the size setting or the way it scales the body changes.
            Assert.Equal(15f, player.GetComponent<CapsuleCollider>().height, 3);
            CharacterCameraParamsData camera = player.GetComponent<CameraTargetParams>().cameraParams.data;
            Assert.Equal(-33f, camera.idealLocalCameraPos.value.z, 3);
            Assert.Equal(5.25f, camera.pivotVerticalOffset.value, 3);
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            Assert.IsType<Idle>(weapon.state);
            // The Weapon machine must also be listed on the NetworkStateMachine, which is the
            // component that keeps listed machines in step over the network.
            Assert.Contains(weapon, player.GetComponent<NetworkStateMachine>().stateMachines);
            Assert.IsType<GenericCharacterMain>(EntityStateMachine.FindByCustomName(player.gameObject, "Body").state);
            Assert.Equal(4, player.GetComponents<GenericSkill>().Length);
            Assert.Same(IcicleCannon.Def, player.skillLocator.primary.skillDef);
            // A player body must carry no DeathRewards, so killing him pays out nothing.
            Assert.Empty(player.GetComponents<DeathRewards>());
            Assert.Equal(typeof(GenericCharacterDeath), player.GetComponent<CharacterDeathBehavior>().deathState.stateType);
            Assert.False(player.GetComponent<SetStateOnHurt>().canBeHitStunned);
            Assert.Equal(10f, player.GetComponent<Interactor>().maxInteractionDistance);
            // The lobby model is the display prefab's first child: it is pushed 1.5 back, shrunk
            // to a quarter, and every AimAnimator under it, including inactive ones, must be off.
            Transform lobbyModel = ScavBody.Survivor.displayPrefab.transform.GetChild(0);
            Assert.Equal(new Vector3(0f, 0f, -1.5f), lobbyModel.localPosition);
            Assert.Equal(Vector3.one * 0.25f, lobbyModel.localScale);
            Assert.All(lobbyModel.GetComponentsInChildren<AimAnimator>(true), a => Assert.False(a.enabled));
            // Problems collects warnings raised while loading and building, so any unexpected
            // warning fails the test.
            Assert.Empty(TestGame.Problems);
        }

        [Fact]
        public void PressingPrimaryWindsUpThenFansThreeBlastsOntoTheAimedEnemy()
        {
            CharacterBody player = TestGame.Start();
            // The count is set after Start and still gives three blasts, so it is read when the
            // cannon fires, not when the body is built.
            ScavPlugin.IcicleCount.Value = 3;
            CharacterBody enemy = HostGame.SpawnEnemy(new Vector3(0f, 0f, 40f));
            HostGame.Aim(new Vector3(0f, 0f, 40f));
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(player.gameObject, "Weapon");
            Transform muzzle = player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("MuzzleEnergyCannon");

            HostGame.SetKey(1, true);
            // After holding for 1.7 s and releasing, he is still winding up and nothing has fired;
            // 0.2 s later he is firing, so the wind-up ends between 1.7 and 1.9 s.
            World.Run(1.7f);
            HostGame.SetKey(1, false);
            Assert.IsType<ChargeIcicle>(weapon.state);
            Assert.Empty(EventLog.With("fired"));
            World.Run(0.2f);
            Assert.IsType<FireIcicle>(weapon.state);
            // Each blast's heading is the angle of its velocity in the flat x-z plane, in degrees,
            // sorted so the middle one is the centre shot.
            double[] headings = World.Objects.Where(o => o.GetComponent<AlloyBlastGravity>()).Select(o => o.GetComponent<Rigidbody>().velocity)
                .Select(v => Math.Atan2(v.x, v.z) * 180 / Math.PI).OrderBy(a => a).ToArray();
            // Taken relative to the centre, the headings must be -10, 0 and 10, so the fan spreads
            // its shots 10 degrees apart.
            Assert.Equal(new double[] { -10, 0, 10 }, headings.Select(h => Math.Round(h - headings[1], 1)));
            Assert.Equal(3, EventLog.With("fired by MegaScavengerBody from " + muzzle.position).Count);
            World.Run(0.4f);
            // He is back to Idle 0.6 s after firing, before the 2 s of flight that follows, so he
            // can move while the shots are still in the air.
            Assert.IsType<Idle>(weapon.state);
            World.Run(2f);

            Assert.Single(EventLog.With("MegaScavAlloyBlast lands on HurtBox"));
            // 84 is 700% of his damage of 12, and all three blasts of radius 10 catch the
            // Lemurian, so its 500 health drops by 252 to 248.
            Assert.Equal(3, EventLog.With("radius 10.0 for 84.0: LemurianBody").Count);
            Assert.Equal(500f - 3 * 84f, enemy.healthComponent.health, 2);
        }

        [Fact]
        public void TheArcLandsOnTheTargetWithinTheFlightTimeLimitsOrFliesStraightWithoutGravity()
        {
            TestGame.Load();
            // With speed 30 and at most 2 s of flight, a shot can reach at most 60 m across the
            // ground.
            ScavPlugin.IcicleSpeed.Value = 30f;
            ScavPlugin.IcicleMaxFlightTime.Value = 2f;
            Vector3 from = new Vector3(0f, 6f, 0f);

            // Within reach: flat speed 30 (1 s); too near: 0.3 s floor; too far (90 > 60): pulled in to 60 m.
            Assert.Equal(30f, Flat(IcicleCannon.ArcVelocity(from, new Vector3(0f, 0f, 30f))), 2);
            // A target 3 m away would take 0.1 s at speed 30; the 0.3 s floor stretches that, so
            // the flat speed falls to 3 / 0.3 = 10.
            Assert.Equal(10f, Flat(IcicleCannon.ArcVelocity(from, new Vector3(3f, 0f, 0f))), 2);
            Assert.Equal(30f, Flat(IcicleCannon.ArcVelocity(from, new Vector3(0f, 0f, 90f))), 2);
            Assert.InRange(Vector3.Distance(new Vector3(0f, 0f, 30f), Landing(from, new Vector3(0f, 0f, 30f))), 0f, 0.01f);
            Assert.InRange(Vector3.Distance(new Vector3(3f, 0f, 0f), Landing(from, new Vector3(3f, 0f, 0f))), 0f, 0.01f);
            // The too-far shot lands on the line toward the target at 60 of 90 flat metres, so its
            // height is 6 - 6 * 60 / 90 = 2.
            Assert.InRange(Vector3.Distance(new Vector3(0f, 2f, 60f), Landing(from, new Vector3(0f, 0f, 90f))), 0f, 0.01f);

            ScavPlugin.IcicleGravity.Value = 0f;
            // With no gravity the shot flies straight at speed 30: the offset (0, -24, 32) is 40
            // long, so the velocity is 30 / 40 of it, (0, -18, 24).
            Vector3 straight = IcicleCannon.ArcVelocity(from, new Vector3(0f, -18f, 32f));
            Assert.InRange(Vector3.Distance(new Vector3(0f, -18f, 24f), straight), 0f, 0.01f);
        }

        private static float Flat(Vector3 velocity)
        {
            // This is the horizontal speed only, with the vertical part dropped.
            return new Vector3(velocity.x, 0f, velocity.z).magnitude;
        }

        // Where the shot is when it has covered the target's flat distance, or the pulled-in one.
        private static Vector3 Landing(Vector3 from, Vector3 to)
        {
            Vector3 velocity = IcicleCannon.ArcVelocity(from, to);
            // The 60 is speed 30 times the 2 s limit set in the test above, so Landing is only
            // right with those two settings; the last line adds the usual half g t squared drop
            // under world gravity.
            float time = Mathf.Min(Flat(to - from), 60f) / Flat(velocity);
            return from + velocity * time + 0.5f * time * time * Physics.gravity;
        }
    }
}
