/*
 * Declares a source of interstitial descriptions with a settable prefetch count and a readable
 * available count.
 */
namespace UnityEngine.Advertisements {
	internal interface IInterstitialProvider {
		int prefetchCount { get; set; }
		int availableCount { get; }
		InterstitialDescription Provide();
	}
}
