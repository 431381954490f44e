/*
 * Ad display options; pause defaults to true and the callback to a no-op, so the callback can be
 * called without a null check.
 */
namespace UnityEngine.Advertisements {
    using System;

    public class ShowOptions {
        public ShowOptions() {
            pause = true;
            resultCallback = result => { };
        }

        public bool pause { get; set; }
        public Action<ShowResult> resultCallback { get; set; }
    }
}
