/*
 * A drop-down entry that can hold child entries of its own. It is generated both by
 * HierarchicalComboBox and, recursively, by its own container override. On mouse entry an item
 * reports itself to its parent, which highlights it, opens its submenu if it has children, and
 * closes the sibling it opened before. Each item does the same bookkeeping for its own children,
 * so every level tracks its own last-opened child. Placement settings flow down from the combo box
 * at construction, and on load each item picks the element its popup is placed against.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VD.Core.Helpers;

namespace PelsaRex.UI.Controls
{
    public class HierarchicalComboBoxItem : HeaderedItemsControl, IHierarchical
    {
        public static readonly DependencyProperty IsHighlightedProperty;
        /// <summary>
        /// The public IsHighlighted setter writes through this private key. The read-only property
        /// therefore rejects SetValue on IsHighlightedProperty, but code can still change it via
        /// IsHighlighted.
        /// </summary>
        private static readonly DependencyPropertyKey IsHighlightedPropertyKey;
        internal static readonly DependencyProperty IsSelectedProperty;
        public static readonly DependencyProperty IsSubmenuOpenProperty;
        internal static readonly DependencyProperty PopupPlacementTargetProperty;

        /// <summary>
        /// Defaults to true. When false, a click on the item selects nothing in
        /// HierarchicalComboBox's mouse-up handler.
        /// </summary>
        public static readonly DependencyProperty CanBeSelectProperty;
        public bool CanBeSelect
        {
            get { return (bool)GetValue(CanBeSelectProperty); }
            set { SetValue(CanBeSelectProperty, value); }
        }
        /// <summary>
        /// The combo box for top-level items, or the enclosing item for nested ones; mouse entry is
        /// reported to it.
        /// </summary>
        private readonly IHierarchical _parent;
        private readonly PlacementTargetOption _placementTargetOption;

        /// <summary>
        /// Tracking for this item's own children, in the same role the combo box's fields play for
        /// top-level items.
        /// </summary>
        private HierarchicalComboBoxItem _previouslySelectedItem;
        private HierarchicalComboBoxItem _previouslyHighlightedItem;

        static HierarchicalComboBoxItem()
        {
            CanBeSelectProperty = DependencyProperty.Register("CanBeSelect", typeof(bool), typeof(HierarchicalComboBoxItem), new PropertyMetadata(true));
            // A separate registration from the combo box's SecondPlacementProperty, with its own
            // default of Right; the constructor overwrites it with the value passed in.
            SecondPlacementProperty = DependencyProperty.Register("SecondPlacement", typeof(PlacementMode), typeof(HierarchicalComboBoxItem), new PropertyMetadata(PlacementMode.Right));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HierarchicalComboBoxItem), new FrameworkPropertyMetadata(typeof(HierarchicalComboBoxItem)));
            IsHighlightedPropertyKey = DependencyProperty.RegisterReadOnly("IsHighlighted", typeof(bool), typeof(HierarchicalComboBoxItem), new FrameworkPropertyMetadata(false));
            IsHighlightedProperty = IsHighlightedPropertyKey.DependencyProperty;
            // Binds two-way by default. Its change and coerce callbacks leave the value as given.
            IsSubmenuOpenProperty = DependencyProperty.Register("IsSubmenuOpen", typeof(bool), typeof(HierarchicalComboBoxItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSubmenuOpenChanged, CoerceIsSubmenuOpen));
            // Reuses Selector.IsSelectedProperty through AddOwner, with a default of false and
            // two-way binding for this type.
            IsSelectedProperty = IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(HierarchicalComboBoxItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

            PopupPlacementTargetProperty = DependencyProperty.Register("PopupPlacementTarget", typeof(UIElement), typeof(HierarchicalComboBoxItem));
        }

        /// <summary>
        /// Internal, so within this assembly items come from the container overrides, which pass
        /// parent, placement option and placement mode along.
        /// </summary>
        internal HierarchicalComboBoxItem(IHierarchical parent, PlacementTargetOption placementTargetOption, PlacementMode placementMode)
        {
            _parent = parent;
            _placementTargetOption = placementTargetOption;
            SecondPlacement = placementMode;
            Loaded += HierarchicalComboBoxItem_Loaded;
        }

        /// <summary>
        /// With ParentContainer, the popup is placed against the child of the parent's PART_Popup.
        /// This requires the parent to be a Control whose template holds a Popup with that name;
        /// for a nested item the parent is the enclosing item. Any other option places it against
        /// the item itself.
        /// </summary>
        private void HierarchicalComboBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (_placementTargetOption == PlacementTargetOption.ParentContainer)
            {
                var popup = ((Control)_parent).Template.FindName("PART_Popup", (FrameworkElement)_parent) as Popup;
                PopupPlacementTarget = popup.Child;
            }
            else
            {
                PopupPlacementTarget = this;
            }
        }

        [Browsable(false), Category("Appearance")]
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedPropertyKey, value); }
        }

        [Category("Appearance"), Bindable(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSubmenuOpen
        {
            get { return (bool)GetValue(IsSubmenuOpenProperty); }
            set { SetValue(IsSubmenuOpenProperty, value); }
        }

        internal bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal UIElement PopupPlacementTarget
        {
            get { return (UIElement)GetValue(PopupPlacementTargetProperty); }
            set { SetValue(PopupPlacementTargetProperty, value); }
        }

        internal static readonly DependencyProperty SecondPlacementProperty;
        internal PlacementMode SecondPlacement
        {
            get
            {
                return (System.Windows.Controls.Primitives.PlacementMode)GetValue(SecondPlacementProperty);
            }
            set
            {
                SetValue(SecondPlacementProperty, value);
            }
        }

        private static void OnIsSubmenuOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceIsSubmenuOpen(DependencyObject d, object value)
        {
            return value;
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Children share this item's placement option and SecondPlacement, and they report mouse
        /// entry to this item rather than to the combo box.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new HierarchicalComboBoxItem(this, _placementTargetOption, SecondPlacement);
        }


        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The event is marked handled, and then each item reports only to its own parent. A
            // nested item therefore updates its enclosing item's tracking, not the combo box's.
            e.Handled = true;
            if (_parent != null)
            {
                _parent.NotifyMouseEnter(this);
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Same logic as HierarchicalComboBox.NotifyMouseEnter, applied to this item's direct
        /// children. Example: entering child C1 (with children) and then child C2 opens C1, then
        /// highlights C2, unhighlights and closes C1, and records C2. This item's own highlight and
        /// submenu state stay under its parent's control.
        /// </summary>
        public void NotifyMouseEnter(HierarchicalComboBoxItem item)
        {
            if (!item.IsHighlighted)
            {
                item.IsHighlighted = true;
                if (_previouslyHighlightedItem != null && _previouslyHighlightedItem != item)
                {
                    _previouslyHighlightedItem.IsHighlighted = false;
                }
                _previouslyHighlightedItem = item;

            }

            if (!item.IsSubmenuOpen)
            {
                if (ExtensionsHelper.HasItems(item.ItemsSource))
                {
                    item.IsSubmenuOpen = true;
                }
                if (_previouslySelectedItem != null && (_previouslySelectedItem != item))
                {
                    _previouslySelectedItem.IsSubmenuOpen = false;
                }

                _previouslySelectedItem = item;

            }
        }
    }
}
