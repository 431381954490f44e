/*
 * Keeps downloaded ad files in an "Advertisements" folder under the given cache path, one file per
 * key. File names come from the Base64 form of the key. A reference count per file lets several
 * holders share one file. The file is written on the first PutItem and deleted when DeleteItem
 * drops the count to zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityEngine.Advertisements {
	internal class CacheFileStore : IFileStore {
		/// <summary>
		/// Static, so the latest constructed store sets the folder for every instance.
		/// </summary>
		static private string s_CachePath = String.Empty;

		public const string kCacheFolder = "Advertisements";
		
		private Dictionary<string, int> m_RefCounts = new Dictionary<string, int>();
		
		public CacheFileStore (string temporaryCachePath) {
			s_CachePath = temporaryCachePath;

			var cachePath = GetCachePath();
			// An existing folder holds files from an earlier run that no count tracks, so it is
			// emptied.
			if (!Directory.Exists(GetCachePath())) {
				Directory.CreateDirectory(cachePath);
			} else {
				Clear();
			}
		}

		public void PutItem (string key, byte[] value) {
			var cachePath = GetFullCachePath(key);

			int refCount = 0;
			m_RefCounts.TryGetValue(cachePath, out refCount);
			// A second PutItem of the same key only raises the count; the bytes are not written
			// again.
			m_RefCounts[cachePath] = ++refCount;
			
			try {
				if (refCount == 1) {
					using (FileStream stream = File.Create(cachePath)) {
						stream.Write (value, 0, value.Length);
					}
				}
			} catch (Exception) {
				DeleteItem (key);
				throw;
			}
		}
		
		public byte[] GetItem (string key) {
			byte[] result = null;
			using (FileStream fs = File.Open (GetFullCachePath (key), FileMode.Open)) {
				int bytesRead = 0;
				int fileLength = (int)fs.Length;
				
				result = new byte[fileLength];
				int index = 0;
				
				// Read may return fewer bytes than asked, so it loops until the file length is
				// filled or Read returns 0.
				while ((bytesRead = fs.Read (result, index, fileLength-index)) > 0) {
					index += bytesRead;
				}
			}
			return result;
		}

		public bool HasItem (string key) {
			return File.Exists (GetFullCachePath (key));
		}

		public void DeleteItem (string key) {
			var cachePath = GetFullCachePath(key);

			int refCount = 0;
			// Keys with no count, such as ones never put or already deleted, are ignored.
			if (m_RefCounts.TryGetValue(cachePath, out refCount)) {
				--refCount;
				if (refCount < 1) {
					m_RefCounts.Remove(cachePath);
					File.Delete (GetFullCachePath (key));
				} else {
					m_RefCounts[cachePath] = refCount;
				}
			}
		}

		public void Clear () {
			var files = Directory.GetFiles(GetCachePath());
			foreach (var file in files) {
				File.Delete(file);
			}

			m_RefCounts.Clear();
		}

		private string GetCachePath () {
			return s_CachePath + "/" + kCacheFolder;
		}
		
		private string GetFullCachePath (string key) {
			return GetCachePath() + "/" + GetHash(key);
		}

		private static string GetHash (string key) {
			// Base64 of the whole URL keeps the name unique, and the URL's extension is kept, e.g.
			// "a.png" becomes "YS5wbmc=.png". Base64's '/' is written as '_', which Base64 never
			// uses, so the name stays unique and in the cache folder.
			string extension = Path.GetExtension(key);
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).Replace('/', '_') + extension;
		}
	}
}
