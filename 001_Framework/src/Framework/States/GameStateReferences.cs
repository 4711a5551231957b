/*
 * Serializable references that point game states at their content: a prefab, a scene by path and
 * GUID, an object inside a scene by path, and a script type. Scene object lookups go through
 * SceneHelper and return null when the reference is empty or its scene is not found. A GameObject
 * converts implicitly into a reference to itself in the active scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Framework.Utils;

namespace Framework.States
{
    [Serializable]
    public class PrefabReference
    {
        public GameObject prefab;
    }

    [Serializable]
    public class SceneObjectReference
    {
        public string objectPath;
        public string scenePath;
        public string sceneGuid;

        /// <summary>
        /// Resolves only while its scene is the active scene, while FindGo searches any loaded
        /// scene with a matching path.
        /// </summary>
        public GameObject gameObject
        {
            get
            {
                if (SceneManager.GetActiveScene().path == scenePath)
                {
                    return SceneHelper.FindGameObjectInCurrentScene(objectPath);
                }
                return null;
            }
        }
        public GameObject FindGo()
        {
            if (Empty) return null;
            Scene scene = SceneManager.GetSceneByPath(scenePath);
            if (scene.IsValid())
            {
                return SceneHelper.FindObjectInScene(scene, objectPath);
            }

            return null;
        }
        /// <summary>
        /// True when either path is null or empty, and FindGo then returns null without searching.
        /// </summary>
        public bool Empty
        {
            get
            {
                return string.IsNullOrEmpty(objectPath) || string.IsNullOrEmpty(scenePath);
            }
        }

        /// <summary>
        /// Stores the active scene's path rather than the scene the object belongs to, and leaves
        /// sceneGuid unset.
        /// </summary>
        public static implicit operator SceneObjectReference(GameObject go)
        {
            SceneObjectReference result = new SceneObjectReference();
            Scene scene = SceneManager.GetActiveScene();
            result.scenePath = scene.path;
            result.objectPath = SceneHelper.GetGameObjectPath(go);
            return result;
        }
    }

    [Serializable]
    public class SceneReference
    {
        public string scenePath;
        public string sceneGuid;
    }
    [Serializable]
    public class ScriptReference
    {
        public SerializableSystemType scriptType;
        public string TypeName
        {
            get
            {
                Type systemType = SystemType;
                // An unresolved type shows as the text Empty.
                if (systemType == null) return "Empty";
                return systemType.Name;
            }
        }
        public Type SystemType
        {
            get
            {
                return scriptType.SystemType;
            }
        }
    }
}
