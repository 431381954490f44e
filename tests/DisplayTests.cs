/*
 * Tests CreativeDisplayer: immediate failure on missing or undecodable images, closing on a press
 * of the close image, and how the frame widget grows. Images come from a MemoryStore keyed by
 * their URL, and every show result lands in one shared list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

namespace Advertisements.Tests {
	public class DisplayTests {
		private readonly MemoryStore m_Store = new MemoryStore();
		private readonly List<ShowResult> m_Results = new List<ShowResult>();

		private static ImageDescription Image(string name, int offsetX, int offsetY) {
			return new ImageDescription { url = name, offsetX = offsetX, offsetY = offsetY, scale = 1 };
		}

		/// <summary>
		/// The close image is offset (40, 24) inside the frame; the press test relies on where that
		/// puts it on screen.
		/// </summary>
		private CreativeDisplayer Display() {
			var creative = new CreativeDescription { baseImage = Image("base", 0, 0), frameImage = Image("frame", 0, 0), closeImage = Image("close", 40, 24) };
			return new CreativeDisplayer(creative, m_Store, new TextureCreator(new FakeLog()), m_Results.Add, new FakeLog());
		}

		[Fact]
		public void MissingOrUndecodableImagesFailAtOnce() {
			// With nothing in the store, the constructor reports Failed at once, before Start is
			// called.
			Display();
			Assert.Equal(new[] { ShowResult.Failed }, m_Results);

			foreach (var name in new[] { "base", "frame", "close" }) {
				// Three arbitrary bytes do not decode as an image, so this display fails too.
				m_Store.PutItem(name, new byte[] { 1, 2, 3 });
			}
			Display();
			Assert.Equal(new[] { ShowResult.Failed, ShowResult.Failed }, m_Results);

			// No creative matches the current form factor and orientation.
			new CreativeDisplayer(null, m_Store, new TextureCreator(new FakeLog()), m_Results.Add, new FakeLog());
			Assert.Equal(ShowResult.Failed, m_Results[2]);
		}

		[Fact]
		public void PressOnTheCloseImageCloses() {
			Game.Landscape();
			foreach (var name in new[] { "base", "frame", "close" }) {
				m_Store.PutItem(name, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "images", name + ".png")));
			}
			Display().Start();
			Assert.Empty(m_Results);

			// The frame (100x60) is scaled by 8: the 16x16 close image spans 896 to 1024 across and 488 to 616 up.
			Input.PressMouseButton(new Vector3(1000, 600, 0));
			// Frames are stepped until a result arrives. The Escape then pressed during the
			// fade-out must not add a second result.
			Frames.StepUntil(() => m_Results.Count > 0);
			// Back during the fade-out finishes nothing again.
			Input.PressKey(KeyCode.Escape);
			Frames.Fade();
			Assert.Equal(new[] { ShowResult.Closed }, m_Results);
		}

		[Fact]
		public void FrameDoublesWhileItStaysInsideTheMargin() {
			Game.Landscape();
			var texture = new Texture2D(100, 60);
			var frame = new CreativeDisplayer.Widget(Image("frame", 0, 0), new TextureWrapper { texture = texture, valid = true }, 1, null);
			// On the landscape screen a 100x60 frame doubles from scale 1 to 8. On a screen 500
			// high it stops at 4.
			frame.DoubleSizeUntilBigEnough();
			Assert.Equal(8, frame.scale);

			Screen.height = 500;
			frame = new CreativeDisplayer.Widget(Image("frame", 0, 0), new TextureWrapper { texture = texture, valid = true }, 1, null);
			frame.DoubleSizeUntilBigEnough();
			Assert.Equal(4, frame.scale);
			// Restores the landscape screen size for later tests.
			Game.Landscape();
		}
	}
}
