/*
 * The two kinds of interstitial event passed to IApiClient.SendImpression.
 */
namespace UnityEngine.Advertisements {
	internal enum InterstitialEventType {
		Displayed,
		Clicked
	}
}
