// A plain stand-in for the Unity engine's UI and events, holding only what the game's scripts and
// the start call. Nothing is drawn; the start prints the texts and presses the buttons.
using System.Collections.Generic;

namespace UnityEngine.Events {

	public delegate void UnityAction ();

	public class UnityEvent {

		private List<UnityAction> listeners = new List<UnityAction> ();

		public void AddListener(UnityAction call){
			listeners.Add (call);
		}

		public void Invoke(){
			foreach (var call in listeners.ToArray ()) {
				call ();
			}
		}
	}
}

namespace UnityEngine.UI {

	public class Text : Component {

		public string text;
	}

	public class Button : Component {

		public Events.UnityEvent onClick { get; } = new Events.UnityEvent ();
	}
}
