/*
 * Slashes the closest enemy within Range, then waits Cooldown seconds before it can strike again.
 * Upkeep counts the timer down; Update checks the timer, looks for a target through BladeTargeting
 * and calls Slash. Slash turns the companion toward the target, plays an attack clip and applies
 * damage scaled by the owner's Damage stat. Update always returns Continue, so it never blocks
 * other attack behaviors.
 */
using UnityEngine;

namespace SpiritBlade
{
    /// <summary>
    /// Melee slash when an enemy is in Range.
    /// </summary>
    public class SlashAttackBehavior : AttackBehaviorBase
    {
        public float Damage = 10f;
        public float Range = 1f;
        public float Cooldown = 3f;

        private float m_cooldownTimer;

        public override void Upkeep()
        {
            base.Upkeep();
            DecrementTimer(ref m_cooldownTimer);
        }

        public override BehaviorResult Update()
        {
            // No target search runs while cooling down.
            if (m_cooldownTimer > 0f)
            {
                return BehaviorResult.Continue;
            }

            AIActor target = BladeTargeting.FindNearestEnemy(m_aiActor, Range);
            if (target == null)
            {
                return BehaviorResult.Continue;
            }

            Slash(target);
            // The cooldown starts only after a hit, so with no enemy in range the search repeats
            // on every update.
            m_cooldownTimer = Cooldown;
            return BehaviorResult.Continue;
        }

        private void Slash(AIActor target)
        {
            Vector2 dir = (target.CenterPosition - m_aiActor.CenterPosition).normalized;

            if (m_aiActor != null && m_aiActor.aiAnimator != null)
            {
                m_aiActor.aiAnimator.FacingDirection = dir.ToAngle();
                // These clip names must match the attack animations registered in
                // BuildCompanionPrefab. If the two centers coincide, the normalized direction is
                // zero and the right-hand clip is chosen.
                string clip = dir.x >= 0f ? "attack_right" : "attack_left";
                m_aiActor.aiAnimator.PlayUntilFinished(clip);
            }

            // The default of 1 leaves Damage unscaled when no owner or stats are found. Example:
            // Damage 10 with a stat of 1.5 deals 15.
            float dmgStat = 1f;
            PlayerController owner = BladeTargeting.GetOwner(m_aiActor);
            if (owner != null && owner.stats != null)
            {
                dmgStat = owner.stats.GetStatValue(PlayerStats.StatType.Damage);
            }

            target.healthHaver.ApplyDamage(Damage * dmgStat, dir, SpiritBladeItem.ItemName, CoreDamageTypes.None, DamageCategory.Normal);
        }

        public override float GetMaxRange()
        {
            return Range;
        }

        /// <summary>
        /// Both range queries report Range, so the companion counts as ready only at slash
        /// distance.
        /// </summary>
        public override float GetMinReadyRange()
        {
            return Range;
        }

        public override bool IsReady()
        {
            return m_cooldownTimer <= 0f;
        }
    }
}
