/*
 * Walks the companion toward the nearest enemy within EngageRange and stops it once it is within
 * StopDistance. While it has a target, it returns SkipRemainingClassBehaviors, so later movement
 * behaviors such as following the player get no update that frame. With no target, it returns
 * Continue and hands movement back to them.
 */
using UnityEngine;

namespace SpiritBlade
{
    /// <summary>
    /// Moves toward the nearest enemy within EngageRange, repathing every PathInterval seconds.
    /// </summary>
    public class ApproachEnemyBehavior : MovementBehaviorBase
    {
        public float EngageRange = 8f;
        public float StopDistance = 1f;
        public float PathInterval = 0.25f;

        private float m_repathTimer;

        public override void Upkeep()
        {
            base.Upkeep();
            // Update repaths only after this timer runs out, so with PathInterval 0.25 a new path
            // is requested at most four times a second.
            DecrementTimer(ref m_repathTimer);
        }

        public override BehaviorResult Update()
        {
            AIActor target = BladeTargeting.FindNearestEnemy(m_aiActor, EngageRange);
            if (target == null)
            {
                // The override target and path are cleared only on the frame a previous target
                // disappears, not on every idle frame.
                if (m_aiActor.OverrideTarget != null)
                {
                    m_aiActor.OverrideTarget = null;
                    m_aiActor.ClearPath();
                }
                return BehaviorResult.Continue;
            }

            m_aiActor.OverrideTarget = target.specRigidbody;
            float d = Vector2.Distance(m_aiActor.CenterPosition, target.CenterPosition);
            if (d <= StopDistance)
            {
                m_aiActor.ClearPath();
                // Holding position still returns Skip, so the follow behavior can't pull the
                // companion away while it stands next to an enemy.
                return BehaviorResult.SkipRemainingClassBehaviors;
            }

            if (m_repathTimer <= 0f)
            {
                m_aiActor.PathfindToPosition(target.CenterPosition);
                m_repathTimer = PathInterval;
            }

            return BehaviorResult.SkipRemainingClassBehaviors;
        }
    }
}
