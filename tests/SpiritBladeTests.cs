/*
 * Drives the plug-in as the example joins it (module added, game started, a frame, the item copied
 * from the database and picked up, frames), one test a job, then the rules the jobs rest on. The
 * stand-ins and the plug-in keep static state, so every test starts from a clean engine, database
 * and companion prefab, and all tests stay in this one class, which xunit runs one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Alexandria.ItemAPI;
using Dungeonator;
using SpiritBlade;
using UnityEngine;
using Xunit;

public class SpiritBladeTests
{
    /// <summary>
    /// Shader name the spawned companion's first material must report after pickup; it is compared
    /// against `shader.name` in the pickup test.
    /// </summary>
    private const string BrightShader = "Brave/LitTk2dCustomFalloffTintableTiltedCutoutEmissive";
    /// <summary>
    /// Collects everything written to `Console` once the constructor redirects it, so the load
    /// tests can search for the coloured log lines; xunit builds a new instance per test, so each
    /// test reads only its own output.
    /// </summary>
    private readonly StringWriter m_console = new StringWriter();

    /// <summary>
    /// Runs before every test and clears each piece of static state a test can leave behind;
    /// without it the registered item, the companion prefab or the companion dictionary would carry
    /// over and break the `Assert.Single` and null checks.
    /// </summary>
    public SpiritBladeTests()
    {
        EngineLoop.Reset();
        SpiritBladeItem.CompanionPrefab = null;
        CompanionBuilder.companionDictionary.Clear();
        PickupObjectDatabase.Items.Clear();
        Console.SetOut(m_console);
    }

    private static void StartGame()
    {
        // Adding the module registers the item at once, but the companion prefab is only built on
        // the next `EngineLoop.Step`, as the first load test asserts.
        new GameObject("BepInEx").AddComponent<SpiritBladeModule>();
        new GameObject("GameManager").AddComponent<GameManager>();
    }

    /// <summary>
    /// Starts the game with the plug-in and runs the frame that builds the companion prefab.
    /// </summary>
    private static void LoadPlugin()
    {
        StartGame();
        // One step is enough to build the prefab, so tests that call this can spawn the companion
        // immediately on pickup.
        EngineLoop.Step();
    }

    /// <summary>
    /// A player in a room of its own; the first one made is the primary player.
    /// </summary>
    private static PlayerController AddPlayer(float x, float y)
    {
        GameObject obj = new GameObject("Player");
        obj.transform.position = new Vector2(x, y);
        PlayerController player = obj.AddComponent<PlayerController>();
        player.CurrentRoom = new RoomHandler();
        // Only the first player becomes primary, which lets the pickup test tell the picker apart
        // from the primary player.
        if (GameManager.Instance.PrimaryPlayer == null)
        {
            GameManager.Instance.PrimaryPlayer = player;
        }
        return player;
    }

    private static SpiritBladeItem GiveItem(PlayerController player)
    {
        // The database key under which the module registers the item; the prefab is copied at the
        // player's position and then picked up, as in normal play.
        GameObject prefab = PickupObjectDatabase.Items["wfls:tails"].gameObject;
        SpiritBladeItem item = UnityEngine.Object.Instantiate(prefab, player.transform.position, Quaternion.identity).GetComponent<SpiritBladeItem>();
        item.Pickup(player);
        return item;
    }

    /// <summary>
    /// Each enemy gets a rigidbody and a `HealthHaver` with 100 health by default. It is listed in
    /// the player's current room, the list the companion's targeting reads; clearing that list is
    /// how the approach test removes all targets.
    /// </summary>
    private static AIActor AddEnemy(PlayerController player, float x, float y, float health = 100f)
    {
        GameObject obj = new GameObject("Enemy");
        obj.transform.position = new Vector2(x, y);
        AIActor enemy = obj.AddComponent<AIActor>();
        obj.AddComponent<SpeculativeRigidbody>();
        obj.AddComponent<HealthHaver>().Health = health;
        player.CurrentRoom.Enemies.Add(enemy);
        return enemy;
    }

    private static SpiritBladeController Companion()
    {
        // Returns the first live companion or a real null, so tests rely on there being at most
        // one companion at a time.
        return UnityEngine.Object.FindObjectOfType<SpiritBladeController>();
    }

    [Fact]
    public void Load_RegistersTheItemAtOnceAndBuildsTheCompanionOneFrameLater()
    {
        StartGame();
        Assert.IsType<SpiritBladeItem>(PickupObjectDatabase.Items["wfls:tails"]);
        Assert.True(SpiritBladeItem.CompanionPrefab == null);

        EngineLoop.Step();

        string[] clips = SpiritBladeItem.CompanionPrefab.GetComponent<tk2dSpriteAnimator>().Library.clips.Select(clip => clip.name).ToArray();
        // The clip order is part of the check: right before left for idle, run and attack.
        Assert.Equal(new[] { "idle_right", "idle_left", "run_right", "run_left", "attack_right", "attack_left" }, clips);
        Assert.Contains("<color=#9FE8FF>Tails v1.0.0 loaded.</color>", m_console.ToString());
    }

    [Fact]
    public void Pickup_SpawnsABrightCompanionOwnedByThePlayerWhoPickedItUp()
    {
        LoadPlugin();
        AddPlayer(0f, 0f);
        PlayerController second = AddPlayer(3f, 4f);
        Material material = SpiritBladeItem.CompanionPrefab.GetComponent<MeshRenderer>().sharedMaterials[0];
        // Set on the prefab before pickup so the test can show the spawned companion reports 0 for
        // `_EmissivePower` rather than the prefab's 5.
        material.SetFloat("_EmissivePower", 5f);

        GiveItem(second);

        SpiritBladeController companion = Companion();
        // The companion appears at the second player's position (3, 4), not at the primary
        // player's (0, 0).
        Assert.Equal(new Vector2(3f, 4f), (Vector2)companion.transform.position);
        Assert.Same(second, companion.Owner);
        Material[] materials = companion.GetComponent<MeshRenderer>().sharedMaterials;
        Assert.Equal(BrightShader, materials[0].shader.name);
        Assert.Equal(0f, materials[0].GetFloat("_EmissivePower"));
        tk2dSpriteAnimation library = companion.GetComponent<tk2dSpriteAnimator>().Library;
        Assert.Equal(tk2dSpriteAnimationClip.WrapMode.Once, library.GetClipByName("attack_right").wrapMode);
        Assert.Equal(tk2dSpriteAnimationClip.WrapMode.Once, library.GetClipByName("attack_left").wrapMode);
    }

    [Fact]
    public void NewFloor_ReplacesTheCompanionOneFrameLater()
    {
        LoadPlugin();
        PlayerController player = AddPlayer(0f, 0f);
        SpiritBladeItem item = GiveItem(player);
        SpiritBladeController old = Companion();

        player.RaiseNewFloorLoaded();
        // `UnityEngine.Object` overloads `==`, so a destroyed object compares equal to null while
        // `Assert.Null` would still see a live reference; the companion survives until the next
        // step.
        Assert.True(old != null);
        EngineLoop.Step();

        Assert.True(old == null);
        Assert.True(Companion() != null);
        Assert.True(item.HasActiveCompanion);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DropOrDestroy_RemovesTheCompanionForGood(bool drop)
    {
        LoadPlugin();
        PlayerController player = AddPlayer(0f, 0f);
        SpiritBladeItem item = GiveItem(player);
        SpiritBladeController companion = Companion();

        if (drop)
        {
            item.Drop(player);
            Assert.False(item.HasActiveCompanion);
        }
        else
        {
            UnityEngine.Object.Destroy(item.gameObject);
        }
        // Both dropping and destroying remove the companion at once. The floor load and two steps
        // that follow show it is not respawned.
        Assert.True(companion == null);
        player.RaiseNewFloorLoaded();
        EngineLoop.Step(2);

        Assert.Null(Companion());
    }

    [Fact]
    public void Approach_WalksToTheNearestValidEnemyStopsWithinOneUnitThenFollowsThePlayer()
    {
        LoadPlugin();
        PlayerController player = AddPlayer(0f, 0f);
        // The harmless enemy at distance 1.5 is closest but is skipped. Of the other two, (-4, -3)
        // is 5 away and (4.3, 2) is about 4.74 away, so the latter is the target.
        AIActor harmless = AddEnemy(player, -1.5f, 0f);
        harmless.IsHarmlessEnemy = true;
        AddEnemy(player, -4f, -3f);
        AIActor nearest = AddEnemy(player, 4.3f, 2f);
        GiveItem(player);
        AIActor companion = Companion().aiActor;

        EngineLoop.Step(60);
        Vector2 stop = companion.CenterPosition;
        EngineLoop.Step(30);

        // After 60 frames the companion has stopped; 30 more frames leave its position unchanged,
        // and it halts 0.8 to 1 unit from the target.
        Assert.Equal(stop, companion.CenterPosition);
        Assert.InRange(Vector2.Distance(stop, nearest.CenterPosition), 0.8f, 1f);
        player.CurrentRoom.Enemies.Clear();
        EngineLoop.Step(60);
        Assert.InRange(Vector2.Distance(companion.CenterPosition, player.transform.position), 0f, 2f);
    }

    [Fact]
    public void Slash_HitsForTenTimesTheOwnersDamageOnTheEnemysSideThenWaitsThreeSeconds()
    {
        LoadPlugin();
        PlayerController player = AddPlayer(0f, 0f);
        // With a damage stat of 1.5, a slash deals 10 × 1.5 = 15, so health goes from 100 to 85
        // and then to 70.
        player.stats.SetStatValue(PlayerStats.StatType.Damage, 1.5f);
        AIActor enemy = AddEnemy(player, -0.5f, 0f);
        GiveItem(player);

        // The enemy at x = -0.5 is already within one unit, so it is hit on the first frame with
        // the left-facing attack clip.
        EngineLoop.Step();
        Assert.Equal(85f, enemy.healthHaver.Health);
        Assert.Equal("attack_left", Companion().GetComponent<tk2dSpriteAnimator>().CurrentClip.name);

        // No second hit through frame 178, but one by frame 182, which fits a three-second wait of
        // 180 frames.
        EngineLoop.Step(177);
        Assert.Equal(85f, enemy.healthHaver.Health);
        EngineLoop.Step(4);
        Assert.Equal(70f, enemy.healthHaver.Health);
    }

    [Theory]
    [InlineData("exactly 8 units away")]
    [InlineData("dead")]
    [InlineData("harmless")]
    [InlineData("invulnerable")]
    [InlineData("not a normal enemy")]
    [InlineData("a companion")]
    [InlineData("in the foyer")]
    [InlineData("outside the owner's room")]
    public void Targets_AnInvalidEnemyIsNeverEngaged(string why)
    {
        LoadPlugin();
        PlayerController player = AddPlayer(0f, 0f);
        // At exactly 8 units the enemy is ignored, so the range check excludes the boundary; every
        // other case uses 3 units and changes one property.
        AIActor enemy = AddEnemy(player, why == "exactly 8 units away" ? 8f : 3f, 0f);
        GiveItem(player);
        switch (why)
        {
            case "dead": enemy.healthHaver.Health = 0f; break;
            case "harmless": enemy.IsHarmlessEnemy = true; break;
            case "invulnerable": enemy.healthHaver.IsVulnerable = false; break;
            case "not a normal enemy": enemy.IsNormalEnemy = false; break;
            case "a companion": enemy.gameObject.AddComponent<CompanionController>(); break;
            case "in the foyer": GameManager.Instance.IsFoyer = true; break;
            case "outside the owner's room": player.CurrentRoom = new RoomHandler(); break;
        }

        EngineLoop.Step(30);

        Assert.True(Companion().aiActor.OverrideTarget == null);
        // Not engaging means no override target, and the companion has not moved from the player's
        // position after 30 frames.
        Assert.Equal(new Vector2(0f, 0f), Companion().aiActor.CenterPosition);
    }

    [Fact]
    public void Load_AStageThatThrowsIsLoggedInRedAndChangesNothingElse()
    {
        LoadPlugin();
        GameObject prefab = SpiritBladeItem.CompanionPrefab;

        // A second module in an already loaded game makes a load stage throw during the step; the
        // test checks the failure is logged in red and leaves the item count, the prefab and the
        // single "loaded." line unchanged.
        new GameObject("BepInEx").AddComponent<SpiritBladeModule>();
        EngineLoop.Step();

        Assert.Contains("<color=#FF5555>Tails failed to load: ", m_console.ToString());
        Assert.Single(PickupObjectDatabase.Items);
        Assert.Same(prefab, SpiritBladeItem.CompanionPrefab);
        Assert.Single(m_console.ToString().Split('\n'), line => line.Contains("loaded."));
    }

    [Fact]
    public void Pickup_BeforeThePrefabIsBuiltSpawnsNothingUntilTheNextFloor()
    {
        StartGame();
        PlayerController player = AddPlayer(0f, 0f);
        SpiritBladeItem item = GiveItem(player);
        // The item is registered but no step has run, so no prefab exists yet and pickup spawns no
        // companion.
        Assert.False(item.HasActiveCompanion);

        player.RaiseNewFloorLoaded();
        // This single step both builds the prefab and handles the floor load, after which the
        // companion exists.
        EngineLoop.Step();

        Assert.True(item.HasActiveCompanion);
    }

    [Fact]
    public void BuildCompanionPrefab_CalledTwiceRegistersOnce()
    {
        LoadPlugin();
        GameObject prefab = SpiritBladeItem.CompanionPrefab;

        // A repeated build keeps the existing prefab and adds no second dictionary entry.
        SpiritBladeItem.BuildCompanionPrefab();

        Assert.Same(prefab, SpiritBladeItem.CompanionPrefab);
        Assert.Single(CompanionBuilder.companionDictionary);
    }
}
