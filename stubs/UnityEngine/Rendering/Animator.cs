// Stand-in for the Unity engine: Animator records triggers and sends the animation events that the start says each trigger fires.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        struct AnimEvent
        {
            public string trigger, message;
            public float delay;
        }

        // Set up by the start (copied with the object); the pending ones are runtime state.
        List<AnimEvent> _events = new List<AnimEvent>();
        [NonSerialized] readonly List<KeyValuePair<float, string>> _pending = new List<KeyValuePair<float, string>>();

        // Stand-in only: every trigger set so far, in order.
        public readonly List<string> Triggers = new List<string>();

        // Stand-in only: after SetTrigger(trigger), `message` is sent to every component of this object `delay` seconds of game time later, as a clip's animation event would be.
        public void AddEvent(string trigger, string message, float delay)
        {
            _events.Add(new AnimEvent { trigger = trigger, message = message, delay = delay });
        }

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
            if (!isActiveAndEnabled) return;
            foreach (var e in _events)
                if (e.trigger == name) _pending.Add(new KeyValuePair<float, string>(Time.time + e.delay, e.message));
        }

        // Runs only while the animator is enabled on an active object, as Unity's animation does.
        void Update()
        {
            for (int i = 0; i < _pending.Count; i++)
            {
                if (_pending[i].Key > Time.time) continue;
                string message = _pending[i].Value;
                _pending.RemoveAt(i--);
                bool received = false;
                foreach (var c in gameObject.GetComponents<Component>())
                    received |= Engine.Send(c, message, null);
                if (!received) Debug.LogError("AnimationEvent '" + message + "' has no receiver! Are you missing a component?");
                if (!isActiveAndEnabled) return;
            }
        }
    }
}
