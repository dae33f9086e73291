// Stand-in for Unity's Animator, legacy Animation, AnimationClip and AnimationState: plain; they keep what was
// played, layer weights and layer indices by name; a legacy Animation plays each clip for its length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class AnimationClip : Object
    {
        // Read-only in Unity; the host sets it here.
        public float length { get; set; }
    }

    // Serializable so that Instantiate gives a copy its own states.
    [Serializable]
    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time;
        public float speed = 1f;
        public bool enabled;

        public float length { get { return clip.length; } }
    }

    public class Animator : Behaviour
    {
        // The controller's layers in order, set by the host; GetLayerIndex looks names up here.
        public List<string> layerNames = new List<string>();
        // Every state played, in order, and the current state of each layer (index = layer, null = default state).
        public List<string> Played = new List<string>();
        public List<string> States = new List<string>();

        private readonly List<float> weights = new List<float>();

        public AnimatorUpdateMode updateMode;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Played.Add(stateName);
            if (layer < 0) layer = 0;
            while (States.Count <= layer) States.Add(null);
            States[layer] = stateName;
        }

        public int GetLayerIndex(string layerName)
        {
            return layerNames.IndexOf(layerName);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            while (weights.Count <= layerIndex) weights.Add(weights.Count == 0 ? 1f : 0f);
            weights[layerIndex] = weight;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex < weights.Count ? weights[layerIndex] : layerIndex == 0 ? 1f : 0f;
        }

        // Back to the default states.
        public void Rebind()
        {
            States.Clear();
        }

        // Both end the recorder's playback mode, which this stand-in never enters.
        public void Stop() { }

        public void StopPlayback() { }
    }

    public class Animation : Behaviour
    {
        private static readonly List<Animation> live = new List<Animation>();

        private readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip;
        // Every animation started by Play or CrossFade, in order.
        public List<string> Played = new List<string>();

        public AnimationState this[string name]
        {
            get
            {
                var s = states.Find(x => x.name == name);
                if (s == null && clip != null && clip.name == name)
                {
                    s = new AnimationState { name = name, clip = clip };
                    states.Add(s);
                }
                return s;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(x => x.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip });
        }

        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null)
            {
                Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!\n" +
                    "Please attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            foreach (var other in states)
                if (other != s) { other.enabled = false; other.time = 0; }
            if (!s.enabled) s.time = 0;
            s.enabled = true;
            Played.Add(animation);
            if (!live.Contains(this)) live.Add(this);
            PlayerLoop.Frame -= Advance;
            PlayerLoop.Frame += Advance;
            return true;
        }

        // The fade itself is not modelled: the named animation takes over at once.
        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            Play(animation);
        }

        private static void Advance(float deltaTime)
        {
            live.RemoveAll(a => a == null);
            foreach (var a in live.ToArray())
            {
                if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
                foreach (var s in a.states)
                {
                    if (!s.enabled) continue;
                    s.time += deltaTime * s.speed;
                    if (s.time >= s.length) { s.enabled = false; s.time = 0; }
                }
            }
        }
    }
}
