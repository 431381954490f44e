// Plays the game's part, through the library's public API, and the engine's part, stepping
// frames and pressing keys. Arguments: app id, app signature, then one action per ad to show:
// "click" presses on the ad, "back" presses the Escape key.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Example {
	public static class Program {
		public static void Main(string[] args) {
			// A phone held landscape.
			Screen.width = 1280;
			Screen.height = 720;
			Screen.dpi = 320;

			var actions = args.Skip(2).ToArray();
			Advertisement.Initialize(args[0], args[1]);
			Advertisement.prefetchCount = actions.Length;
			StepUntil(() => Advertisement.availableCount >= actions.Length, 5);
			Console.WriteLine("availableCount: " + Advertisement.availableCount);

			foreach (var action in actions) {
				var finished = false;
				var openedUrl = Application.openedUrl;
				Advertisement.Show(new ShowOptions { pause = true, resultCallback = result => {
					finished = true;
					Console.WriteLine("ShowResult: " + result);
				}});
				Console.WriteLine("timeScale during the ad: " + Time.timeScale);

				if (action == "click") {
					Input.PressMouseButton(new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0));
				} else {
					Input.PressKey(KeyCode.Escape);
				}
				StepUntil(() => finished, 5);
				Console.WriteLine("timeScale after the ad: " + Time.timeScale);
				if (Application.openedUrl != openedUrl) {
					Console.WriteLine("url opened: " + Application.openedUrl);
				}

				// Lets the ad fade out and its reports reach the service.
				StepUntil(() => false, 0.5);
			}
		}

		private static void StepUntil(Func<bool> done, double seconds) {
			var clock = Stopwatch.StartNew();
			while (!done() && clock.Elapsed.TotalSeconds < seconds) {
				Engine.Step();
				Thread.Sleep(16);
			}
		}
	}
}
