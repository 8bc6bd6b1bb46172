/*
 * Button that handles touch itself: touch-down captures the touch device, and touch-up raises
 * Click and runs Command only when the finger lifts inside the button.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    public class TouchButton: Button
    {
        protected override void OnTouchUp(System.Windows.Input.TouchEventArgs e)
        {
            TouchPoint point = e.GetTouchPoint(this);
            Rect bounds = new Rect(new Point(0, 0), RenderSize);

            // Click is raised on every release, even outside the bounds; raising the routed event
            // alone does not run Command, which is handled separately below.
            this.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Bounds are in local coordinates from (0,0) to RenderSize: for a 100×40 button, a
            // release at (120, 10) raises Click but skips the command.
            if (bounds.Contains(point.Position) && Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
           
            ReleaseTouchCapture(e.TouchDevice);
            e.Handled = true;
        }

         protected override void OnTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            // Capturing keeps OnTouchUp coming to this button even if the finger slides off it.
            this.CaptureTouch(e.TouchDevice);
            e.Handled = true;
        }


    }
}
