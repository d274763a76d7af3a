/*
 * Lets the single Content of this view be zoomed by pinching and moved by panning. Both handlers
 * share xOffset and yOffset, the translation saved when each gesture completes, so the next
 * gesture continues from where the last one stopped. currentScale carries the zoom across pinches
 * and never drops below 1. Translation is held between 0 and minus the content's overflow, so the
 * content's top-left edge never moves into the view.
 */
using System;
using TelraLia.Extensions;
using Xamarin.Forms;

namespace TelraLia.ViewModels
{
    public class PinchToZoomContainer : ContentView
    {
        /// <summary>
        /// currentScale is the running zoom; startScale is the Content scale captured when a pinch
        /// starts.
        /// </summary>
        double currentScale = 1;
        double startScale = 1;
        double xOffset = 0;
        double yOffset = 0;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    {
                        // Keeps translation between 0 and minus the overflow of the zoomed
                        // content over this view, both in device-independent units, e.g. 300 wide
                        // content at scale 2 in a 300 wide view pans from 0 to -300.
                        Content.TranslationX =
                            Math.Max(
                                Math.Min(0, xOffset + e.TotalX),
                                -Math.Abs(Content.Width * Content.Scale - Width));
                        Content.TranslationY =
                            Math.Max(
                                Math.Min(0, yOffset + e.TotalY),
                                -Math.Abs(Content.Height * Content.Scale - Height));

                        break;
                    }
                case GestureStatus.Completed:
                    {
                        // Storing the clamped translation makes the next pan's TotalX, which is
                        // relative to that gesture's start, add onto it.
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                    }
            }
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // Anchoring at the top-left makes Scale grow from the origin, so translation alone
                // keeps the pinch point in place.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the previous update. For example, startScale 2 and
                // e.Scale 1.1 add 0.2, so a currentScale of 2 becomes 2.2.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // These steps convert ScaleOrigin, a fraction of this view, into a fraction of the
                // content at the start scale. With Width 300, Content.Width 300, startScale 1 and
                // no offset, deltaX is 0 and deltaWidth is 1, so originX equals ScaleOrigin.X.
                var renderedX = Content.X + xOffset;
                var deltaX = renderedX / Width;
                var deltaWidth = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                var renderedY = Content.Y + yOffset;
                var deltaY = renderedY / Height;
                var deltaHeight = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                // The content shifts left by the growth of the part before the pinch point. For
                // example, originX 0.5, Content.Width 300 and a growth of 0.2 give -30.
                var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                // Clamp gets the range from minus the overflow at the new scale up to 0. For
                // example, 300 wide at scale 1.2 allows -60 to 0.
                Content.TranslationX =
                    targetX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY =
                    targetY.Clamp(-Content.Height * (currentScale - 1), 0);

                Content.Scale = currentScale;
            }

            if (e.Status == GestureStatus.Completed)
            {
                // Saved so a following pan or pinch starts from the translation this pinch left.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
