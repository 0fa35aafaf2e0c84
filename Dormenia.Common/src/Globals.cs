using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dormenia.Common
{
    /// <summary>
    /// Walks the WPF visual tree to find controls of one type.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Returns every control of type T below root, depth first; rootName is the name of root.
        /// </summary>
        public List<T> GetChildObjects<T>(Grid root, string rootName) where T : FrameworkElement
        {
            List<T> childList = new List<T>();
            AddChildObjects(root, childList);
            return childList;
        }

        private void AddChildObjects<T>(DependencyObject parent, List<T> childList) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    childList.Add((T)child);
                }
                AddChildObjects(child, childList);
            }
        }

        /// <summary>
        /// Returns the first control of type T below obj, depth first, or null.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
    }
}
