/*
 * Jobs 6 and 7, the specials: Alloy Rummage sits him down under an armor buff and pulls units out
 * in a cone in front, on his team, carrying his items kept in step, timed and capped per owner;
 * the Chaingun Turret lobs a crate whose impact blasts and calls down a resized, olive turret with
 * his items, within range and capped per owner apart from the units.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace MegaScavenger.Tests
{
    public class SpecialTests
    {
        /// <summary>
        /// A master counts as alive only if it still exists, has a body, and that body's health
        /// component is alive.
        /// </summary>
        static bool Alive(CharacterMaster m) => m && m.GetBody() && m.GetBody().healthComponent.alive;

        /// <summary>
        /// Any master that carries InheritItems counts, which includes both rummage units and
        /// turrets.
        /// </summary>
        static List<CharacterMaster> Summons() => World.Objects.Select(o => o.GetComponent<CharacterMaster>()).Where(m => m && m.GetComponent<InheritItems>()).ToList();

        static CharacterMaster Unit(CharacterBody scav)
        {
            List<CharacterMaster> before = Summons();
            AlloyRummage.SpawnUnit(scav, new Vector3(0f, 0f, 10f));
            // The new unit is found as the difference from the list taken before; Single fails if
            // the spawn made none or more than one.
            return Summons().Except(before).Single();
        }

        static int Count(CharacterMaster m, string item) => m.inventory.GetItemCount(ItemCatalog.FindItemIndex(item));

        [Fact]
        public void RummageSitsArmoredAndPullsThreeUnitsInAConeOnHisTeamWithHisItems()
        {
            CharacterBody scav = TestGame.Start();
            ScavPlugin.RummageCount.Value = 3;
            HostGame.Give("Syringe", 3);
            HostGame.SetKey(4, true);
            World.Run(0.1f);
            HostGame.SetKey(4, false);
            Assert.True(scav.HasBuff(RoR2Content.Buffs.ArmorBoost));
            World.Run(4f);

            Assert.False(scav.HasBuff(RoR2Content.Buffs.ArmorBoost));
            string[] poses = { "-> EnterSit", "-> SitRummage", "-> ExitSit" };
            // The poses must appear in the log in this order: enter the sit, rummage, then exit.
            Assert.Equal(poses, EventLog.Lines.SelectMany(l => poses.Where(l.Contains)));
            List<CharacterMaster> units = Summons();
            Assert.Equal(3, units.Count);
            // Units stand his radius plus the spawn distance away, with the three of them at -50,
            // 0 and 50 degrees around his facing.
            float distance = scav.radius + ScavPlugin.RummageSpawnDistance.Value;
            foreach (float angle in new[] { -50f, 0f, 50f })
            {
                Vector3 spot = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * distance;
                CharacterMaster unit = Assert.Single(units, u => Vector3.Distance(u.GetBody().footPosition, spot) < 0.05f);
                Assert.Equal(TeamIndex.Player, unit.GetBody().teamComponent.teamIndex);
                Assert.Equal(3, Count(unit, "Syringe"));
            }
        }

        [Fact]
        public void UnitsEndAfterTheirLifetimeAndTheSquadCapKillsTheOldestLiving()
        {
            CharacterBody scav = TestGame.Start();
            ScavPlugin.RummageMaxAllies.Value = 2;
            CharacterMaster a = Unit(scav);
            // The lifetime is read when a unit spawns: shortLived keeps its 1 s even after the
            // setting is changed to 0 right away.
            ScavPlugin.RummageAllyLifetime.Value = 1f;
            CharacterMaster shortLived = Unit(scav);
            ScavPlugin.RummageAllyLifetime.Value = 0f;
            World.Run(0.9f);
            Assert.True(Alive(shortLived));
            World.Run(0.2f);
            // It is alive at 0.9 s and gone at 1.1 s.
            Assert.False(Alive(shortLived));

            CharacterMaster b = Unit(scav);
            World.Step();
            // With shortLived gone, a and b make two, which is within the cap of 2.
            Assert.True(Alive(a) && Alive(b));

            CharacterMaster c = Unit(scav);
            World.Step();
            // A third living unit goes over the cap, so a, the oldest, is killed.
            Assert.False(Alive(a));
            Assert.True(Alive(b) && Alive(c));

            ScavPlugin.RummageMaxAllies.Value = 0;
            List<CharacterMaster> more = Enumerable.Range(0, 3).Select(_ => Unit(scav)).ToList();
            World.Step();
            // A cap of 0 means no cap: all five units stay alive.
            Assert.True(Alive(b) && Alive(c) && more.All(Alive));
        }

        [Fact]
        public void UnitItemsSkipHiddenAndCleansableFollowHisChangesAndLeaveItsOwn()
        {
            CharacterBody scav = TestGame.Start();
            HostGame.Give("Syringe", 2);
            HostGame.Give("DrizzlePlayerHelper", 1);
            HostGame.Give("TonicAffliction", 1);
            CharacterMaster unit = Unit(scav);
            World.Step();
            // Only the Syringes are copied; the test treats the other two items as hidden or
            // cleansable, and they must not be copied.
            Assert.Equal(new[] { 2, 0, 0 }, new[] { Count(unit, "Syringe"), Count(unit, "DrizzlePlayerHelper"), Count(unit, "TonicAffliction") });

            unit.inventory.GiveItem(ItemCatalog.FindItemIndex("Syringe"), 4);
            unit.inventory.GiveItem(ItemCatalog.FindItemIndex("Hoof"), 1);
            HostGame.Give("Medkit", 1);
            scav.master.inventory.RemoveItem(ItemCatalog.FindItemIndex("Syringe"), 2);

            // His loss of 2 Syringes only takes back his share: 2 copied plus 4 of its own gives
            // 6, minus 2 gives 4, while its own Hoof stays and his new Medkit follows.
            Assert.Equal(new[] { 4, 1, 1 }, new[] { Count(unit, "Syringe"), Count(unit, "Hoof"), Count(unit, "Medkit") });
        }

        [Fact]
        public void TurretCrateLandsAtTheAimWithItsBlastAndCallsAnOliveResizedTurretWithHisItems()
        {
            CharacterBody scav = TestGame.Start(1);
            HostGame.Give("Syringe", 2);
            HostGame.Aim(new Vector3(0f, 0f, 25f));
            HostGame.Press(4, 0.5f);
            World.Run(0.1f);

            // Only one blast is logged, with radius 8 and 96 damage, which is 8 times his damage
            // of 12.
            Assert.Contains("radius 8.0 for 96.0", Assert.Single(EventLog.With("blast at")));
            CharacterBody turret = Assert.Single(TestGame.Bodies("MegaScavChaingunTurretBody"));
            Assert.InRange(Vector3.Distance(turret.footPosition, new Vector3(0f, 0f, 25f)), 0f, 2f);
            Assert.Equal(TeamIndex.Player, turret.teamComponent.teamIndex);
            Assert.Equal(2, Count(turret.master, "Syringe"));
            Assert.Equal(500f, turret.maxHealth);
            Assert.Equal(1.5f, turret.GetComponent<CapsuleCollider>().radius, 3);
            Renderer paint = turret.modelLocator.modelTransform.GetComponentInChildren<Renderer>();
            // The turret's model is painted olive, (0.42, 0.52, 0.28).
            Assert.Equal(new Color(0.42f, 0.52f, 0.28f), paint.sharedMaterial.GetColor("_Color"));
        }

        [Fact]
        public void ACrateAimedPastTheRangeLandsAtTheRange()
        {
            TestGame.Start(1);
            HostGame.Aim(new Vector3(0f, 0f, 100f));
            HostGame.Press(4, 0.5f);

            CharacterBody turret = Assert.Single(TestGame.Bodies("MegaScavChaingunTurretBody"));
            // Aimed 100 m away, the crate comes down at about 60 m, the range.
            Assert.InRange(turret.footPosition.z, 58f, 60.5f);
        }

        [Fact]
        public void TurretCapKillsTheFirstTurretApartFromUnitsAndGreenOffKeepsItsColours()
        {
            CharacterBody scav = TestGame.Start(1, "Special (alternate): Chaingun Turret|Military Green|false");
            // The unit is spawned before the two turrets so the test can check that the turret cap
            // leaves it alone.
            ScavPlugin.TurretMax.Value = 1;
            CharacterMaster unit = Unit(scav);
            ChaingunTurret.SpawnTurret(scav.gameObject, new Vector3(0f, 0f, 20f));
            ChaingunTurret.SpawnTurret(scav.gameObject, new Vector3(10f, 0f, 20f));
            World.Run(0.1f);

            Assert.True(Alive(unit));
            CharacterBody turret = Assert.Single(TestGame.Bodies("MegaScavChaingunTurretBody"));
            // The first turret, at x 0, was killed and the one at x 10 is kept.
            Assert.Equal(10f, turret.footPosition.x, 2);
            // With Military Green off, the material keeps its white colour.
            Assert.Equal(Color.white, turret.modelLocator.modelTransform.GetComponentInChildren<Renderer>().sharedMaterial.GetColor("_Color"));
        }
    }
}
