namespace Framework.Input
{
	using UnityEngine;
	public class AutoReplaceButtonClickToDown:MonoBehaviour {
		public bool onlyInWebGLBuild=true;

		void Start () {
			if (onlyInWebGLBuild) {
				#if !UNITY_WEBGL
				return;
				#endif
			}
			gameObject.AddComponent<ReplaceButtonClickToDown> ();
		}
	}
}
