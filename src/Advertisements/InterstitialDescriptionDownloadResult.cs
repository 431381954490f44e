/*
 * Collects the outcome of one interstitial description download: the parsed description if any,
 * whether retrying makes sense, and messages grouped by log level.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class InterstitialDescriptionDownloadResult {
		public InterstitialDescriptionDownloadResult() {
			m_MessagesByLevel.Add(Log.LogLevel.DEBUG, new List<string>());
			m_MessagesByLevel.Add(Log.LogLevel.WARN, new List<string>());
			m_MessagesByLevel.Add(Log.LogLevel.ERROR, new List<string>());
		}

		public InterstitialDescription interstitialDescription { get; set; }
		public bool canRetry { get; set; } 

		private Dictionary<Log.LogLevel, List<string>> m_MessagesByLevel = new Dictionary<Log.LogLevel, List<string>>();

		/// <summary>
		/// Messages without a level count as errors.
		/// </summary>
		public void AddMessage(string message) {
			AddMessage(message, Log.LogLevel.ERROR);
		}

		/// <summary>
		/// Only DEBUG, WARN and ERROR have lists; messages at any other level are dropped.
		/// </summary>
		public void AddMessage(string message, Log.LogLevel level) {
			List<string> messages;
			if (m_MessagesByLevel.TryGetValue(level, out messages)) {
			    messages.Add(message);
			}
		}

		/// <summary>
		/// Returns each message on its own line; the level must be one of the three with a list.
		/// </summary>
		public string GetMessages(Log.LogLevel level) {
			var messages = new StringBuilder();

			foreach (var message in m_MessagesByLevel[level]) {
				messages.AppendLine(message);
			}

			return messages.ToString();
		}
	}
}
