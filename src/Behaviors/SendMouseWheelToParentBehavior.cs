/*
 * Forwards mouse-wheel input from a control to its logical parent. On each PreviewMouseWheel it
 * builds a new MouseWheelEvent with the same device, timestamp and delta, and raises it on the
 * Parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ProcessDocumentor.Metro.Behaviors
{
	public class SendMouseWheelToParentBehavior : Behavior<Control>
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;

			base.OnDetaching();
		}

		private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var control = (Control)sender;
			var forwardedArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = UIElement.MouseWheelEvent,
				Source = sender
			};
			// Nothing is forwarded when Parent is null or not a UIElement. The original event is
			// not marked handled.
			var parent = control.Parent as UIElement;
			if (parent != null)
				parent.RaiseEvent(forwardedArgs);
		}
	}
}
