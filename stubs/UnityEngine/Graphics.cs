// Stand-in for the engine's drawing types. There is no renderer: textures keep their size and
// drawing does nothing.
namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Rect {
		public Rect(float x, float y, float width, float height) : this() {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }
		/// <summary>
		/// Unity's Rect also lets xMin, xMax, yMin and yMax be set; here they are read-only.
		/// </summary>
		public float xMin { get { return x; } }
		public float xMax { get { return x + width; } }
		public float yMin { get { return y; } }
		public float yMax { get { return y + height; } }
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class Texture2D : Object {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		public int width { get; private set; }
		public int height { get; private set; }

		/// <summary>
		/// Takes the size from a PNG's header; any other bytes are refused.
		/// </summary>
		public bool LoadImage(byte[] data) {
			// Unity's LoadImage also accepts JPG and loads the pixels; this stub keeps none.
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (data == null || data.Length < 24) {
				return false;
			}
			for (int i = 0; i < signature.Length; i++) {
				if (data[i] != signature[i]) {
					return false;
				}
			}
			width = ReadInt(data, 16);
			height = ReadInt(data, 20);
			return true;
		}

		/// <summary>
		/// Unity changes the pixel, shown after Apply; this stub ignores the call.
		/// </summary>
		public void SetPixel(int x, int y, Color color) {
		}

		private static int ReadInt(byte[] data, int index) {
			return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
		}
	}

	public static class GL {
		public static void PushMatrix() {}
		public static void PopMatrix() {}
		public static void LoadPixelMatrix() {}
	}

	public static class Graphics {
		public static void DrawTexture(Rect screenRect, Texture2D texture, Rect sourceRect, int leftBorder, int rightBorder,
		                               int topBorder, int bottomBorder, Color color) {}
	}
}
