// A plain stand-in for Unity's UI, not Unity: a text and a button whose onClick the host invokes
// to press it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI {
	public class Text: Component {
		public string text;
	}

	public class Button: Component {
		public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class ButtonClickedEvent {
		private readonly List<Action> listeners = new List<Action>();

		public void AddListener(Action listener) {
			listeners.Add(listener);
		}

		public void Invoke() {
			foreach (Action listener in listeners.ToArray()) {
				listener();
			}
		}
	}
}
