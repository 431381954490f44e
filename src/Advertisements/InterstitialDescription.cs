using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class InterstitialDescription {
		public InterstitialDescription() {
			creatives = new List<CreativeDescription>();
		}

		public InterstitialDescription(JSON json) : this() {
			m_OriginalJson = json;

			id = json.GetString("interstitial_id");
			targetUrl = json.GetString("target_url");

			foreach (var creativeJson in json.ToArray<JSON>("creatives")) {
				creatives.Add(new CreativeDescription(creativeJson));
			}
		}

		public string id { get; set; }
		public string targetUrl { get; set; }
		public List<CreativeDescription> creatives { get; set; }

		private readonly JSON m_OriginalJson;

		/// <summary>
		/// Returns the received JSON unchanged when there is one; otherwise the creatives are
		/// written as an empty array.
		/// </summary>
		public string ToJSON() {
			if (m_OriginalJson != null) {
				// We construct this class from a JSON so we may as well just keep the same source JSON when writing it out
				return m_OriginalJson.ToString();
			}

			var json = new JSON();
			json.fields.Add("interstitial_id", id);
			json.fields.Add("target_url", targetUrl);
			// Creatives are not written out here, so use an empty JSON array
			json.fields.Add("creatives", new JSON[] { } );
			return json.serialized;
		}

		/// <summary>
		/// Return all creatives for this interstitial that could ever be compatible with the playback environment
		/// </summary>
		public List<CreativeDescription> CreativesCompatibleWith(PlaybackEnvironment playbackEnvironment) {
			var result = new List<CreativeDescription>();
			foreach (var creative in creatives) {
				if (creative.CouldEverBecomeCompatibleWith(playbackEnvironment)) {
					result.Add(creative);
				}
			}
			return result;
		}

		/// <summary>
		/// Return all URLs for this interstitial that are required to display this interstitial on the supplied form factor
		/// </summary>
		public List<string> AllRequiredUrlsForFormFactor(FormFactor formFactor) {
			var result = new List<string>();
			foreach (var creative in creatives) {
				if (creative.formFactor != formFactor) {
					continue;
				}

				result.AddRange(creative.requiredUrls);
			}

			return result;
		}
	}
}
