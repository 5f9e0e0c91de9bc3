using System;
using System.Windows;
using System.Windows.Controls;
using SyvoRix.VELSAZA.Common;
using Microsoft.Win32;

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// ScrollOwner "controller"
    /// </summary>
    public class TreeViewItemBehavior
    {
        /// <summary>
        /// Attached DependencyProperty for specifying the BringIntoViewOption behavior
        /// </summary>
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty = DependencyProperty.RegisterAttached(
          "BringIntoViewWhenSelected", typeof(Boolean),
          typeof(TreeViewItemBehavior),
          new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));



        /// <summary>
        /// Controls whether the
        /// TreeItemBehavior.BringIntoViewWhenSelected attached 
        /// property is true or false
        /// </summary>
        public static bool GetBringIntoViewWhenSelected(
          TreeViewItem treeViewItem)
        {
            // A null item or an unexpected stored value is logged and read as false.
            try
            {
                return (bool)treeViewItem.GetValue(
                  BringIntoViewWhenSelectedProperty);
            }
            catch (Exception x)
            {
                Xout.LogExc(x);
                return false;
            }
        }

        /// <summary>
        /// Set whether TreeItemBehavior.BringIntoViewWhenSelected
        /// attached property is true or false
        /// </summary>
        public static void SetBringIntoViewWhenSelected(
          TreeViewItem treeViewItem, bool value)
        {
            try
            {
                treeViewItem.SetValue(
                  BringIntoViewWhenSelectedProperty, value);
            }
            catch (Exception x)
            {
                Xout.LogExc(x);
            }
        }

        /// <summary>
        /// If the new value is true, brings the tree item into view,
        /// unless scrolling to the selected item is turned off in the registry.
        /// </summary>
        /// <param name="depObj">Element to attach property</param>
        /// <param name="e">Event arguments</param>
        private static void OnBringIntoViewWhenSelectedChanged(
          DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the value really changes, so an item already true is not
            // brought into view again until it is first reset.
            try
            {
                TreeViewItem item = depObj as TreeViewItem;
                if (item == null)
                    return;

                if (!(e.NewValue is bool))
                    return;

                // Only a change to true acts. A change to false does nothing.
                if ((bool)e.NewValue)
                {
                    RegistryKey rk = null;
                    // Defaults to 1, so scrolling stays on when the key or the value is missing.
                    int scrolling = 1;
                    try
                    {
                        rk = Registry.CurrentUser.OpenSubKey(Properties.Resources.regkey, true);
                        if (rk != null)
                        {
                            // A stored value that is not an int throws on the cast. The error is
                            // swallowed and the default of 1 is kept.
                            scrolling = (int)rk.GetValue("ScrollToSelected", 1);
                        }
                    }
                    catch { }
                    finally
                    {
                        // Closed in finally so the key handle is released even when the read
                        // fails.
                        if (rk != null)
                            rk.Close();
                    }
                    // Only exactly 1 scrolls. 0 or any other number turns it off.
                    if (scrolling == 1)
                        item.BringIntoView();
                }
            }
            catch (Exception x)
            {
                Xout.LogExc(x);
            }
        }
    }
}
