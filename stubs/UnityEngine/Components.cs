// Stand-in for the Unity engine's components: Animator (keeps its parameters and the state last
// played; a blank controller starts in its "Idle" state and stands in for the show/hide
// animations of the scene's panels), AudioSource (plays for the clip's length), Renderer,
// SpriteRenderer, ParticleSystem and CanvasGroup.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<int, object> _parameters = new Dictionary<int, object>();
        int _state = StringToHash("Idle");

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>
        /// A stable hash of a state or parameter name.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetTrigger(string name) { _parameters[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { _parameters[StringToHash(name)] = false; }
        /// <summary>
        /// The panels' controllers show on the bool "show" (or "on") and hide when it is cleared:
        /// the blank controller goes at once to the state the show animation ends in ("Idle") or
        /// the hide animation ends in ("Finish", or "Off" for the sliding panels).
        /// </summary>
        public void SetBool(string name, bool value)
        {
            _parameters[StringToHash(name)] = value;
            if (name == "show") _state = StringToHash(value ? "Idle" : "Finish");
            if (name == "on") _state = StringToHash(value ? "Idle" : "Off");
        }
        public void SetInteger(string name, int value) { _parameters[StringToHash(name)] = value; }
        public bool GetBool(string name)
        {
            object value;
            return _parameters.TryGetValue(StringToHash(name), out value) && value is bool && (bool)value;
        }

        public void Play(string stateName) { Play(StringToHash(stateName)); }
        public void Play(int stateNameHash) { _state = stateNameHash; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_state);
        }

        internal override Component CloneComponent()
        {
            Animator copy = (Animator)base.CloneComponent();
            copy._parameters = new Dictionary<int, object>(_parameters);
            return copy;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int _hash;

        internal AnimatorStateInfo(int hash) { _hash = hash; }

        public bool IsName(string name) { return Animator.StringToHash(name) == _hash; }
    }

    public class AudioSource : Behaviour
    {
        bool _playing;
        bool _paused;
        float _startTime;
        int _startFrame;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public float dopplerLevel { get; set; } = 1f;

        /// <summary>
        /// True from Play until the clip's length has passed (a looping source until Stop); a
        /// blank clip plays through the frame it was started in.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || clip == null || Time.frameCount < _startFrame) return false;
                if (loop || Time.frameCount == _startFrame) return true;
                return Time.time - _startTime < clip.length;
            }
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.time;
            _startFrame = Time.frameCount;
        }

        public void Stop() { _playing = false; _paused = false; }
        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }
    }

    public class Renderer : Component
    {
        Material _material;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// The renderer's own copy of its material, as the engine makes on first access.
        /// </summary>
        public Material material
        {
            get { return _material ?? (_material = new Material { name = name + " (Instance)" }); }
            set { _material = value; }
        }

        internal override Component CloneComponent()
        {
            Renderer copy = (Renderer)base.CloneComponent();
            copy._material = _material == null ? null : _material.Copy();
            return copy;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// There is no renderer: a particle system only keeps whether it plays.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPaused = true; isPlaying = false; }
        public void Stop() { isPlaying = false; isPaused = false; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
}
