/*
 * Stand-in for the game that loads the plug-in, with the 2D toolkit (tk2d) classes it ships; no
 * registry serves them. It holds only the classes and members that the plug-in and the example
 * call, doing plainly what the game does for those calls: a game manager, players with a room,
 * stats and a new-floor event, enemies that walk and take damage, companions that keep their
 * owner, behaviour speculators that run movement and attack behaviours each frame, items that are
 * picked up and dropped, an item database, shaders and sprite animation clips. No rendering, no
 * physics, no pathfinding on a grid: an actor walks straight to where it is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the game's components: each shortcut finds that component on the same object.
/// </summary>
public class BraveBehaviour : MonoBehaviour
{
    public AIActor aiActor => GetComponent<AIActor>();

    public HealthHaver healthHaver => GetComponent<HealthHaver>();

    public SpeculativeRigidbody specRigidbody => GetComponent<SpeculativeRigidbody>();

    public AIAnimator aiAnimator => GetComponent<AIAnimator>();

    public BehaviorSpeculator behaviorSpeculator => GetComponent<BehaviorSpeculator>();

    protected virtual void OnDestroy()
    {
    }
}

/// <summary>
/// The game starts when the host adds this component; whoever waits for the start through Started is
/// called then.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    internal static Action<GameManager> Started;

    public bool IsFoyer;
    public PlayerController PrimaryPlayer;

    private void Awake()
    {
        Instance = this;
        Action<GameManager> started = Started;
        Started = null;
        started?.Invoke(this);
    }
}

public class PlayerController : BraveBehaviour
{
    public Dungeonator.RoomHandler CurrentRoom;
    public PlayerStats stats = new PlayerStats();

    public event Action<PlayerController> OnNewFloorLoaded;

    /// <summary>
    /// The host calls this once a new floor has loaded.
    /// </summary>
    public void RaiseNewFloorLoaded()
    {
        OnNewFloorLoaded?.Invoke(this);
    }
}

/// <summary>
/// Every stat is 1 until the host sets it.
/// </summary>
public class PlayerStats
{
    public enum StatType
    {
        Damage
    }

    private readonly Dictionary<StatType, float> m_values = new Dictionary<StatType, float>();

    public float GetStatValue(StatType stat)
    {
        return m_values.TryGetValue(stat, out float value) ? value : 1f;
    }

    public void SetStatValue(StatType stat, float value)
    {
        m_values[stat] = value;
    }
}

/// <summary>
/// An actor stands at its transform's position and walks straight toward the point it was sent to.
/// </summary>
public class AIActor : BraveBehaviour
{
    public float MovementSpeed;
    public bool CanTargetEnemies;
    public bool IsHarmlessEnemy;
    public bool IsNormalEnemy = true;
    public SpeculativeRigidbody OverrideTarget;

    private Vector2? m_destination;

    public Vector2 CenterPosition => transform.position;

    public void PathfindToPosition(Vector2 position)
    {
        m_destination = position;
    }

    public void ClearPath()
    {
        m_destination = null;
    }

    /// <summary>
    /// Each frame, MovementSpeed units a second toward the destination, never past it.
    /// </summary>
    private void Update()
    {
        if (m_destination.HasValue)
        {
            Vector2 toGo = m_destination.Value - CenterPosition;
            float step = MovementSpeed * EngineLoop.DeltaTime;
            transform.position = toGo.magnitude <= step ? m_destination.Value : CenterPosition + toGo.normalized * step;
        }
    }
}

public class SpeculativeRigidbody : BraveBehaviour
{
    public IntVector2 HitboxOffset;
    public IntVector2 HitboxSize;
}

/// <summary>
/// Damage comes off Health while the owner is vulnerable and alive; at 0 it is dead.
/// </summary>
public class HealthHaver : BraveBehaviour
{
    public float Health;
    public bool IsVulnerable = true;

    public bool IsDead => Health <= 0f;

    public void ApplyDamage(float damage, Vector2 direction, string sourceName, CoreDamageTypes damageTypes, DamageCategory damageCategory)
    {
        if (IsVulnerable && !IsDead)
        {
            Health = Math.Max(0f, Health - damage);
        }
    }
}

public enum CoreDamageTypes
{
    None
}

public enum DamageCategory
{
    Normal
}

public class AIAnimator : BraveBehaviour
{
    public float FacingDirection;

    /// <summary>
    /// Plays the clip of that name from this object's sprite animator; a name its library lacks plays nothing.
    /// </summary>
    public void PlayUntilFinished(string name)
    {
        tk2dSpriteAnimator animator = GetComponent<tk2dSpriteAnimator>();
        tk2dSpriteAnimationClip clip = animator?.Library?.GetClipByName(name);
        if (clip != null)
        {
            animator.CurrentClip = clip;
        }
    }
}

public class DirectionalAnimation
{
    public enum DirectionType
    {
        Single,
        TwoWayHorizontal
    }

    public enum FlipType
    {
        None
    }
}

/// <summary>
/// A companion keeps the player it was initialized with.
/// </summary>
public class CompanionController : BraveBehaviour
{
    private PlayerController m_owner;

    internal PlayerController CurrentOwner => m_owner;

    public virtual void Initialize(PlayerController owner)
    {
        m_owner = owner;
    }
}

public enum BehaviorResult
{
    Continue,
    SkipRemainingClassBehaviors
}

public abstract class BehaviorBase
{
    protected internal AIActor m_aiActor;

    public virtual void Upkeep()
    {
    }

    public virtual BehaviorResult Update()
    {
        return BehaviorResult.Continue;
    }

    /// <summary>
    /// Takes one frame's time off the timer, down to 0.
    /// </summary>
    protected void DecrementTimer(ref float timer)
    {
        timer = Math.Max(0f, timer - EngineLoop.DeltaTime);
    }

    internal BehaviorBase Copy()
    {
        return (BehaviorBase)MemberwiseClone();
    }
}

public abstract class MovementBehaviorBase : BehaviorBase
{
}

public abstract class AttackBehaviorBase : BehaviorBase
{
    public abstract float GetMaxRange();

    public abstract float GetMinReadyRange();

    public abstract bool IsReady();
}

/// <summary>
/// Walks the companion back to its owner whenever it is more than FollowDistance away.
/// </summary>
public class CompanionFollowPlayerBehavior : MovementBehaviorBase
{
    private const float FollowDistance = 2f;

    public string[] IdleAnimations;

    public override BehaviorResult Update()
    {
        PlayerController owner = m_aiActor.GetComponent<CompanionController>()?.CurrentOwner;
        if (owner != null && Vector2.Distance(m_aiActor.CenterPosition, owner.transform.position) > FollowDistance)
        {
            m_aiActor.PathfindToPosition(owner.transform.position);
        }
        return BehaviorResult.Continue;
    }
}

/// <summary>
/// Each frame: Upkeep on every behaviour, then Update on the movement behaviours in order until one
/// returns SkipRemainingClassBehaviors, then the same on the attack behaviours that are ready.
/// </summary>
public class BehaviorSpeculator : BraveBehaviour
{
    public List<MovementBehaviorBase> MovementBehaviors = new List<MovementBehaviorBase>();
    public List<AttackBehaviorBase> AttackBehaviors = new List<AttackBehaviorBase>();

    private void Update()
    {
        List<BehaviorBase> all = new List<BehaviorBase>(MovementBehaviors);
        all.AddRange(AttackBehaviors);
        foreach (BehaviorBase behavior in all)
        {
            behavior.m_aiActor = aiActor;
            behavior.Upkeep();
        }
        foreach (MovementBehaviorBase behavior in MovementBehaviors)
        {
            if (behavior.Update() == BehaviorResult.SkipRemainingClassBehaviors)
            {
                break;
            }
        }
        foreach (AttackBehaviorBase behavior in AttackBehaviors)
        {
            if (behavior.IsReady() && behavior.Update() == BehaviorResult.SkipRemainingClassBehaviors)
            {
                break;
            }
        }
    }

    /// <summary>
    /// A copied speculator holds copies of the behaviours, as a copy of a prefab does.
    /// </summary>
    internal override Component CloneFor(GameObject owner)
    {
        BehaviorSpeculator clone = (BehaviorSpeculator)base.CloneFor(owner);
        clone.MovementBehaviors = MovementBehaviors.ConvertAll(behavior => (MovementBehaviorBase)behavior.Copy());
        clone.AttackBehaviors = AttackBehaviors.ConvertAll(behavior => (AttackBehaviorBase)behavior.Copy());
        return clone;
    }
}

public class PickupObject : BraveBehaviour
{
    public enum ItemQuality
    {
        D,
        C,
        B,
        A,
        S
    }

    public ItemQuality quality;
    public string shortDescription;
    public string longDescription;
}

/// <summary>
/// The game's item database: the registered item prefabs by console id.
/// </summary>
public static class PickupObjectDatabase
{
    public static readonly Dictionary<string, PickupObject> Items = new Dictionary<string, PickupObject>();
}

public class PassiveItem : PickupObject
{
    public PlayerController Owner { get; private set; }

    public virtual void Pickup(PlayerController player)
    {
        Owner = player;
    }

    /// <summary>
    /// The item leaves its owner and lies on the floor as debris.
    /// </summary>
    public virtual DebrisObject Drop(PlayerController player)
    {
        Owner = null;
        return gameObject.AddComponent<DebrisObject>();
    }
}

public class DebrisObject : BraveBehaviour
{
}

public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public static class Vector2Extensions
{
    /// <summary>
    /// The vector's direction in degrees, counter-clockwise from +x.
    /// </summary>
    public static float ToAngle(this Vector2 vector)
    {
        return (float)(Math.Atan2(vector.y, vector.x) * 180.0 / Math.PI);
    }
}

/// <summary>
/// The game has every shader it names; each is made once and then handed out again.
/// </summary>
public static class ShaderCache
{
    private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

    public static Shader Acquire(string name)
    {
        if (!Shaders.TryGetValue(name, out Shader shader))
        {
            shader = Shaders[name] = new Shader { name = name };
        }
        return shader;
    }
}

/// <summary>
/// A sprite on an object, made of a PNG image.
/// </summary>
public class tk2dSprite : MonoBehaviour
{
    public byte[] image;
}

public class tk2dSpriteAnimationClip
{
    public enum WrapMode
    {
        Loop,
        Once
    }

    public string name;
    public float fps;
    public List<byte[]> frames;
    public WrapMode wrapMode;
}

public class tk2dSpriteAnimation
{
    public List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        return clips.Find(clip => clip.name == name);
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public tk2dSpriteAnimationClip CurrentClip;
}

namespace Dungeonator
{
    /// <summary>
    /// A room holds the enemies that the host put in it.
    /// </summary>
    public class RoomHandler
    {
        public enum ActiveEnemyType
        {
            All
        }

        public readonly List<AIActor> Enemies = new List<AIActor>();

        public List<AIActor> GetActiveEnemies(ActiveEnemyType type)
        {
            return Enemies;
        }
    }
}
