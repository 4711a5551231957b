/*
 * Looks up objects in a loaded scene either by component type or by a slash-separated name path.
 * GetGameObjectPath builds a path in the same form from an object. Searches go root by root, in
 * the order GetRootGameObjects returns them, and stop at the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework.States
{
    public class SceneHelper
    {
        /// <summary>
        /// Returns the GameObject of the first matching component, searching each root's hierarchy,
        /// inactive objects included by default.
        /// </summary>
        public static GameObject FindComponentInScene(Scene scene, Type componentType, bool includeInactive = true)
        {
            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            foreach (var rootGameObject in rootGameObjects)
            {
                var component = rootGameObject.GetComponentInChildren(componentType, includeInactive);
                if (component != null)
                {
                    return component.gameObject;
                }
            }

            return null;
        }

        public static GameObject FindGameObjectInCurrentScene(string path)
        {
            Scene currentScene = SceneManager.GetActiveScene();
            return FindObjectInScene(currentScene, path);
        }

        public static GameObject FindObjectInScene(Scene scene, string path)
        {
            // The first segment must name a root object; for example, "UI/Panel/Button" matches a
            // root UI, its child Panel and that child's child Button.
            List<string> pathList = path.Split('/').ToList();

            if (pathList.Count == 0)
                throw new Exception("Path is empty");

            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            foreach (var rootGameObject in rootGameObjects)
            {
                GameObject foundGameObject = RecursiveFindChildObject(rootGameObject, pathList, 0);
                if (foundGameObject != null)
                    return foundGameObject;
            }

            return null;
        }

        /// <summary>
        /// Depth-first: on the last index a name match is the result; otherwise every child is
        /// tried in order, so if same-named siblings exist, a later one is still searched when an
        /// earlier one has no match.
        /// </summary>
        private static GameObject RecursiveFindChildObject(GameObject obj, List<string> path, int pathElementIndex)
        {
            if (obj.name == path[pathElementIndex])
            {
                if (pathElementIndex == path.Count - 1)
                    return obj;

                for (int i = 0; i < obj.transform.childCount; i++)
                {
                    var child = obj.transform.GetChild(i).gameObject;
                    var result = RecursiveFindChildObject(child, path, pathElementIndex + 1);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// For example, "Assets/Scenes/Level1.unity" gives "Level1"; the cut is at the first dot,
        /// so "Map.v2.unity" gives "Map".
        /// </summary>
        public static string ExtractSceneName(string scenePath)
        {
            int lastSlashIndex = scenePath.LastIndexOf("/");
            string mapName = scenePath;
            if (lastSlashIndex != -1)
            {
                mapName = scenePath.Substring(lastSlashIndex + 1, scenePath.Length - lastSlashIndex - 1);
            }

            int extensionIndex = mapName.IndexOf(".");
            if (extensionIndex != -1)
            {
                return mapName.Substring(0, extensionIndex);
            }

            return mapName;
        }

        /// <summary>
        /// Walks up to the root, prefixing each parent's name, so the result reads like
        /// "Root/Child/Leaf".
        /// </summary>
        public static string GetGameObjectPath(GameObject go)
        {
            string objectPath = go.name;
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
                objectPath = go.name + '/' + objectPath;
            }

            return objectPath;
        }
    }
}
