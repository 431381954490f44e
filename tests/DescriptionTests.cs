/*
 * Tests InterstitialDescription, PlaybackEnvironment, the JSON getter extensions and
 * CacheFileStore. Descriptions are built from the JSON text produced by ProviderTests. Screen size
 * and Game.Landscape set shared static state that the orientation checks read, so each test sets
 * what it relies on.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Cloud;
using Xunit;

namespace Advertisements.Tests {
	public class DescriptionTests {
		[Fact]
		public void CompatibilityNeedsTheFormFactorAndNowAlsoTheOrientation() {
			// Both creatives are landscape: one for phone and one for tablet.
			var text = ProviderTests.Interstitial(ProviderTests.Creative("phone", "landscape"), ProviderTests.Creative("tablet", "landscape"));
			var interstitial = new InterstitialDescription(JSON.From(text));
			var phone = new PlaybackEnvironment(FormFactor.Phone, false, false);
			Screen.width = 720;
			Screen.height = 1280;

			// CreativesCompatibleWith filters by form factor alone, so the phone creative passes
			// while the screen is portrait. IsCurrentlyCompatibleWith also checks orientation, so
			// it fails until Game.Landscape.
			Assert.Equal(new[] { interstitial.creatives[0] }, interstitial.CreativesCompatibleWith(phone));
			Assert.False(interstitial.creatives[0].IsCurrentlyCompatibleWith(phone));
			Game.Landscape();
			Assert.True(interstitial.creatives[0].IsCurrentlyCompatibleWith(phone));
			Assert.False(interstitial.creatives[1].IsCurrentlyCompatibleWith(phone));
			Assert.Equal(new[] { "http://h/tablet/base.png", "http://h/tablet/frame.png", "http://h/tablet/close.png" },
			             interstitial.AllRequiredUrlsForFormFactor(FormFactor.Tablet));
			// Writing the description back reproduces the input text exactly.
			Assert.Equal(text, interstitial.ToJSON());
		}

		[Fact]
		public void PlaybackEnvironmentRules() {
			Screen.width = 800;
			Screen.height = 800;
			// A square 800x800 screen counts as portrait.
			Assert.Equal(ScreenOrientation.Portrait, new PlaybackEnvironment(FormFactor.Phone, false, false).orientation);
			Game.Landscape();

			Assert.Equal("market://details?id=x", new PlaybackEnvironment(FormFactor.Phone, false, false).AdaptTargetUrlToEnvironment("market://details?id=x"));
			Assert.Equal("https://play.google.com/store/apps/details?id=x",
			             new PlaybackEnvironment(FormFactor.Phone, false, true).AdaptTargetUrlToEnvironment("market://details?id=x"));
		}

		[Fact]
		public void JsonExtensionsThrowOnMissingWrongTypeAndUnknownEnum() {
			var json = JSON.From("{\"n\":1,\"s\":\"x\",\"orientation\":\"sideways\"}");
			// Each getter throws ArgumentException on a missing key, a value of the wrong type, or
			// an unknown enum name. Enum names match regardless of case, so "TABLET" reads as
			// Tablet.
			Assert.Throws<ArgumentException>(() => json.GetInt("missing"));
			Assert.Throws<ArgumentException>(() => json.GetString("n"));
			Assert.Throws<ArgumentException>(() => json.GetJSON("s"));
			Assert.Throws<ArgumentException>(() => json.GetEnum<ScreenOrientation>("orientation"));
			Assert.Equal(FormFactor.Tablet, JSON.From("{\"d\":\"TABLET\"}").GetEnum<FormFactor>("d"));
		}

		[Fact]
		public void CacheFileStoreCountsReferencesAndStartsEmpty() {
			var folder = Path.Combine(Path.GetTempPath(), "cache-store-test");
			// A file left in the cache folder before the store is created is removed by its
			// constructor.
			Directory.CreateDirectory(Path.Combine(folder, CacheFileStore.kCacheFolder));
			File.WriteAllText(Path.Combine(folder, CacheFileStore.kCacheFolder, "old"), "");
			var store = new CacheFileStore(folder);
			Assert.Empty(Directory.GetFiles(Path.Combine(folder, CacheFileStore.kCacheFolder)));

			store.PutItem("http://h/a.png", new byte[] { 1 });
			// A second put for the same URL keeps the first bytes and adds a reference. That is
			// why it takes two deletes before the item is gone.
			store.PutItem("http://h/a.png", new byte[] { 2 });
			Assert.Equal(new byte[] { 1 }, store.GetItem("http://h/a.png"));
			store.DeleteItem("http://h/a.png");
			Assert.True(store.HasItem("http://h/a.png"));
			store.DeleteItem("http://h/a.png");
			Assert.False(store.HasItem("http://h/a.png"));

			// Its Base64 holds a '/'.
			store.PutItem("http://h/???.png", new byte[] { 3 });
			Assert.Equal(new byte[] { 3 }, store.GetItem("http://h/???.png"));
		}
	}
}
