/*
 * DoActionIfSocialPlatform runs its configured actions once, when the current platform is in its
 * list. Update waits each frame until SN reports it is initialized. If SN.PlatformType is in
 * platforms, it applies every action in list order. Either way it then removes this component, so
 * no action runs a second time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SNLibrary {
  [AddComponentMenu("SocialNetwork/DoActionIfSocialPlatform")]
  public class DoActionIfSocialPlatform : MonoBehaviour {
    public List<PlatformType> platforms = new();
    public List<DoAction> actions = new List<DoAction>();

    private void Update() {
      if (!SN.Initialized) {
        return;
      }

      var platform = SN.PlatformType;
      var platformIndex = platforms.IndexOf(platform);

      if (platformIndex >= 0) {
        foreach (var item in actions) {
          switch (item.type) {
            case DoActionType.Destroy:
              // A null object1 means the action targets this component's own GameObject.
              if (item.object1 == null) {
                Destroy(gameObject);
              }
              else {
                Destroy(item.object1);
              }

              break;

            case DoActionType.Disable:
              EnableObject(item.object1, false);
              break;

            case DoActionType.Enable:
              EnableObject(item.object1, true);
              break;

            case DoActionType.EnableDisable:
              EnableObject(item.object1, true);
              EnableObject(item.object2, false);
              break;
          }
        }
      }

      // Reached whether or not the platform matched, so the check happens only on the first
      // initialized frame.
      DestroyImmediate(this);
    }

    /// <summary>
    /// Objects that are neither MonoBehaviour nor GameObject are ignored.
    /// </summary>
    private void EnableObject(Object obj, bool enable) {
      if (obj == null) {
        gameObject.SetActive(enable);
      }
      else if (obj is MonoBehaviour) {
        (obj as MonoBehaviour).enabled = enable;
      }
      else if (obj is GameObject) {
        (obj as GameObject).SetActive(enable);
      }
    }

    [System.Serializable]
    public class DoAction {
      public DoActionType type = DoActionType.Destroy;
      public MonoBehaviour behaviour;
      public Object object1;
      public Object object2;
    }

    [System.Serializable]
    public enum DoActionType {
      Destroy,
      Enable,
      Disable,
      EnableDisable,
    }
  }
}
