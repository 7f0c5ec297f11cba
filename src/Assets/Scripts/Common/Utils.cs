/*
 * Static helpers for scene trees and rendering: node and component searches, switching colliders,
 * renderers, active state and layer over a hierarchy, spawning effects under a parent, copying a
 * model's pose onto a ragdoll, and tinting or swapping materials. AffectColor and SetMaterial
 * share two static dictionaries that hold the original colours and materials until they are
 * restored, so a tint or swap is undone by the same call with zero or null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    // Length of one frame of the animations (they are made at 30 frames a second).
    public const float AnimTimeFrame = 1f / 30f;

    /// <summary>
    /// Keyed by renderer; an entry lives from the first SetMaterial on that renderer until
    /// SetMaterial(null).
    /// </summary>
    private static Dictionary<Renderer, Material[]> _OriginalMaterials = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Keyed by material; an entry lives from the first tint of that material until a zero tint.
    /// </summary>
    private static Dictionary<Material, Color> _OriginalColors = new Dictionary<Material, Color>();

    // Depth-first search of the node and its descendants (inactive too) for the first one with the name.
    public static Transform FindNode(this Transform root, string name)
    {
        if (root.name == name)
        {
            return root;
        }

        foreach (Transform child in root)
        {
            Transform found = FindNode(child, name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// The root's own component comes first, then the children depth-first, so the first match in
    /// tree order wins.
    /// </summary>
    public static T FindComponent<T>(Transform root) where T : Component
    {
        T component = root.GetComponent<T>();
        if (component != null)
        {
            return component;
        }

        foreach (Transform child in root)
        {
            component = FindComponent<T>(child);
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }

    public static void EnableColliders(Transform root, bool enabled)
    {
        // The true argument also reaches colliders on inactive children.
        foreach (Collider collider in root.gameObject.GetComponentsInChildren<Collider>(true))
        {
            collider.enabled = enabled;
        }
    }

    public static void EnableRenderes(Transform root, bool enabled)
    {
        foreach (Renderer renderer in root.gameObject.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = enabled;
        }
    }

    public static void SetActiveRecursively(GameObject root, bool active)
    {
        SetActiveRecursively(root.transform, active);
    }

    public static void SetActiveRecursively(Transform root, bool active)
    {
        // Each child's own active flag is set too, not only the root's, so all flags in the tree
        // match afterwards.
        root.gameObject.SetActive(active);
        foreach (Transform child in root)
        {
            SetActiveRecursively(child, active);
        }
    }

    public static void SetLayer(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        foreach (Transform child in root)
        {
            SetLayer(child, layer);
        }
    }

    public static void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
    }

    public static T[] SubArray<T>(T[] array, int index, int length)
    {
        // Throws when index + length runs past the end of the array.
        T[] result = new T[length];
        System.Array.Copy(array, index, result, 0, length);
        return result;
    }

    public static GameObject CreateEffect(this Transform parent, string prefabPath)
    {
        return CreateEffect(parent, Resources.Load(prefabPath));
    }

    // The effect starts at the parent's pose and follows it.
    public static GameObject CreateEffect(this Transform parent, Object prefab)
    {
        // The effect is made at the parent's pose and then parented, so it moves with the parent
        // from then on.
        GameObject effect = (GameObject)Object.Instantiate(prefab, parent.position, parent.rotation);
        effect.transform.parent = parent;
        return effect;
    }

    // Puts the ragdoll's nodes where the same-named nodes of the model are and gives its bodies the model's velocity.
    public static void CopyTransformsRecurse(Transform source, Transform target, Vector3 velocity)
    {
        target.position = source.position;
        target.rotation = source.rotation;
        if (target.rigidbody != null)
        {
            target.rigidbody.velocity = velocity;
        }

        foreach (Transform child in target)
        {
            // Each target child is matched by name anywhere under the source, taking the first in
            // depth-first order rather than only direct children; target children with no match
            // keep their pose.
            Transform sourceChild = FindNode(source, child.name);
            if (sourceChild != null)
            {
                CopyTransformsRecurse(sourceChild, child, velocity);
            }
        }
    }

    public static void ClearMemory()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public static System.DateTime StringToDateTime(string value)
    {
        // Dates round-trip as their tick count in decimal; the DateTime's Kind is not kept.
        return new System.DateTime(long.Parse(value));
    }

    public static string DateTimeToString(System.DateTime value)
    {
        return value.Ticks.ToString();
    }

    // Adds the colour (in percent per channel) to every material of the object; zero gives the materials their colours back.
    public static void AffectColor(this GameObject go, float r, float g, float b)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material material in renderer.materials)
            {
                Color original;
                if (!_OriginalColors.TryGetValue(material, out original))
                {
                    original = material.color;
                    _OriginalColors[material] = original;
                }

                // The tint is added to the first-seen colour, not the current one, so calls do not
                // stack: 50 red on (0.2, 0.2, 0.2) gives (0.7, 0.2, 0.2), and a later 20 red gives
                // (0.4, 0.2, 0.2).
                material.color = original + new Color(r, g, b, 0f) / 100f;
                // A zero tint writes the original back and forgets it, so the next tint reads the
                // colour afresh.
                if (r == 0f && g == 0f && b == 0f)
                {
                    _OriginalColors.Remove(material);
                }
            }
        }
    }

    // Gives every renderer of the object the material; null gives them their own materials back.
    public static void SetMaterial(this GameObject go, Material material)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            Material[] original;
            if (!_OriginalMaterials.TryGetValue(renderer, out original))
            {
                // The first call stores the renderer's current materials; later calls replace from
                // that saved list, so swaps never stack.
                original = renderer.materials;
                _OriginalMaterials[renderer] = original;
            }

            // null restores the saved materials and forgets them; a renderer never swapped is just
            // reset to its own materials.
            if (material == null)
            {
                renderer.materials = original;
                _OriginalMaterials.Remove(renderer);
                continue;
            }

            // Every slot gets the same material, keeping the renderer's slot count, e.g. three
            // slots get three references to it.
            Material[] replaced = new Material[original.Length];
            for (int i = 0; i < replaced.Length; i++)
            {
                replaced[i] = material;
            }
            renderer.materials = replaced;
        }
    }
}
