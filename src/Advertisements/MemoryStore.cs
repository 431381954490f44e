/*
 * Keeps files in an in-memory dictionary keyed by string, so nothing outlives the process.
 */
namespace UnityEngine.Advertisements {
    using System.Collections.Generic;

    internal class MemoryStore : IFileStore {
        private readonly Dictionary<string, byte[]> m_Store = new Dictionary<string, byte[]>();

        public void PutItem(string key, byte[] value) {
            m_Store[key] = value;
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException, so call HasItem first.
        /// </summary>
        public byte[] GetItem(string key) {
            return m_Store[key];
        }

        public void DeleteItem(string key) {
            // Removing a key that is not present does nothing.
            m_Store.Remove(key);
        }

        public void Clear() {
            m_Store.Clear();
        }

        public bool HasItem(string key) {
            return m_Store.ContainsKey(key);
        }
    }
}
