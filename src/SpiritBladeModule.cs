/*
 * BepInEx entry point that registers the item once the game manager has started. Awake only queues
 * GMStart. GMStart registers the item and starts a coroutine that builds the companion prefab one
 * frame later. Each stage has its own try/catch, so a failure in either is logged in red to the
 * mod console instead of propagating.
 */
using System;
using BepInEx;

namespace SpiritBlade
{
    /// <summary>
    /// BepInEx won't load this plugin unless both of these plugins are present.
    /// </summary>
    [BepInDependency("etgmodding.etg.mtgapi", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("alexandria.etgmod.alexandria", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class SpiritBladeModule : BaseUnityPlugin
    {
        public const string GUID = "examplemodder.etg.tails";
        public const string NAME = "Tails";
        public const string VERSION = "1.0.0";
        public const string TEXT_COLOR = "#9FE8FF";

        public void Awake()
        {
            ETGModMainBehaviour.WaitForGameManagerStart(GMStart);
        }

        public void GMStart(GameManager g)
        {
            try
            {
                SpiritBladeItem.Init();
                // Defer prefab build by one frame.
                StartCoroutine(DelayedInit());
            }
            catch (Exception e)
            {
                Log(NAME + " failed to load: " + e, "#FF5555");
            }
        }

        private System.Collections.IEnumerator DelayedInit()
        {
            // The prefab build runs one frame after the item is registered.
            yield return null;
            try
            {
                SpiritBladeItem.BuildCompanionPrefab();
                // The success message is logged only after the prefab build finishes without
                // throwing.
                Log($"{NAME} v{VERSION} loaded.", TEXT_COLOR);
            }
            catch (Exception e)
            {
                Log(NAME + " failed to load: " + e, "#FF5555");
            }
        }

        public static void Log(string text, string color = "#FFFFFF")
        {
            // The text is wrapped in a color tag for the mod console.
            ETGModConsole.Log("<color=" + color + ">" + text + "</color>");
        }
    }
}
