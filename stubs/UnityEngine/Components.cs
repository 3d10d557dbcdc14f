// A plain stand-in for the Unity engine: renderers and sound, holding only what the game's scripts
// and the start call. Nothing is drawn or played; the start prints the sprites.

namespace UnityEngine {

	public class Renderer : Component {

		public bool enabled = true;
	}

	public class SpriteRenderer : Renderer {

		public Vector2 size = new Vector2 (1, 1);
		public Color color;
	}

	public class LineRenderer : Renderer {

		private Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position){
			positions [index] = position;
		}
	}

	public class AudioSource : Component {

		public float volume = 1;
	}
}
