/*
 * Relays Android pinch, double-tap and long-press gestures to the terminal view: the scale
 * listener passes each pinch step's scale factor to ZoomBy and then redraws, while the gesture
 * listener forwards taps and long presses.
 */
using System;
using Android.Views;

namespace Glink.Internal
{
    // Pinch zoom support for the terminal view.
    internal class ScaleListener : Android.Views.ScaleGestureDetector.SimpleOnScaleGestureListener {
        internal ScaleListener(no.gallavo.glinkui.Graphics enclosing) {
            this.enclosing = enclosing;
        }
        public override bool OnScale(Android.Views.ScaleGestureDetector detector) {
            // With no view attached the pinch is ignored, yet true still reports it as handled.
            if (enclosing == null)
                return true;
            enclosing.ZoomBy(detector.ScaleFactor);
            // Invalidate comes after ZoomBy so the redraw uses the new zoom.
            enclosing.Invalidate();
            return true;
        }
        private no.gallavo.glinkui.Graphics enclosing;
    }

    // Double tap and long press support for the terminal view.
    internal class GestureListener : Android.Views.GestureDetector.SimpleOnGestureListener {
        internal GestureListener(no.gallavo.glinkui.Graphics enclosing) {
            this.enclosing = enclosing;
        }
        public override bool OnDoubleTap(Android.Views.MotionEvent e) {
            enclosing.HandleDoubleTap();
            return true;
        }
        public override void OnLongPress(Android.Views.MotionEvent e) {
            enclosing.HandleLongPress(e);
        }
        private no.gallavo.glinkui.Graphics enclosing;
    }
}
