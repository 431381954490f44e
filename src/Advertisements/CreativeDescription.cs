using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class CreativeDescription {
		public CreativeDescription() {
			baseImage = new ImageDescription();
			closeImage = new ImageDescription();
			frameImage = new ImageDescription();
		}

		/// <summary>
		/// The server field "display_class" is mapped to formFactor.
		/// </summary>
		public CreativeDescription(JSON json) {
			orientation = json.GetEnum<ScreenOrientation>("orientation");
			formFactor = json.GetEnum<FormFactor>("display_class");
			baseImage = new ImageDescription(json.GetJSON("base"));
			closeImage = new ImageDescription(json.GetJSON("close"));
			frameImage = new ImageDescription(json.GetJSON("frame"));
		}

		public ScreenOrientation orientation { get; set; }
		public FormFactor formFactor { get; set; }

		public ImageDescription baseImage { get; set; }
		public ImageDescription frameImage { get; set; }
		public ImageDescription closeImage { get; set; }

		/// <summary>
		/// Return a list of URLs that are required for this creative
		/// </summary>
		public IEnumerable<string> requiredUrls
		{
			get
			{
				yield return baseImage.url;
				yield return frameImage.url;
				yield return closeImage.url;
			}
		}

		internal enum ImageType
		{
			Base,
			Close,
			Frame
		}

		/// <summary>
		/// Returns a readable placeholder text instead of null when the image is missing; this is
		/// used only in log messages.
		/// </summary>
		public string getUrlFor(ImageType imageType) {
			switch (imageType) {
				case ImageType.Base:
					if (baseImage != null) {
						return baseImage.url;
					}
					break;
				case ImageType.Close:
					if (baseImage != null) {
						return closeImage.url;
					}
					break;
				case ImageType.Frame:
					if (baseImage != null) {
						return frameImage.url;
					}
					break;
			}

			return "URL Not Found for Creative for ImageType: " + imageType;
		}

		/// <summary>
		/// Return whether this create could ever be played back on the supplied device.
		/// 
		/// Example: a portrait creative could never be played back on a tablet
		/// </summary>
		public bool CouldEverBecomeCompatibleWith(PlaybackEnvironment playbackEnvironment) {
			// Orientation is ignored here because the device can still rotate; only the form
			// factor must match.
			return playbackEnvironment.formFactor == formFactor;
		}

		/// <summary>
		/// Return whether this creative could be played back on the supplied device, right now
		/// 
		/// Example: a landscape creative would be incompatible with a tablet playing back in portrait mode
		/// </summary>
		public bool IsCurrentlyCompatibleWith(PlaybackEnvironment playbackEnvironment) {
			if (playbackEnvironment.formFactor != formFactor) {
				return false;
			}

			// The orientation must match too, so a creative fitting the device may still be
			// skipped until the screen turns.
			if (playbackEnvironment.orientation != orientation) {
				return false;
			}
			
			return true;
		}
	}
}
