// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and AnimationClip (no Unity here): parameters are kept; no clips play.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;

        public int fullPathHash { get { return hash; } }
        public float normalizedTime { get { return time; } }
        // No clip plays here, so every state lasts no time.
        public float length { get { return 0f; } }

        public bool IsName(string name) { return hash != 0 && Animator.StringToHash(name) == hash; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get { return 0f; } }
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        // Unity hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            return (int)Png.Crc(System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty));
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // An animator is initialised once it has a controller to run.
        public bool isInitialized { get { return runtimeAnimatorController != null; } }

        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }

        public float GetFloat(string name)
        {
            object value;
            return parameters.TryGetValue(name, out value) && value is float ? (float)value : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            states.TryGetValue(layerIndex, out info);
            return info;
        }

        // There are no transitions here: nothing is ever next.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            states[layer] = new AnimatorStateInfo { hash = stateNameHash, time = normalizedTime };
        }

        public void CrossFadeInFixedTime(int stateNameHash, float transitionDuration)
        {
            states[0] = new AnimatorStateInfo { hash = stateNameHash, time = 0f };
        }
    }
}
