/*
 * Declares the step that turns raw bytes into a TextureWrapper.
 */
namespace UnityEngine.Advertisements {
	internal interface ITextureCreator {
		TextureWrapper Create(byte[] bytes);
	}
}
