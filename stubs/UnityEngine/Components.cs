// Stand-in for the Unity engine's renderers, audio, canvas group, camera and animator, not Unity
// itself: plain state with the members the game's scripts call; nothing is drawn or heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
        public Material sharedMaterial { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public Sprite sprite { get; set; }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values = new Dictionary<string, float>(block.values);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block.values = new Dictionary<string, float>(properties.values);
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, float> values = new Dictionary<string, float>();

        public void AddFloat(string name, float value)
        {
            values[name] = value;
        }

        public float GetFloat(string name)
        {
            values.TryGetValue(name, out var value);
            return value;
        }
    }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
    }

    public class Camera : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying never turns false again here, while Unity clears it once a non-looping clip
        /// finishes.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            Debug.Log(string.Format("{0} plays {1} (loop {2})", name, clip ? clip.name : "nothing", loop));
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// Bools and triggers as plain state. A trigger that the host gave a state enters it; the
    /// state updates its behaviours each frame and exits after its length.
    /// </summary>
    public class Animator : Behaviour
    {
        class State
        {
            public string Trigger;
            public float Length;
            public StateMachineBehaviour[] Behaviours;
        }

        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly List<string> triggers = new List<string>();
        readonly List<State> states = new List<State>();
        State current;
        float elapsed;

        public void AddState(string trigger, float length, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State { Trigger = trigger, Length = length, Behaviours = behaviours });
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bools.TryGetValue(name, out var value);
            return value;
        }

        /// <summary>
        /// Unlike Unity, where a set trigger waits for the animator's next update to take a
        /// transition, this enters the matching state at once and calls OnStateEnter before it
        /// returns; the name also stays in triggers for ToString and is never consumed.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            var state = states.FirstOrDefault(x => x.Trigger == name);
            if (state != null)
            {
                current = state;
                elapsed = 0;
                foreach (var b in state.Behaviours)
                {
                    b.OnStateEnter(this, new AnimatorStateInfo(), 0);
                }
            }
        }

        void Update()
        {
            if (current == null)
            {
                return;
            }
            var state = current;
            elapsed += Time.deltaTime;
            var info = new AnimatorStateInfo { normalizedTime = elapsed / state.Length };
            foreach (var b in state.Behaviours)
            {
                b.OnStateUpdate(this, info, 0);
            }
            if (info.normalizedTime >= 1 && current == state)
            {
                current = null;
                foreach (var b in state.Behaviours)
                {
                    b.OnStateExit(this, info, 0);
                }
            }
        }

        public override string ToString()
        {
            return string.Join(" ", bools.Select(x => x.Key + "=" + x.Value).Concat(triggers.Select(x => x + "!")));
        }
    }
}
