/*
 * Defines the passive item and manages the lifetime of the companion it summons. Init registers
 * the item. BuildCompanionPrefab builds one shared companion template with its animations, shader
 * settings, and approach, follow and slash behaviors. Pickup subscribes to new-floor events and
 * spawns a companion. Each floor load waits one frame and then respawns it, and SpawnCompanion
 * always destroys the previous instance first, so each item has at most one companion. Drop and
 * OnDestroy unsubscribe and destroy the companion.
 */
using System;
using System.Collections;
using Alexandria.ItemAPI;
using UnityEngine;

namespace SpiritBlade
{
    public class SpiritBladeItem : PassiveItem
    {
        public const string ItemName = "Tails";
        public const string CompanionId = "examplemodder_tails_companion";
        private const string Res = "SpiritBlade/Resources/";

        /// <summary>
        /// Shared by every item instance; it stays null until BuildCompanionPrefab succeeds.
        /// </summary>
        public static GameObject CompanionPrefab;

        /// <summary>
        /// The single live companion for this item, replaced on every spawn.
        /// </summary>
        private GameObject m_extantCompanion;

        public static void Init()
        {
            GameObject obj = new GameObject(ItemName);
            SpiritBladeItem item = obj.AddComponent<SpiritBladeItem>();
            ItemBuilder.AddSpriteToObject(ItemName, Res + "spirit_blade_item", obj);

            string name = "Two Taild Buddy";
            string lore = "Don't worry, unlike you he can't die.";

            ItemBuilder.SetupItem(item, name, lore, "wfls");
            item.quality = PickupObject.ItemQuality.A;
        }

        /// <summary>
        /// Build the companion GameObject template with its animations and behaviors, once.
        /// </summary>
        public static void BuildCompanionPrefab()
        {
            // Either guard makes a repeat call do nothing, so this method registers the companion
            // ID at most once.
            if (CompanionPrefab != null || CompanionBuilder.companionDictionary.ContainsKey(CompanionId))
            {
                return;
            }

            CompanionPrefab = CompanionBuilder.BuildPrefab(
                "Spirit Blade Companion",
                CompanionId,
                Res + "Companion/IdleRight/spirit_blade_idle_right_001",
                new IntVector2(6, 5),
                new IntVector2(8, 9)
            );

            // The speed and behavior settings at the end of this method reach aiActor and
            // behaviorSpeculator through this component.
            SpiritBladeController comp = CompanionPrefab.AddComponent<SpiritBladeController>();

            // Idle / run / attack clips, one per facing.
            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "idle_right",
                Res + "Companion/IdleRight",
                6,
                CompanionBuilder.AnimationType.Idle,
                DirectionalAnimation.DirectionType.TwoWayHorizontal,
                DirectionalAnimation.FlipType.None);

            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "idle_left",
                Res + "Companion/IdleLeft",
                6,
                CompanionBuilder.AnimationType.Idle,
                DirectionalAnimation.DirectionType.TwoWayHorizontal,
                DirectionalAnimation.FlipType.None);

            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "run_right",
                Res + "Companion/RunRight",
                12,
                CompanionBuilder.AnimationType.Move,
                DirectionalAnimation.DirectionType.TwoWayHorizontal,
                DirectionalAnimation.FlipType.None);

            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "run_left",
                Res + "Companion/RunLeft",
                12,
                CompanionBuilder.AnimationType.Move,
                DirectionalAnimation.DirectionType.TwoWayHorizontal,
                DirectionalAnimation.FlipType.None);

            // The attack clips use DirectionType.Single because SlashAttackBehavior plays them by
            // name instead of the animator choosing them by facing.
            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "attack_right",
                Res + "Companion/AttackRight",
                12,
                CompanionBuilder.AnimationType.Other,
                DirectionalAnimation.DirectionType.Single,
                DirectionalAnimation.FlipType.None);
            
            CompanionBuilder.AddAnimation(
                CompanionPrefab,
                "attack_left",
                Res + "Companion/AttackLeft",
                12,
                CompanionBuilder.AnimationType.Other,
                DirectionalAnimation.DirectionType.Single,
                DirectionalAnimation.FlipType.None);
            
            // Full brightness (no metal-companion darkening).
            MeshRenderer mr = CompanionPrefab.GetComponent<MeshRenderer>();
            if (mr != null && mr.sharedMaterials != null)
            {
                // Every material is switched to this shader with _EmissivePower set to 0; if the
                // shader can't be acquired, the materials keep the shader they had.
                Shader bright = ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive");
                if (bright != null)
                {
                    for (int i = 0; i < mr.sharedMaterials.Length; i++)
                    {
                        if (mr.sharedMaterials[i] != null)
                        {
                            mr.sharedMaterials[i].shader = bright;
                            mr.sharedMaterials[i].SetFloat("_EmissivePower", 0f);
                        }
                    }
                }
            }

            comp.aiActor.MovementSpeed = 10f;
            comp.aiActor.CanTargetEnemies = true;

            BehaviorSpeculator spec = comp.behaviorSpeculator;
            // Order matters: ApproachEnemyBehavior comes first, so while an enemy is within its
            // EngageRange, its Skip result keeps the follow behavior from running; otherwise the
            // companion follows the player.
            spec.MovementBehaviors.Add(new ApproachEnemyBehavior());
            spec.MovementBehaviors.Add(new CompanionFollowPlayerBehavior { IdleAnimations = new string[] { "idle" } });
            spec.AttackBehaviors.Add(new SlashAttackBehavior());
        }

        /// <summary>
        /// Unity's null check also reports a destroyed companion as absent.
        /// </summary>
        public bool HasActiveCompanion => m_extantCompanion != null;
        
        public override void Pickup(PlayerController player)
        {
            base.Pickup(player);
            // Drop and OnDestroy remove this handler; if it stayed, the item would keep respawning
            // companions after leaving the player.
            player.OnNewFloorLoaded += HandleNewFloor;

            // If the deferred prefab build hasn't run yet, nothing spawns at pickup; the next
            // floor load builds the prefab on demand through SpawnCompanion.
            if (CompanionPrefab != null)
            {
                SpawnCompanion(player);
            }
        }

        private void HandleNewFloor(PlayerController player)
        {
            // Unity's null check on this skips the respawn when the item has already been
            // destroyed.
            if (this == null || player == null) return;
            // The coroutine runs on the player object, not on the item.
            player.StartCoroutine(DelayedSpawn(player));
        }

        private IEnumerator DelayedSpawn(PlayerController player)
        {
            // Spawning waits one frame after the floor loads.
            yield return null;
            if (this != null && player != null)
            {
                SpawnCompanion(player);
            }
        }

        public void SpawnCompanion(PlayerController player)
        {
            // Destroying first means repeated calls never leave two companions alive.
            DestroyCompanion();

            if (CompanionPrefab == null)
            {
                BuildCompanionPrefab();
            }

            if (CompanionPrefab == null) return;

            // The copy appears at the player's position.
            GameObject comp = UnityEngine.Object.Instantiate(CompanionPrefab, player.transform.position, Quaternion.identity);
            m_extantCompanion = comp;
            comp.SetActive(true);

            // Attack clips play once.
            tk2dSpriteAnimator animator = comp.GetComponent<tk2dSpriteAnimator>();
            if (animator != null && animator.Library != null)
            {
                tk2dSpriteAnimationClip attackRight = animator.Library.GetClipByName("attack_right");
                if (attackRight != null) attackRight.wrapMode = tk2dSpriteAnimationClip.WrapMode.Once;
                tk2dSpriteAnimationClip attackLeft = animator.Library.GetClipByName("attack_left");
                if (attackLeft != null) attackLeft.wrapMode = tk2dSpriteAnimationClip.WrapMode.Once;
            }

            // Ensure bright on instance too
            MeshRenderer mr = comp.GetComponent<MeshRenderer>();
            if (mr != null && mr.sharedMaterials != null)
            {
                Shader bright = ShaderCache.Acquire("Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive");
                if (bright != null)
                {
                    for (int i = 0; i < mr.sharedMaterials.Length; i++)
                    {
                        if (mr.sharedMaterials[i] != null)
                        {
                            mr.sharedMaterials[i].shader = bright;
                            mr.sharedMaterials[i].SetFloat("_EmissivePower", 0f);
                        }
                    }
                }
            }

            // Initialize gets the player only after the instance is active and its clips and
            // materials are adjusted.
            CompanionController ctrl = comp.GetComponent<CompanionController>();
            if (ctrl != null)
            {
                ctrl.Initialize(player);
            }
        }

        private void DestroyCompanion()
        {
            if (m_extantCompanion != null)
            {
                UnityEngine.Object.Destroy(m_extantCompanion);
                // Unity destroys the object at the end of the frame, so the reference is cleared
                // now to make HasActiveCompanion false at once.
                m_extantCompanion = null;
            }
        }

        public override DebrisObject Drop(PlayerController player)
        {
            // The handler is removed before the base drop logic runs, so the dropped item can't
            // respawn a companion on later floors.
            player.OnNewFloorLoaded -= HandleNewFloor;
            DestroyCompanion();
            return base.Drop(player);
        }

        protected override void OnDestroy()
        {
            if (Owner != null)
            {
                Owner.OnNewFloorLoaded -= HandleNewFloor;
            }
            DestroyCompanion();
            base.OnDestroy();
        }
    }
}
