// Stand-in for the Unity engine: animation curves (keyframes joined by straight lines).
using System;

namespace UnityEngine {
	public struct Keyframe {
		float _time, _value;

		public Keyframe(float time, float value) {
			_time = time;
			_value = value;
		}

		public float time { get { return _time; } set { _time = value; } }
		public float value { get { return _value; } set { _value = value; } }
	}

	public class AnimationCurve {
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		// A copy of the keys, sorted by time.
		public Keyframe[] keys {
			get { return (Keyframe[])_keys.Clone(); }
			set {
				_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		// Linear between the keys around time; the first or last key's value outside them; 0 with no keys.
		public float Evaluate(float time) {
			if (_keys.Length == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			for (int i = 1; i < _keys.Length; i++) {
				Keyframe a = _keys[i - 1], b = _keys[i];
				if (time <= b.time) {
					float span = b.time - a.time;
					return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
				}
			}
			return _keys[_keys.Length - 1].value;
		}
	}
}
