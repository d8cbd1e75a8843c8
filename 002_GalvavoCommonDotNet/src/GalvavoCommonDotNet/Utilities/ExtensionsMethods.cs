using System;
using System.Windows;
using System.Windows.Media;

namespace GalvavoCommonDotNet.Utilities
{
	public static class ExtensionsMethods
	{
		public static T FindVisualAncestor<T>(this DependencyObject obj) where T : class
		{
			return FindVisualAncestor<T>(obj, (dependencyObject) => true);
		}

		public static T FindVisualAncestor<T>(this DependencyObject obj, Func<DependencyObject, bool> predicate) where T : class
		{
			// Stops at the first object that is both of type T and accepted by the predicate,
			// starting with obj itself; returns null at the root.
			while (obj != null && (!(obj is T) || (predicate(obj) == false)))
				obj = VisualTreeHelper.GetParent(obj);

			return obj as T;
		}

		public static T FindChildInVisualTree<T>(this DependencyObject obj) where T : class
		{
			return FindChildInVisualTree<T>(obj, (dependencyObject) => true);
		}

		public static T FindChildInVisualTree<T>(this DependencyObject obj, Func<DependencyObject, bool> predicate) where T : class
		{
			// Depth-first: a match deep in an earlier child is found before a shallower match in a
			// later sibling.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);

				if(child is T && predicate(child))
					return child as T;
				
				var grandChild = child.FindChildInVisualTree<T>(predicate);
				if (grandChild != null)
					return grandChild;
			}
			return null;
		}

        /// <summary>
        /// Looks at visual children recursively to perform the specified action. 
        /// This will iterate through all visual child types of obj and apply the specified action.
        /// NOTE - this keeps iterating to check for obj children, it does not stop at the first find.
        /// <example>
        /// this.ForEachChildInVisualTree&lt;NumericTextBox&gt;(numBox => numBox.Focusable = true);
        /// </example>
        /// </summary>
        public static void ForEachChildInVisualTree<T>(this DependencyObject obj, Action<T> action) where T : DependencyObject
        {
	        int count = VisualTreeHelper.GetChildrenCount(obj);
	        for (int i = 0; i < count; i++)
	        {
		        var child = VisualTreeHelper.GetChild(obj, i);

		        // The action runs on a parent before its children, and matches are still searched
		        // beneath every match.
		        if (child is T matchingChild)
			        action(matchingChild);

		        child.ForEachChildInVisualTree<T>(action);
	        }
        }
	}
}
