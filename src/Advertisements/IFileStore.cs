/*
 * Declares a store of byte arrays kept under string keys.
 */
namespace UnityEngine.Advertisements {
	internal interface IFileStore {
		void PutItem(string key, byte[] value);
		byte[] GetItem(string key);
		bool HasItem(string key);
		void DeleteItem(string key);
		void Clear();
	}
}
