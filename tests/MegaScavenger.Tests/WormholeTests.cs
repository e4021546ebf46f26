/*
 * Job 5, utility Wormhole Slug: the key throws the orb at the aim point (kept within the aim
 * range), its landing teleports him there with the Electrified buff and the strike, and he
 * crackles while the buff lasts; Teleport's placement rules and ThrowVelocity's two arcs.
 */
using System.Linq;
using MegaScavenger;
using RoR2;
using UnityEngine;
using Xunit;

namespace MegaScavenger.Tests
{
    /// <summary>
    /// Tests of the Wormhole Slug. Each test begins through TestGame.Start or TestGame.Load, so
    /// each one starts from fresh content, a new config folder and the same random seed.
    /// </summary>
    public class WormholeTests
    {
        /// <summary>
        /// Passes when the two points lie within 0.01 units of each other. The failure message
        /// shows both points.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 0.01f, $"{actual} is not {expected}");
        }

        /// <summary>
        /// Unity names an instantiated copy after its prefab with "(Clone)" appended, so this
        /// returns the first live copy of the prefab, or null if none exists.
        /// </summary>
        static GameObject Find(GameObject prefab)
        {
            return World.Objects.FirstOrDefault(o => o && o.name == prefab.name + "(Clone)");
        }

        [Fact]
        public void TheKeyTeleportsHimToTheAimAndHeCracklesWhileElectrified()
        {
            CharacterBody player = TestGame.Start();
            Transform model = player.modelLocator.modelTransform;
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
            // The renderers' own materials are saved here so that, once the buff ends, the test
            // can check they were put back exactly.
            Material[][] own = renderers.Select(r => r.sharedMaterials).ToArray();
            Assert.NotEmpty(renderers);

            HostGame.Aim(new Vector3(0f, 0f, 30f));
            // Holds the utility key (slot 3) for half a second, then releases it, which throws the
            // orb.
            HostGame.Press(3, 0.5f);

            Vector3 feet = player.footPosition;
            // The landing may fall short of the 30 units aimed at, but it must stay within 1 unit
            // of the aim line and on the ground at height 0.
            Assert.InRange(feet.z, 22f, 31f);
            Assert.InRange(Mathf.Abs(feet.x), 0f, 1f);
            Assert.InRange(feet.y, -0.01f, 0.01f);
            Assert.Contains(EffectManager.Shown, e => e.name == WormholeSlug.StrikeEffect.name && (e.position - feet).magnitude < 0.01f);
            Assert.Single(EventLog.With("has MegaScavElectrified for 3.0s"));
            Assert.True(player.HasBuff(WormholeSlug.Electrified));
            Assert.Equal(model, Find(WormholeSlug.ShockedEffect).transform.parent);
            // The shocked overlay is added as the last material on every renderer while he is
            // electrified.
            Assert.All(renderers, r => Assert.Equal(WormholeSlug.ShockedOverlay, r.sharedMaterials.Last()));

            // Three seconds is enough for the 3.0 s buff to expire, which removes the crackle
            // effect and restores the materials.
            World.Run(3f);

            Assert.False(player.HasBuff(WormholeSlug.Electrified));
            Assert.Null(Find(WormholeSlug.ShockedEffect));
            Assert.Equal(own, renderers.Select(r => r.sharedMaterials).ToArray());
            Assert.Empty(World.Errors);
        }

        [Fact]
        public void AnAimBeyondTheRangeIsPulledInToIt()
        {
            CharacterBody player = TestGame.Start();

            HostGame.Aim(new Vector3(0f, 0f, 100f));
            HostGame.SetKey(3, true);
            World.Run(0.5f);

            // An aim at 100 units ahead is shown at 70, the edge of the aim range.
            Near(new Vector3(0f, 0f, 70f), Find(WormholeSlug.EndpointVisualizer).transform.position);
            Assert.NotNull(Find(WormholeSlug.ArcVisualizer));
            // Releasing the key throws the orb and removes both visualizers.
            HostGame.Press(3, 0f);
            Assert.Null(Find(WormholeSlug.EndpointVisualizer));
            Assert.Null(Find(WormholeSlug.ArcVisualizer));
            Assert.InRange(player.footPosition.z, 55f, 70.5f);
        }

        [Fact]
        public void TeleportStandsOffSurfacesBackFromCharactersAndSettlesOnGround()
        {
            CharacterBody player = TestGame.Start();
            GameObject him = player.gameObject;
            // The stand-off distance is his radius, but never less than 0.5.
            float r = Mathf.Max(0.5f, player.radius);
            Vector3 ahead = new Vector3(0f, -0.3f, 1f).normalized;

            // Electrified Time 0: teleported and struck, no buff.
            ScavPlugin.WormholeElectrifiedTime.Value = 0f;
            // He is given a nonzero velocity so the next checks can prove that a teleport zeroes
            // it.
            player.characterMotor.velocity = new Vector3(5f, -20f, 0f);
            WormholeSlug.Teleport(him, new Vector3(10f, 1f, 10f), Vector3.right, ahead, false);
            // He is moved r along the surface normal, to x = 10 + r, and then down to the ground
            // at y = 0.
            Near(new Vector3(10f + r, 0f, 10f), player.footPosition);
            Near(Vector3.zero, player.characterMotor.velocity);
            Assert.False(player.HasBuff(WormholeSlug.Electrified));
            Assert.Contains(EffectManager.Shown, e => e.name == WormholeSlug.StrikeEffect.name);

            ScavPlugin.WormholeElectrifiedTime.Value = 3f;
            // A character: back against the flight, not onto it, then down to the ground.
            WormholeSlug.Teleport(him, new Vector3(0f, 1.5f, 20f), Vector3.right, ahead, true);
            // The flight heads toward +z, so he is backed 2r against it, to z = 20 − 2r.
            Near(new Vector3(0f, 0f, 20f - 2f * r), player.footPosition);
            Assert.True(player.HasBuff(WormholeSlug.Electrified));
            // No usable normal counts as a character.
            WormholeSlug.Teleport(him, new Vector3(0f, 0f, 20f), Vector3.zero, -Vector3.right, false);
            // A flight toward −x is reversed, which puts him at x = +2r.
            Near(new Vector3(2f * r, 0f, 20f), player.footPosition);
            // Straight down leaves no way back: Vector3.back.
            WormholeSlug.Teleport(him, new Vector3(5f, 0f, 5f), Vector3.up, Vector3.down, true);
            // A straight-down flight has no horizontal part, so he backs 2r along −z instead.
            Near(new Vector3(5f, 0f, 5f - 2f * r), player.footPosition);
            // No ground within reach below: he keeps the spot.
            WormholeSlug.Teleport(him, new Vector3(0f, 50f, 0f), Vector3.up, ahead, false);
            // He is placed r along the upward normal, to 50 + r, and stays there.
            Near(new Vector3(0f, 50f + r, 0f), player.footPosition);
        }

        [Fact]
        public void ThrowVelocityTakesTheLowArcOntoThePointOrFortyFiveDegreesOutOfReach()
        {
            TestGame.Load();
            Vector3 from = new Vector3(0f, 5f, 0f);
            Vector3 to = new Vector3(3f, 0f, 40f);

            // The target is about 40 units out horizontally and 5 units below the start.
            Vector3 v = AimWormholeSlug.ThrowVelocity(from, to);
            float across = new Vector3(v.x, 0f, v.z).magnitude;
            float t = new Vector3(to.x, 0f, to.z).magnitude / across;
            // The throw keeps the full speed of 70. Its direction keeps the target's 3:40 ratio of
            // x to z.
            Assert.Equal(70f, v.magnitude, 2);
            Assert.Equal(3f / 40f, v.x / v.z, 3);
            Assert.True(v.y < across, "the high arc was taken");
            // Using the flight time t = horizontal distance / horizontal speed, the arc's height
            // at the target equals the target's height, 0.
            Assert.Equal(0f, from.y + v.y * t + 0.5f * Physics.gravity.y * t * t, 2);
            // A target directly below is thrown straight down at full speed.
            Near(new Vector3(0f, -70f, 0f), AimWormholeSlug.ThrowVelocity(from, Vector3.zero));

            ScavPlugin.WormholeSpeed.Value = 10f;
            // At speed 10, a target 40 units away is out of reach, so the throw is made at 45
            // degrees: about (0, 7.07, 7.07).
            Near(new Vector3(0f, 1f, 1f).normalized * 10f, AimWormholeSlug.ThrowVelocity(Vector3.zero, new Vector3(0f, 0f, 40f)));
        }
    }
}
