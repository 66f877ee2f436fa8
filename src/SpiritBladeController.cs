/*
 * Lets the companion's AI find its owner and pick the closest enemy worth attacking.
 * SpiritBladeController exposes the owner stored in the base class's private m_owner field, and
 * falls back to the primary player when that field can't be found or is empty.
 * BladeTargeting.GetOwner goes through that getter. FindNearestEnemy scans the owner's current
 * room, filters each candidate through IsValidTarget and keeps the closest one inside a distance
 * cap. Both companion behaviors call FindNearestEnemy on every update, each passing its own range.
 */
using System.Collections.Generic;
using System.Reflection;
using Dungeonator;
using UnityEngine;

namespace SpiritBlade
{
    /// <summary>
    /// CompanionController subclass. m_owner is private in the base; the Owner getter reads it via reflection.
    /// </summary>
    public class SpiritBladeController : CompanionController
    {
        /// <summary>
        /// The lookup runs once, when the type is initialized; if the base class has no field by
        /// that name, GetField returns null and Owner always uses the fallback.
        /// </summary>
        private static readonly FieldInfo OwnerField = typeof(CompanionController).GetField("m_owner", BindingFlags.NonPublic | BindingFlags.Instance);

        public PlayerController Owner
        {
            get
            {
                PlayerController o = null;
                if (OwnerField != null)
                {
                    o = OwnerField.GetValue(this) as PlayerController;
                }
                // The comparison uses Unity's overloaded null check, so a destroyed player also
                // falls back to the primary player.
                return o != null ? o : GameManager.Instance.PrimaryPlayer;
            }
        }
    }

    internal static class BladeTargeting
    {
        public static PlayerController GetOwner(AIActor self)
        {
            SpiritBladeController sb = self.GetComponent<SpiritBladeController>();
            // An actor without this controller is treated as belonging to the primary player.
            return sb != null ? sb.Owner : GameManager.Instance.PrimaryPlayer;
        }

        /// <summary>
        /// Nearest valid enemy within maxDistance of self, using the owner's current room (vanilla pet pattern).
        /// </summary>
        public static AIActor FindNearestEnemy(AIActor self, float maxDistance)
        {
            // In the foyer this always returns null, so the companion never engages there.
            if (self == null || GameManager.Instance == null || GameManager.Instance.IsFoyer)
            {
                return null;
            }

            PlayerController owner = GetOwner(self);
            if (owner == null || owner.CurrentRoom == null)
            {
                return null;
            }

            // Only enemies in the owner's room are candidates, even when the companion stands
            // elsewhere, but distance is still measured from the companion.
            List<AIActor> enemies = owner.CurrentRoom.GetActiveEnemies(RoomHandler.ActiveEnemyType.All);
            if (enemies == null)
            {
                return null;
            }

            Vector2 origin = self.CenterPosition;
            AIActor best = null;
            // Starting bestDist at maxDistance both caps the search and excludes the boundary:
            // with maxDistance 8, an enemy at exactly 8 fails d < bestDist, and null is returned
            // if nothing is closer.
            float bestDist = maxDistance;
            for (int i = 0; i < enemies.Count; i++)
            {
                AIActor enemy = enemies[i];
                if (!IsValidTarget(self, enemy))
                {
                    continue;
                }

                float d = Vector2.Distance(origin, enemy.CenterPosition);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = enemy;
                }
            }

            return best;
        }

        private static bool IsValidTarget(AIActor self, AIActor enemy)
        {
            if (enemy == null || enemy == self || !enemy.isActiveAndEnabled)
            {
                return false;
            }

            if (enemy.specRigidbody == null || enemy.healthHaver == null)
            {
                return false;
            }

            if (enemy.healthHaver.IsDead || !enemy.healthHaver.IsVulnerable)
            {
                return false;
            }

            // Harmless enemies and any actor not flagged as a normal enemy are skipped.
            if (enemy.IsHarmlessEnemy || !enemy.IsNormalEnemy)
            {
                return false;
            }

            // Other companions, including other copies of this one, are never chosen.
            if (enemy.GetComponent<CompanionController>() != null)
            {
                return false;
            }

            return true;
        }
    }
}
