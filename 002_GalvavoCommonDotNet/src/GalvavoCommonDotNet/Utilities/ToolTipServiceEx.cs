using System.Windows;
using System.Windows.Controls;

namespace GalvavoCommonDotNet.Utilities
{
    /// <summary>
    /// This version of <see cref="ToolTipService"/> allows for setting of ToolTip contents of type <see cref="object"/> as opposed to 
    /// restricting this to type <see cref="ToolTip"/> or plain Text (<see cref="string"/>).
    /// </summary>
    public static class ToolTipServiceEx
    {
        /// <summary>
        /// ToolTipEx attached property.
        /// </summary>
        public static readonly DependencyProperty ToolTipExProperty;

        /// <summary>
        /// Static ctor for <see cref="ToolTipServiceEx"/> class.
        /// </summary>
        /// <remarks>Note, the DependencyProperty is registered here. This is necessary to make the attach property work</remarks>
        static ToolTipServiceEx()
        {
            // Note specified the onToolTipExPropChanged as the callback function that will be invoked whenever the value changes
            // This gives us the ability to hook / unhook with the FrameworkElement's ToolTip
            ToolTipExProperty = DependencyProperty.RegisterAttached("ToolTipEx", typeof(object), typeof(ToolTipServiceEx), new UIPropertyMetadata(null, onToolTipExPropChanged, onToolTipExCoerceValue));

            // By default, IsFadeOutEnabled is true
            IsFadeOutEnabled = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether ToolTip has fade-out behavior.
        /// </summary>
        public static bool IsFadeOutEnabled { get; set; }

        /// <summary>
        /// This is required to support attached dependency property.
        /// </summary>
        /// <param name="element">Dependency object.</param>
        /// <param name="value">ToolTip</param>
        public static void SetToolTipEx(DependencyObject element, object value)
        {
            element.SetValue(ToolTipExProperty, value);
        }

        /// <summary>
        /// This is required to support attached dependency property.
        /// </summary>
        /// <param name="element">Dependency object.</param>
        /// <returns>ToolTip object</returns>
        public static object GetToolTipEx(DependencyObject element)
        {
            return element.GetValue(ToolTipExProperty);
        }

        /// <summary>
        /// Handles CoerceValueCallback event.
        /// </summary>
        /// <param name="d">Dependency object as source of the Coerce Value Callback</param>
        /// <param name="baseValue">Value to be coerced</param>
        /// <returns>Coerced or default value</returns>
        private static object onToolTipExCoerceValue(DependencyObject d, object baseValue)
        {
            // Null stays null, so clearing the property leaves the element without a ToolTip.
            if (baseValue == null || baseValue is ToolTip)
            {
                // User specified the ToolTip object (or none), so we use it
                return baseValue;
            }

            // Create a ToolTip with the specified value as content
            return new ToolTip { Content = baseValue };
        }

        /// <summary>
        /// This method is the callback function that is invoked when attached property changes.
        /// </summary>
        /// <param name="d">Dependency object as source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void onToolTipExPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // If the same ToolTip object is set, there's nothing for us to do
            if (e.NewValue == e.OldValue)
            {
                // Because of coercion, NewValue is normally a ToolTip freshly built for each
                // non-ToolTip value, so this shortcut mostly applies when the same ToolTip
                // instance is set again.
                return;
            }

            // Only FrameworkElement targets get the ToolTip and handlers; other dependency objects
            // just store the value.
            if (d is FrameworkElement element)
            {
                // Detach handlers previously hooked from the old element
                DetachHandlers(element);

                // Attach handlers corresponding to new element
                AttachHandlers(element);

                // Connect the ToolTip property with the specified ToolTip object
                element.SetValue(FrameworkElement.ToolTipProperty, e.NewValue);
            }
        }

        /// <summary>
        /// Attaches event handlers to element.
        /// </summary>
        /// <param name="element">Instance on which to attach.</param>
        private static void AttachHandlers(FrameworkElement element)
        {
            // Handlers are static methods, so one set serves every element and the element is
            // recovered from the sender.
            element.Unloaded += element_Unloaded;
            element.ToolTipOpening += element_ToolTipOpening;
            element.ToolTipClosing += element_ToolTipClosing;
        }

        /// <summary>
        /// Detaches event handlers from element.
        /// </summary>
        /// <param name="element">Instance on which to detach.</param>
        private static void DetachHandlers(FrameworkElement element)
        {
            // Removing handlers that were never added does nothing, which lets the changed
            // callback always detach before attaching, so no element ends up with the handlers
            // twice.
            element.Unloaded -= element_Unloaded;
            element.ToolTipOpening -= element_ToolTipOpening;
            element.ToolTipClosing -= element_ToolTipClosing;
        }

        /// <summary>
        /// Handles Unloaded event.
        /// </summary>
        private static void element_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // After unload the ToolTip stays set; the handlers come back when the element is
                // loaded again.
                DetachHandlers(element);
                element.Loaded += element_Loaded;
            }
        }

        /// <summary>
        /// Handles Loaded event after an unload.
        /// </summary>
        private static void element_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                element.Loaded -= element_Loaded;
                DetachHandlers(element);
                AttachHandlers(element);
            }
        }

        /// <summary>
        /// Handles ToolTipOpening event.
        /// </summary>
        private static void element_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Only a ToolTip instance can have its Visibility reset; any other ToolTip value
                // is left as it is.
                if (element.ToolTip is ToolTip toolTip)
                {
                    // Set Visibility to Visible to immediately show the ToolTip
                    toolTip.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Handles ToolTipClosing event.
        /// </summary>
        private static void element_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            // if fade-out is enabled, there's nothing for us to do, so just return
            if (IsFadeOutEnabled)
            {
                // The setting is read at close time and is global, so changing it affects every
                // element at once.
                return;
            }

            if (sender is FrameworkElement element)
            {
                if (element.ToolTip is ToolTip toolTip)
                {
                    // Set Visibility to Hidden to prevent lingering (fade-out) behavior in ToolTip
                    toolTip.Visibility = Visibility.Hidden;
                }
            }
        }

    }
}
