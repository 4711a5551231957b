/*
 * Recycles AudioSourceEx objects through a queue. GetAudioSourceEx dequeues one, or creates one
 * with the next static id when the queue is empty, then resets, reparents and activates it.
 * DisposeAudioSourceEx clears the clip, parents the source under the pool and deactivates it
 * before queuing, so parentage marks a pooled source.
 */
using UnityEngine;
using System.Collections.Generic;
using Framework.Utils;

namespace Framework.Audio
{
	public class AudioSourcesPool : Singleton<AudioSourcesPool>
	{
		private static int uniqueId = 0;
		internal AudioPlayer _player;
		private Queue<AudioSourceEx> _list = new Queue<AudioSourceEx>(4);

		public AudioSourceEx GetAudioSourceEx(Transform parent)
		{
			AudioSourceEx audioSourceEx = null;
			if (_list.Count == 0)
			{
				audioSourceEx = AudioSourceEx.Create();
				audioSourceEx.Id = uniqueId++;
			}
			else
			{
				audioSourceEx = _list.Dequeue();
			}

			audioSourceEx.InternalReset();
			audioSourceEx.transform.SetParent(parent);
			audioSourceEx.gameObject.SetActive(true);

			return audioSourceEx;
		}

		public void DisposeAudioSourceEx(AudioSourceEx source)
		{
			source.Clip = null;
			source.transform.parent = transform;
			source.gameObject.SetActive(false);
			_list.Enqueue(source);
		}

	}
}
