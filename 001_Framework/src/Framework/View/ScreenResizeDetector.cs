/*
 * Polls the screen size every detectInterval seconds and invokes screenResized when the width or
 * height differs from the last values seen.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace Framework.View
{
	public class ScreenResizeDetector : MonoBehaviour
	{

		public UnityEvent screenResized = new UnityEvent();

		public float detectInterval = 0.5f;

		int _lastScreenWidth;
		int _lastScreenHeight;
		WaitForSeconds _waitYield;

		void Awake()
		{
			_lastScreenWidth = Screen.width;
			_lastScreenHeight = Screen.height;
			// The wait object is built once here, so changing detectInterval after Awake has no
			// effect.
			_waitYield = new WaitForSeconds(detectInterval);
			StartCoroutine(CheckCoroutine());
		}

		IEnumerator CheckCoroutine() {
			while(true)
			{
				if (Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
				{
					_lastScreenWidth = Screen.width;
					_lastScreenHeight = Screen.height;
					screenResized.Invoke();
				}
				yield return _waitYield;
			}
		}

	}
}
