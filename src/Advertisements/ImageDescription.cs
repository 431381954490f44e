/*
 * Holds where one creative image is and how it is placed, read from JSON; "offset" must exist
 * before x and y are read.
 */
using UnityEngine;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class ImageDescription {
		public ImageDescription(JSON json) {
			json.CheckExists("offset");
			var offsetJson = json.ToJSON("offset");
			offsetX = offsetJson.GetInt("x");
			offsetY = offsetJson.GetInt("y");
			scale = json.GetFloat("scale");
			url = json.GetString("url");
		}

		public ImageDescription() {
		}

		public int offsetX { get; set; }
		public int offsetY { get; set; }
		public float scale { get; set; }
		public string url { get; set; }
	}
}
