/*
 * Displays one creative as three stacked images over a darkened screen. The constructor loads the
 * frame, base and close textures from the file store and reports Failed at once if any is missing
 * or unusable. Start lays the images out, scaling the frame up to fill most of the screen and
 * giving the others the same scale, then runs DrawLoop as a coroutine. DrawLoop fades in, routes
 * clicks and the back key to Finish, draws each frame after rendering, and fades out after Finish
 * until it stops. Finish frees textures and calls the result callback once.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class TextureWrapper {
		public bool valid { get; set;}
		public Texture2D texture { get; set;}
		public int width {
			get {
				return texture.width;
			}
		}

		public int height {
			get {
				return texture.height;
			}
		}
	}

	/// <summary>
	/// Turns image bytes into a TextureWrapper; the wrapper stays invalid when the bytes don't load
	/// or the image is 8 pixels or fewer on a side.
	/// </summary>
	internal class TextureCreator : ITextureCreator {
		private ILog m_Log;

		public TextureCreator(ILog log) {
			m_Log = log;
		}

		public TextureWrapper Create(byte[] bytes) {

			var result = new TextureWrapper();
			try {
				var texture = new Texture2D(1, 1);
				if (texture.LoadImage(bytes)) {
					if (texture.width > 8 && texture.height > 8) {
						m_Log.LogDebug(String.Format("Created texture with height {0} and width {1}", texture.height, texture.width));
						result.texture = texture;
						result.valid = true;
					} else {
						m_Log.LogError("Failed to create texture from bytes");
					}
				}
			}
			catch (System.Exception e) {
				m_Log.LogError("Exception while creating texture: " + e.StackTrace);
			}

			return result;
		}
	}

	internal class CreativeDisplayer {
		private readonly CreativeDescription m_Creative;
		private readonly Action<ShowResult> m_ResultCallback;

		private bool m_Finished;
		private float m_StartTime;

		private readonly ILog m_Log;

		private readonly Dictionary<CreativeDescription.ImageType, TextureWrapper> m_Textures = new Dictionary<CreativeDescription.ImageType, TextureWrapper>();

		private readonly List<Widget> m_Widgets = new List<Widget>();

		public CreativeDisplayer(CreativeDescription creative, IFileStore fileStore, ITextureCreator textureCreator, Action<ShowResult> resultCallback, ILog log) {

			m_Log = log;

			// Every failure path sets m_Finished and reports Failed, so Start later does nothing;
			// m_Creative is set only on success.
			if (creative == null) {
				m_Finished = true;
				m_Log.LogError("No creative matches the current form factor and orientation");
				resultCallback(ShowResult.Failed);
				return;
			}

			try {
				m_Textures.Add(CreativeDescription.ImageType.Base, textureCreator.Create(fileStore.GetItem(creative.baseImage.url)));
				m_Textures.Add(CreativeDescription.ImageType.Frame, textureCreator.Create(fileStore.GetItem(creative.frameImage.url)));
				m_Textures.Add(CreativeDescription.ImageType.Close, textureCreator.Create(fileStore.GetItem(creative.closeImage.url)));

			} catch (KeyNotFoundException knfe) {
				m_Finished = true;
				m_Log.LogError("KeyNotFoundException in FileStore: " + knfe.StackTrace);
				resultCallback(ShowResult.Failed);
				return;

			} catch (System.IO.FileNotFoundException fnfe) {
				m_Finished = true;
				m_Log.LogError("FileNotFoundException in FileStore: " + fnfe.StackTrace);
				resultCallback(ShowResult.Failed);
				return;
			}

			// All three textures must be valid; the first invalid one ends display.
			foreach(var texture in m_Textures) {
				if (!texture.Value.valid) {
					m_Finished = true;
					m_Log.LogError("TextureWrapper bytes are invalid for: " + creative.getUrlFor(texture.Key));
					resultCallback(ShowResult.Failed);
					return;
				}
			}

			m_Creative = creative;
			m_ResultCallback = resultCallback;
		}
		
		// Used for testing purposes
		static private Vector2 s_FakeInputEventForTestingPurposes = new Vector2(0, 0);
		
		public void Start() {
			if (m_Finished) {
				return;
			}

			// order is important in this list
			
			var frameWidget = new Widget(m_Creative.frameImage, m_Textures[CreativeDescription.ImageType.Frame], 1, null);
			// Only the frame is scaled to the screen; base and close reuse its scale so offsets
			// and sizes stay aligned with it.
			frameWidget.DoubleSizeUntilBigEnough();
			var scale = frameWidget.scale;
			
			// List order is draw order: frame first, close last on top; clicks are tested in
			// reverse so the close image wins over the base.
			m_Widgets.Add(frameWidget);
			m_Widgets.Add(new Widget(m_Creative.baseImage, m_Textures[CreativeDescription.ImageType.Base], 
			                         scale, () => {
				Finish(ShowResult.Clicked);
			}));
			m_Widgets.Add(new Widget(m_Creative.closeImage, m_Textures[CreativeDescription.ImageType.Close], 
			                         scale, () => {
				Finish(ShowResult.Closed);
			}));

			// Real time, as the draw loop reads it: game time stops while the game is paused.
			m_StartTime = Time.realtimeSinceStartup;
			
			CoroutineManager.StartCoroutine(DrawLoop());
		}

		/// <summary>
		/// Restarting m_StartTime here makes DrawLoop's progress run from 0 again, which it turns
		/// into a fade-out.
		/// </summary>
		private void Finish(ShowResult showResult) {
			foreach (var texture in m_Textures.Values) {
				Object.Destroy(texture.texture);
			}
			m_Textures.Clear ();
			m_Widgets.Clear ();
			m_Finished = true;
			m_StartTime = Time.realtimeSinceStartup;
			m_ResultCallback(showResult);
		}

		IEnumerator DrawLoop() {
			// Create a 1x1 black texture
			var blacktexture = new Texture2D(1, 1);
			blacktexture.SetPixel(0, 0, new Color(0f, 0f, 0f, 1f));
			var wait = new WaitForEndOfFrame();
			// Even when the game is paused we need to keep checking for click/back events.
			object normalwait = null;

			while (true) {
				yield return normalwait;

				// Progress reaches 1 after a third of a second: 0.1 s in gives 0.3.
				var progress = (Time.realtimeSinceStartup - m_StartTime) * 3f;
				
				if (progress > 1) {
					progress = 1;
				}

				if (m_Finished) {
					// After Finish the fade runs backwards, e.g. 0.1 s later gives 1 - 0.3 = 0.7;
					// the loop ends when it is near 0. Widgets were already cleared, so only the
					// background fades.
					progress = 1 - progress;
					if (Math.Abs(progress) < 0.001f) {
						Object.Destroy(blacktexture);
						yield break;
					}
				}
				
				Vector2 clickPos;

				// A copy is reversed so the list itself keeps its draw order; the frame has no
				// callback and never takes a click.
				if (GetClickEvent(out clickPos)) {
					var newWidgets = new List<Widget>(m_Widgets);
					newWidgets.Reverse();
					foreach (Widget widget in newWidgets) {
						if (widget.HandleClick(clickPos)) {
							break;
						}
					}
				}

				// Back button, until the ad has finished
				if (!m_Finished && GetBackButtonEvent()) {
					Finish(ShowResult.Closed);
				}

				// Wait to draw
				yield return wait;
								
				GL.PushMatrix ();
				GL.LoadPixelMatrix ();
				
				// The background is at most half opaque.
				var color = new Color(0f, 0f, 0f, progress*0.5f);

				// Draw the background
				Graphics.DrawTexture (new Rect(0, 0, Screen.width, Screen.height), blacktexture, new Rect (0, 0, 1, 1), 0, 0, 0, 0, color);

				// Draw rest of the things
				foreach (Widget widget in m_Widgets)
					widget.Draw (progress);
				
				GL.PopMatrix ();
			}
		}

		// Handles back button for now
		private bool GetBackButtonEvent() {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				return true;
			}
			
			return false;
		}

		// Handles clicks, and fakes input for testing purposes.
		private bool GetClickEvent(out Vector2 clickPos) {
			if (Input.GetMouseButtonDown(0)) {
				clickPos = Input.mousePosition;
				return true;
			}

			// A fake click is used once when its x is positive, then reset to zero.
			if (s_FakeInputEventForTestingPurposes.x > 0) {
				clickPos = s_FakeInputEventForTestingPurposes;
				s_FakeInputEventForTestingPurposes = new Vector2();
				return true;
			}
			
			clickPos = new Vector2();
			return false;
		}

		internal class Widget {
			public Widget(ImageDescription imageDescription, TextureWrapper texture, int scale, System.Action clickCallback) {
				m_ImageDescription = imageDescription;
				m_ClickCallback = clickCallback;
				m_Texture = texture;
				this.scale = scale;
				m_Rect = CalculateRect();
			}

			public int scale { get; private set; }

			/// <summary>
			/// Example: on 800x600 a 100x50 texture at scale 1 with no offset gives a centre of
			/// (350, 325) and a Rect of (350, 275, 100, 50), i.e. centred on screen. Offset y is
			/// negated before scaling.
			/// </summary>
			private Rect CalculateRect() {
				var screenCenter = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);

				var width = m_Texture.width * scale;
				var height = m_Texture.height * scale;

				var scaledOffset = new Vector2(m_ImageDescription.offsetX, -m_ImageDescription.offsetY) * scale;
				var widgetCenter = screenCenter - new Vector2(width / 2.0f, -height / 2.0f) + scaledOffset;
				return new Rect(widgetCenter.x, Screen.height - widgetCenter.y, width, height);
			}

			/// <summary>
			/// True only when the doubled rect still fits inside a 10% margin on every side. For
			/// 800x600 the margins are 80 and 60.
			/// </summary>
			private bool IsRectTooSmallForScreen(Rect rect) {
				var doubled = DoubleSize(rect);
				var xmargin = 0.1f * Screen.width;
				var ymargin = 0.1f * Screen.height;
				if (doubled.x + doubled.width > Screen.width - xmargin) {
					return false;
				}

				if (doubled.x < xmargin) {
					return false;
				}
				
				if (doubled.y + doubled.height > Screen.height - ymargin) {
					return false;
				}
				
				if (doubled.y < ymargin) {
					return false;
				}
				
				return true;
			}

			/// <summary>
			/// The Rect is flipped vertically before drawing by moving y to the bottom edge and
			/// making height negative.
			/// </summary>
			public void Draw(float transparency) {
				var drawRect = m_Rect;
				drawRect.y += drawRect.height; 
				drawRect.height *= -1;
				var color = new Color(0.5f, 0.5f, 0.5f, transparency);
				Graphics.DrawTexture (drawRect, m_Texture.texture, new Rect (0, 0, 1, 1), 0, 0, 0, 0, color);
			}
			
			/// <summary>
			/// Continuing the 800x600 example: (350, 275, 100, 50) doubles to scale 2 and then to
			/// scale 4 at (200, 200, 400, 200); a further double would be 800 wide, past 720, so it
			/// stops.
			/// </summary>
			public void DoubleSizeUntilBigEnough() {
				while (IsRectTooSmallForScreen(m_Rect)) {
					scale = scale * 2;
					m_Rect = Widget.DoubleSize(m_Rect);
				}
			}

			/// <summary>
			/// Doubles about the centre: (350, 275, 100, 50) becomes (300, 250, 200, 100).
			/// </summary>
			static private Rect DoubleSize(Rect rect) {
				var original = rect;
				rect.width *= 2;
				rect.height *= 2;
				rect.x -= original.width/2;
				rect.y -= original.height/2;
				return rect;
			}

			/// <summary>
			/// Returns true only when a callback ran, so the caller stops offering the click to
			/// widgets beneath.
			/// </summary>
			public bool HandleClick(Vector3 position) {
				if (m_ClickCallback == null) {
					return false;
				}
				
				if (RectContains(position)) {
					m_ClickCallback();
					return true;
				}
				
				return false;
			}

			private bool RectContains(Vector3 position)
			{	
				if (position.x < m_Rect.xMin) {
					return false;
				}

				if (position.x > m_Rect.xMax) {
					return false;
				}

				if (position.y < m_Rect.yMin) {
					return false;
				}

				if (position.y > m_Rect.yMax) {
					return false;
				}

				return true;
			}

			private readonly System.Action m_ClickCallback;
			private readonly ImageDescription m_ImageDescription;
			private readonly TextureWrapper m_Texture;
			private Rect m_Rect;
		}
	}
}
