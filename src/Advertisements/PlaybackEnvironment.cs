/*
 * Describes the device an ad plays on: form factor, retina flag, whether it runs in the Editor,
 * and screen orientation. CreateDefault fills these from the running application. In the Editor,
 * orientation reads the game view through reflection and falls back to the Screen size.
 * AdaptTargetUrlToEnvironment rewrites store links only in the Editor.
 */
namespace UnityEngine.Advertisements {
    using System;
    using System.Reflection;
    using UnityEngine.Cloud;

    internal class PlaybackEnvironment {
        private const int kMinRetinaDisplayDpi = 200;
        private const int kDefaultEditorDpi = 190;

        internal PlaybackEnvironment(FormFactor formFactor, bool retina, bool isEditor) {
            this.formFactor = formFactor;
            this.retina = retina;
            this.isEditor = isEditor;
        }

        public FormFactor formFactor { get; private set; }

        public bool retina { get; private set; }

        public bool isEditor { get; private set; }

        public ScreenOrientation orientation {
            get {
                int height;
                int width;
                if (isEditor) {
                    GetGameViewDimensions(out height, out width);
                }
                else {
                    height = Screen.height;
                    width = Screen.width;
                }
                // Only a height strictly below the width counts as landscape: 1920 by 1080 gives
                // Landscape, and a square screen gives Portrait.
                return height < width ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
            }
        }

        internal static PlaybackEnvironment CreateDefault() {
            bool isEditor = Application.isEditor;
            FormFactor formFactor;
            bool retina;
            if (isEditor) {
                // The Editor passes a fixed DPI for the form factor and never reports retina,
                // whatever the host screen is.
                formFactor = SystemInfoProvider.CalculateFormFactor(kDefaultEditorDpi);
                retina = false;
            }
            else {
                formFactor = SystemInfoProvider.CalculateFormFactor(0);
                // Retina needs a DPI strictly above 200, so exactly 200 gives false.
                retina = Screen.dpi > kMinRetinaDisplayDpi;
            }
            return new PlaybackEnvironment(formFactor, retina, isEditor);
        }

        private static void GetGameViewDimensions(out int height, out int width) {
            try {
                // Reads the game view's internal size through reflection. A missing type or member
                // throws, and the catch below falls back to the Screen size.
                Type gameViewType = Type.GetType("UnityEditor.GameView,UnityEditor");
                Type gameViewSizeType = Type.GetType("UnityEditor.GameViewSize,UnityEditor");
                MethodInfo getMainGameView = gameViewType.GetMethod("GetMainGameView",
                                                         BindingFlags.NonPublic | BindingFlags.Static);
                PropertyInfo currentGameViewSize = gameViewType.GetProperty("currentGameViewSize",
                                                                 BindingFlags.NonPublic | BindingFlags.Instance);
                PropertyInfo sizeType = gameViewSizeType.GetProperty("sizeType");

                object mainGameView = getMainGameView.Invoke(null, null);
                object size = currentGameViewSize.GetValue(mainGameView, null);
                string type = sizeType.GetValue(size, null).ToString();
                // Only a fixed-resolution size supplies its own height and width; every other size
                // type uses the Screen values.
                if (type.Equals("FixedResolution")) {
                    PropertyInfo prop = gameViewSizeType.GetProperty("height");
                    height = (int) prop.GetValue(size, null);
                    prop = gameViewSizeType.GetProperty("width");
                    width = (int) prop.GetValue(size, null);
                }
                else {
                    height = Screen.height;
                    width = Screen.width;
                }
            }
            catch (Exception) {
                height = Screen.height;
                width = Screen.width;
            }
        }

        public string AdaptTargetUrlToEnvironment(string targetUrl) {
            if (isEditor) {
                // Null becomes empty so the Replace below cannot throw; outside the Editor the
                // URL, null included, is returned unchanged.
                if (string.IsNullOrEmpty(targetUrl)) {
                    targetUrl = string.Empty;
                }

                // Convert from a market:// scheme to an URL that is
                // clickable in the Unity Editor.
                targetUrl = targetUrl.Replace(
                    "market://",
                    "https://play.google.com/store/apps/");
            }

            return targetUrl;
        }
    }
}
