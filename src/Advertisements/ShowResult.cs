/*
 * The outcomes a shown ad hands to its result callback: failed, closed or clicked.
 */
namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Closed,
		Clicked
	}
}
