// Stand-in for Unity's UnityEngine.Animator: it keeps its parameters, speed and the state last played; there are no
// clips, so nothing moves and no animation events are sent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private string state = "";

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && value is bool b && b;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object value) && value is float f ? f : 0f;
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public struct AnimatorStateInfo
    {
        private readonly string name;
        internal AnimatorStateInfo(string name) { this.name = name; }
        public bool IsName(string name) => this.name == name;
    }
}
