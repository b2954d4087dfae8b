// Stand-in for the Unity engine API: the animator (parameters, the current state and the animation
// events a description gives, no animation curves) and particle systems (play state and settings, no particles).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal float time;

        public bool IsName(string name) { return stateName == name; }

        // Time in the state, in units of the state's length (one second for the stand-in's blank states).
        public float normalizedTime { get { return time; } }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private string stateName = string.Empty;
        private float stateStart;
        private bool playback = true;

        // What the controller's clips do, as a described prefab gives it: the animation event (a
        // message to this object) that the state a trigger, a bool set on or Play starts sends, a
        // frame later.
        [Newtonsoft.Json.JsonProperty]
        private Dictionary<string, string> events = new Dictionary<string, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }

        public void SetTrigger(string name) { parameters[name] = true; SendEvent(name); }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; if (value) SendEvent(name); }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }

        public void Play(string stateName)
        {
            this.stateName = stateName;
            stateStart = Time.time;
            playback = true;
            SendEvent(stateName);
        }

        private void SendEvent(string started)
        {
            string message;
            if (events.TryGetValue(started, out message))
                Engine.Schedule(delegate { if (this != null) gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver); });
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            Play(stateName);
        }

        public void StopPlayback()
        {
            playback = false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = stateName, time = playback ? Time.time - stateStart : 0f };
        }
    }

    // Plays from creation (play on awake) until stopped.
    public class ParticleSystem : Component
    {
        private bool playing = true;
        private Vector3 shapeScale = Vector3.one;
        private bool emissionEnabled = true;

        public float emissionRate { get; set; } = 10f;
        public Color startColor { get; set; } = Color.white;
        public bool isPlaying { get { return playing; } }

        public ShapeModule shape { get { return new ShapeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { SetPlaying(true, withChildren); }
        public void Stop(bool withChildren) { SetPlaying(false, withChildren); }
        public bool IsAlive(bool withChildren) { return playing; }

        private void SetPlaying(bool value, bool withChildren)
        {
            if (!withChildren)
            {
                playing = value;
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                ps.playing = value;
            playing = value;
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public Vector3 scale { get { return system.shapeScale; } set { system.shapeScale = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }
    }
}
