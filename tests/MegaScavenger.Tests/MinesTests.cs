/*
 * Job 4, Handful of Mines: the secondary key holds a mine through the wind-up, then throws the
 * mines from in front of him toward the aim; each owner's mines are capped, oldest first; only
 * Secondary hits from his body shock; the Mine Skin setting picks the mines' look.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace MegaScavenger.Tests
{
    public class MinesTests
    {
        static List<GameObject> Mines()
        {
            // Only objects that carry a ProjectileController count as mines, not other objects
            // that share the name.
            return World.Objects.Where(o => o.name == "MegaScavSpiderMine" && o.GetComponent<ProjectileController>()).ToList();
        }

        static Vector3 At(string line, string after)
        {
            // This pulls the three numbers from the bracket after the given word, for example "at
            // (1.5, 0, 20)" gives (1.5, 0, 20); the ", " split matches how vectors are printed,
            // and the invariant culture keeps the decimal point parsing the same on every machine.
            float[] xyz = Regex.Match(line, after + @" \(([^)]*)\)").Groups[1].Value.Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }

        static void Throw()
        {
            HostGame.Aim(new Vector3(0f, 0f, 20f));
            // A press with no hold throws a handful at the spot 20 m ahead.
            HostGame.Press(2, 0f);
        }

        [Fact]
        public void TheSecondaryKeyHoldsAMineThenThrowsFiveThatLandAroundTheAimAndShock()
        {
            CharacterBody player = TestGame.Start();
            CharacterBody enemy = HostGame.SpawnEnemy(new Vector3(0f, 0f, 20f));
            HostGame.Aim(new Vector3(0f, 0f, 20f));
            HostGame.SetKey(2, true);
            World.Run(0.3f);

            GameObject held = Assert.Single(World.Objects, o => o.name.StartsWith("MegaScavHeldMine"));
            Assert.Equal(player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("MuzzleSack"), held.transform.parent);
            // The held mine's world scale is four times the prefab's local scale, which comes from
            // the scales of the parents it hangs under.
            Assert.Equal(4f * HandfulOfMines.HeldMine.transform.localScale.x, held.transform.lossyScale.x, 2);
            Assert.Empty(Mines());

            HostGame.SetKey(2, false);
            // This steps until the first throw is logged, then takes one more step so the held
            // mine's removal has taken effect.
            while (EventLog.With("fired by").Count == 0)
            {
                World.Step();
            }
            World.Step();
            Assert.DoesNotContain(World.Objects, o => o.name.StartsWith("MegaScavHeldMine"));
            World.Run(2f);

            List<string> fired = EventLog.With("projectile MegaScavSpiderMine fired by MegaScavengerBody");
            Assert.Equal(5, fired.Count);
            // Every mine starts more than 3 m ahead of him on z, which is in front of his body.
            Assert.All(fired, l => Assert.True(At(l, "from").z > 3f));
            List<Vector3> landed = EventLog.With("projectile MegaScavSpiderMine lands on").Select(l => At(l, "at")).ToList();
            // All five landing spots differ and lie within 12 m of the aim point.
            Assert.Equal(5, landed.Distinct().Count());
            Assert.All(landed, p => Assert.True(Vector3.Distance(p, new Vector3(0f, 0f, 20f)) < 12f));
            Assert.NotEmpty(EventLog.With("LemurianBody is shocked for 4.0s"));
            Assert.IsType<EntityStates.ShockState>(EntityStateMachine.FindByCustomName(enemy.gameObject, "Body").state);
        }

        [Fact]
        public void APerOwnerCapDestroysTheOldestMinesOnly()
        {
            TestGame.Start();
            ScavPlugin.MinesMax.Value = 6;
            GameObject otherOwner = new GameObject("OtherEngi");
            // A mine owned by someone else is fired far away at a near-zero speed, so it stays put
            // and must never count against his cap.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo { projectilePrefab = HandfulOfMines.Mine, position = new Vector3(300f, 0.5f, 300f), owner = otherOwner, speedOverride = 0.01f });
            World.Step();
            GameObject foreign = Assert.Single(Mines());

            Throw();
            List<GameObject> first = Mines().Where(m => m != foreign).ToList();
            // His first throw adds five mines, leaving them in the order they were fired.
            Assert.Equal(5, first.Count);
            World.Run(10f);
            // The second throw brings him to ten mines against a cap of 6, so his four oldest,
            // first[0] to first[3], must be destroyed.
            Throw();

            List<GameObject> alive = Mines();
            Assert.Equal(7, alive.Count);
            Assert.Contains(foreign, alive);
            // Where(m => m) uses Unity's check for destroyed objects, so only first[4] of the
            // first throw is still alive.
            Assert.Equal(new[] { first[4] }, first.Where(m => m));
        }

        [Fact]
        public void OnlySecondaryDamageFromHisBodyShocksALivingVictim()
        {
            CharacterBody player = TestGame.Start();
            ScavPlugin.MinesShockTime.Value = 2.5f;
            CharacterBody victim = HostGame.SpawnEnemy(new Vector3(50f, 0f, 50f));
            CharacterBody other = HostGame.SpawnEnemy(new Vector3(-50f, 0f, 50f));
            // The damage source inside the DamageTypeCombo is what tells a Secondary hit apart
            // from a Primary one.
            void Hit(CharacterBody attacker, DamageSource source, float damage = 1f) => victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker.gameObject,
                damage = damage,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, source)
            });

            Hit(player, DamageSource.Primary);
            Hit(other, DamageSource.Secondary);
            // A Primary hit from him and a Secondary hit from another body must not shock.
            Assert.Empty(EventLog.With("is shocked"));

            Hit(player, DamageSource.Secondary);
            Assert.Single(EventLog.With("LemurianBody is shocked for 2.5s"));

            // A lethal Secondary hit adds no second shock, because the victim is no longer alive.
            Hit(player, DamageSource.Secondary, 100000f);
            Assert.Single(EventLog.With("is shocked"));
        }

        [Fact]
        public void TheMineSkinSettingPicksTheLookOrKeepsTheStockOne()
        {
            // Each case gives the setting, the expected ghost name, or null for no custom ghost,
            // and whether a warning is expected.
            var cases = new (string setting, string ghost, bool warns)[]
            {
                ("Alt", "SpiderMineGhost2", false),
                ("AltColossus", "SpiderMineGhost4", false),
                (" green ", "SpiderMineGhost2", false),
                ("Default", null, false),
                ("AltHallow", null, true),
                ("Nonsense", null, true)
            };
            foreach ((string setting, string ghost, bool warns) in cases)
            {
                // Each case reloads the game, so the settings do not carry over from one case to
                // the next.
                TestGame.Load("Secondary: Handful of Mines|Mine Skin|" + setting);

                Assert.Equal(ghost, HandfulOfMines.MineGhost ? HandfulOfMines.MineGhost.name : null);
                Assert.Equal(ghost ?? "SpiderMineGhost", HandfulOfMines.Mine.GetComponent<ProjectileController>().ghostPrefab.name);
                // The warning quotes the trimmed setting, so the padded case is checked as
                // 'green'.
                Assert.Equal(warns, TestGame.Problems.Any(p => p.Contains($"'{setting.Trim()}' skin has no different spider mine look")));
            }
        }
    }
}
