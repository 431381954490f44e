using System.Text;
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements {
	internal class InterstitialDescriptionDownloadResult {
		/// <summary>
		/// Only DEBUG, WARN and ERROR buckets exist. AddMessage drops messages of other levels, and
		/// GetMessages throws KeyNotFoundException for them.
		/// </summary>
		public InterstitialDescriptionDownloadResult() {
			m_MessageList.Add(Log.LogLevel.DEBUG, new List<string>());
			m_MessageList.Add(Log.LogLevel.WARN, new List<string>());
			m_MessageList.Add(Log.LogLevel.ERROR, new List<string>());
		}

		public InterstitialDescription interstitialDescription { get; set; }
		public bool canRetry { get; set; } 

		private Dictionary<Log.LogLevel, List<string>> m_MessageList = new Dictionary<Log.LogLevel, List<string>>();

		/// <summary>
		/// A message without a level is logged as ERROR.
		/// </summary>
		public void AddMessage(string error) {
			AddMessage(error, Log.LogLevel.ERROR);
		}

		public void AddMessage(string error, Log.LogLevel level) {
			List<string> messages;
			if (m_MessageList.TryGetValue(level, out messages)) {
			    messages.Add(error);
			}
		}

		public string GetMessages(Log.LogLevel level) {
			var messages = new StringBuilder();

			foreach (var message in m_MessageList[level]) {
				messages.AppendLine(message);
			}

			return messages.ToString();
		}
	}
}
