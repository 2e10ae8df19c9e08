/*
 * Registers an Android effect that copies two attached accessibility properties onto the native
 * view. Combining the resolution group with the export name makes it resolvable as
 * "ZenteRo.AddAccessibilityEffect". OnAttached copies both properties once, and
 * OnElementPropertyChanged re-copies only the one that changed. Failures are written to the
 * console and are not rethrown.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ResolutionGroupName("ZenteRo")]
[assembly: ExportEffect(typeof(ZenteRo.Shared.AddAccessibilityEffect), "AddAccessibilityEffect")]


namespace ZenteRo.Shared
{
	public class AddAccessibilityEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			
			try{
				// The label becomes the Android ContentDescription, which screen readers announce,
				// and the in-tree flag decides whether the view can take focus.
				Control.ContentDescription = AccessibilityEffect.GetAccessibilityLabel(Element);
				Control.Focusable = AccessibilityEffect.GetInAccessibleTree(Element);
			}
			catch(Exception e){
				Console.WriteLine("Cannot set property on attached control. Error: {0}", e.Message);
			}
		}

		protected override void OnDetached()
		{
		}

		protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
		{
			try
			{
				if (Control != null)
				{
					// Comparing property names means an unrelated property change leaves the
					// native view untouched.
					if (args.PropertyName == AccessibilityEffect.AccessibilityLabelProperty.PropertyName)
					{
						Control.ContentDescription = AccessibilityEffect.GetAccessibilityLabel(Element);
					}
					else if (args.PropertyName == AccessibilityEffect.InAccessibleTreeProperty.PropertyName)
					{
						Control.Focusable = AccessibilityEffect.GetInAccessibleTree(Element);
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Propchange Error: {0}", e.Message);
			}
		}
	}
}
