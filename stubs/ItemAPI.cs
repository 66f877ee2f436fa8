/*
 * Small working replacement for the item and companion builder library (Alexandria.ItemAPI), which
 * no registry serves, written from the plug-in's calls alone. Sprites are PNGs embedded in the
 * calling assembly: the path "Mod/Resources/item" names the manifest resource
 * "Mod.Resources.item.png", and a sprite folder is every resource under that prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Alexandria.ItemAPI
{
    /// <summary>
    /// Gives items their sprite and registers them in the game's item database.
    /// </summary>
    public static class ItemBuilder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddSpriteToObject(string name, string resourcePath, GameObject obj)
        {
            obj.AddComponent<tk2dSprite>().image = ReadSprite(Assembly.GetCallingAssembly(), resourcePath);
        }

        /// <summary>
        /// Registers the item under the console id "idPool:name" (its object's name, in lower case with
        /// '_' for spaces) and makes its object the inactive prefab that the game hands out copies of.
        /// An id registered already is refused.
        /// </summary>
        public static void SetupItem(PickupObject item, string shortDesc, string longDesc, string idPool)
        {
            string id = idPool + ":" + item.gameObject.name.ToLowerInvariant().Replace(' ', '_');
            PickupObjectDatabase.Items.Add(id, item);
            item.shortDescription = shortDesc;
            item.longDescription = longDesc;
            item.gameObject.SetActive(false);
        }

        internal static byte[] ReadSprite(Assembly assembly, string resourcePath)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath.Replace('/', '.') + ".png"))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No embedded sprite at " + resourcePath);
                }
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }

    /// <summary>
    /// Builds companion prefabs and their animation clips.
    /// </summary>
    public static class CompanionBuilder
    {
        public enum AnimationType
        {
            Idle,
            Move,
            Other
        }

        public static Dictionary<string, GameObject> companionDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// An inactive companion prefab with its default sprite, hitbox, actor, health, behaviour
        /// speculator, animators (an empty clip library) and one material, kept under guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject BuildPrefab(string name, string guid, string defaultSpritePath, IntVector2 hitboxOffset, IntVector2 hitboxSize)
        {
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<tk2dSprite>().image = ItemBuilder.ReadSprite(Assembly.GetCallingAssembly(), defaultSpritePath);
            SpeculativeRigidbody body = prefab.AddComponent<SpeculativeRigidbody>();
            body.HitboxOffset = hitboxOffset;
            body.HitboxSize = hitboxSize;
            prefab.AddComponent<AIActor>();
            prefab.AddComponent<HealthHaver>();
            prefab.AddComponent<BehaviorSpeculator>();
            prefab.AddComponent<AIAnimator>();
            prefab.AddComponent<tk2dSpriteAnimator>().Library = new tk2dSpriteAnimation();
            prefab.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(ShaderCache.Acquire("tk2d/BlendVertexColor")) };
            prefab.SetActive(false);
            companionDictionary.Add(guid, prefab);
            return prefab;
        }

        /// <summary>
        /// Adds a looping clip of every sprite under spriteDirectory, in name order, to the prefab's
        /// animator library.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddAnimation(GameObject prefab, string name, string spriteDirectory, int fps, AnimationType type, DirectionalAnimation.DirectionType directionType, DirectionalAnimation.FlipType flipType)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string prefix = spriteDirectory.Replace('/', '.') + ".";
            List<byte[]> frames = assembly.GetManifestResourceNames()
                .Where(resource => resource.StartsWith(prefix, StringComparison.Ordinal) && resource.EndsWith(".png", StringComparison.Ordinal))
                .OrderBy(resource => resource, StringComparer.Ordinal)
                .Select(resource => ItemBuilder.ReadSprite(assembly, resource.Substring(0, resource.Length - 4)))
                .ToList();
            if (frames.Count == 0)
            {
                throw new FileNotFoundException("No embedded sprites under " + spriteDirectory);
            }
            prefab.GetComponent<tk2dSpriteAnimator>().Library.clips.Add(new tk2dSpriteAnimationClip
            {
                name = name,
                fps = fps,
                frames = frames,
                wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop
            });
        }
    }
}
