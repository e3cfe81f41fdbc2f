/*
 * A combo box whose drop-down shows nested groups. Each generated container is a
 * HierarchicalComboBoxItem that reports mouse entry back to its parent, so the parent highlights
 * one child at a time and opens the hovered child's submenu. Clicks are caught in the preview
 * mouse-up handler, which walks up the visual tree to the clicked item, sets SelectedItem to its
 * data context, raises SelectionMade and closes the drop-down; premium groups must first pass a
 * functionality availability check. SelectedItem is its own two-way dependency property, mirrored
 * onto the editable text box's DataContext. Search finds a group by identity anywhere in the
 * nested Groups tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VD.Core.Conversion;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using PelsaRex.UI.Helpers;

namespace PelsaRex.UI.Controls
{
    public class HierarchicalComboBox : ComboBox, IHierarchical
    {
        /// <summary>
        /// Passed to each item container when it is created. ParentContainer makes items place
        /// their popups against this control's PART_Popup child; any other value makes each item
        /// use itself. Defaults to Parent.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty;

        /// <summary>
        /// FirstPlacement defaults to Bottom and SecondPlacement to Right. SecondPlacement is
        /// handed to each top-level container, which passes it on to its own children.
        /// </summary>
        public static readonly DependencyProperty FirstPlacementProperty;
        public static readonly DependencyProperty SecondPlacementProperty;

        public static readonly DependencyProperty SelectedItemProperty;

        /// <summary>
        /// The new keyword hides ComboBox.SelectedItem, so code holding this control as a ComboBox
        /// or Selector reads the base selector's value, not this property.
        /// </summary>
        [Bindable(true)]
        public new object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }
        /// <summary>
        /// Found by name in OnApplyTemplate; it stays null until the template is applied.
        /// </summary>
        private TextBox PART_EditableTextBox = null;

        /// <summary>
        /// Raised after a click has set SelectedItem and before the drop-down is closed.
        /// </summary>
        public event EventHandler SelectionMade;

        public PlacementMode SecondPlacement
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

        public PlacementMode FirstPlacement
        {
            get
            {
                return (System.Windows.Controls.Primitives.PlacementMode)GetValue(FirstPlacementProperty);
            }
            set
            {
                SetValue(FirstPlacementProperty, value);
            }
        }

        public PlacementTargetOption PlacementTarget
        {
            get
            {
                return (PlacementTargetOption)GetValue(PlacementTargetProperty);
            }
            set
            {
                SetValue(PlacementTargetProperty, value);
            }
        }

        /// <summary>
        /// _previouslySelectedItem is the top-level item last entered while its submenu was closed,
        /// and _previouslyHighlightedItem the one last highlighted. NotifyMouseEnter uses them to
        /// switch the previous item off.
        /// </summary>
        private HierarchicalComboBoxItem _previouslySelectedItem;
        private HierarchicalComboBoxItem _previouslyHighlightedItem;

        static HierarchicalComboBox()
        {
            PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(PlacementTargetOption), typeof(HierarchicalComboBox), new PropertyMetadata(PlacementTargetOption.Parent));
            FirstPlacementProperty = DependencyProperty.Register("FirstPlacement", typeof(PlacementMode), typeof(HierarchicalComboBox), new PropertyMetadata(PlacementMode.Bottom));
            SecondPlacementProperty = DependencyProperty.Register("SecondPlacement", typeof(PlacementMode), typeof(HierarchicalComboBox), new PropertyMetadata(PlacementMode.Right));
            SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(HierarchicalComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));
            // Makes the control look up a default style keyed on its own type rather than on
            // ComboBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HierarchicalComboBox), new FrameworkPropertyMetadata(typeof(HierarchicalComboBox)));
        }

        public HierarchicalComboBox()
        {
            Loaded += HierarchicalComboBox_Loaded;
        }

        /// <summary>
        /// Runs for the setter and for bindings alike. The text box is null until the template is
        /// applied, and OnApplyTemplate copies the value over then.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = ((HierarchicalComboBox)d).PART_EditableTextBox;
            if (box != null)
            {
                box.DataContext = e.NewValue;
            }
        }

        private void HierarchicalComboBox_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each generated item gets this control as parent, so its mouse entry reaches
        /// NotifyMouseEnter here. It copies PlacementTarget and SecondPlacement at creation, so
        /// later changes to those properties do not reach containers that already exist.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new HierarchicalComboBoxItem(this, PlacementTarget, SecondPlacement);
        }

        /// <summary>
        /// Drop-down state as toggled by clicks on a TextBlock that lies outside any item.
        /// </summary>
        private bool isOpen = false;
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            isMouseCaptured = false;
            base.OnMouseLeave(e);
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            isMouseCaptured = true;
            base.OnMouseEnter(e);
        }


        /// <summary>
        /// Highlighting and submenu opening are tracked separately. The entered item is highlighted
        /// and the previously highlighted one cleared. If its submenu is closed, it opens only when
        /// ItemsSource has items, but the previously opened item is closed either way. Example:
        /// hover A (has children), then B (none): A opens; then B is highlighted, A is
        /// unhighlighted and closed, and B becomes _previouslySelectedItem without a submenu.
        /// </summary>
        public void NotifyMouseEnter(HierarchicalComboBoxItem item)
        {
            Debug.WriteLine(">>>>>>>>>>>>>>>>>>>>>>> NotifyMouseEnter >>>> " + item.ToString());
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

        /// <summary>
        /// Before the base opens the list, each group in the conversion profile manager re-raises
        /// change notifications for SelectableOrHasGroups and HasGroups. Bindings on those
        /// properties are therefore re-read every time the drop-down opens.
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {
            foreach (ProfileGroup item in ConversionProfileManager.Instance.Groups)
            {
                item.NotifyPropertyChanged("SelectableOrHasGroups");
                item.NotifyPropertyChanged("HasGroups");
            }
            base.OnDropDownOpened(e);

        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            // isOpen is reset only when the pointer is outside the control. When the list closes
            // from inside, the TextBlock toggle in OnPreviewMouseLeftButtonUp keeps its own value.
            if (!isMouseCaptured)
            {
                isOpen = false;
            }
            base.OnDropDownClosed(e);
        }
        private readonly List<string> strlist = new List<string>();
        /// <summary>
        /// Selection happens on button release. The clicked element is walked up to its
        /// HierarchicalComboBoxItem. If CanBeSelect is true, its DataContext becomes SelectedItem,
        /// SelectionMade fires, the drop-down closes, and the base handler is skipped. An item with
        /// CanBeSelect false selects nothing and falls through to the base handler.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (e.OriginalSource is UIElement)
            {
                UIElement uie = e.OriginalSource as UIElement;
                HierarchicalComboBoxItem comboItem = FindVisualParent<HierarchicalComboBoxItem>(uie);
                if (comboItem != null)
                {
                    if (comboItem.CanBeSelect)
                    {
                        e.Handled = false;
                        if ((comboItem.DataContext is ProfileGroup))
                        {
                            ProfileGroup profileGroup = comboItem.DataContext as ProfileGroup;
                            // A premium group is selected only when the availability check for the
                            // subscription-plan conversion profile passes. Otherwise the event is
                            // marked handled and nothing changes.
                            if (profileGroup.IsPremium)
                            {
                                if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.SubscriptionPlanConversionProfile, true))
                                {
                                    SelectedItem = comboItem.DataContext;
                                }
                                else
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        // Reached by non-premium groups, by data that is not a ProfileGroup, and
                        // by premium groups that passed the check.
                        SelectedItem = comboItem.DataContext;

                        if (SelectionMade != null)
                        {
                            SelectionMade(this, new EventArgs());
                        }
                        IsDropDownOpen = false;
                        return;
                    }
                }
                else if ((comboItem == null) && (e.OriginalSource is TextBlock))
                {
                    // A click on a TextBlock outside any item toggles the drop-down from isOpen
                    // rather than from IsDropDownOpen. Any exception thrown while setting it is
                    // swallowed.
                    try
                    {
                        IsDropDownOpen = !isOpen;

                        isOpen = !isOpen;
                    }
                    catch { }
                }
            }
            base.OnPreviewMouseLeftButtonUp(e);

        }


        /// <summary>
        /// Starts with the element itself, so an element that is already a T is returned. It climbs
        /// through VisualTreeHelper.GetParent and returns null once a parent is null or not a
        /// UIElement.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Flattens ItemsSource together with every nested Groups collection and returns the first
        /// group whose Identity equals identify, or null if none matches. Any exception, such as an
        /// ItemsSource that cannot be cast to IEnumerable&lt;ProfileGroup&gt;, also gives null.
        /// </summary>
        public ProfileGroup Search(string identify)
        {
            try
            {
                var col = Enumerable.FirstOrDefault(((IEnumerable<ProfileGroup>)this.ItemsSource).Flatten((ProfileGroup profile) => profile.Groups), (ProfileGroup profile) => profile.Identity == identify);
                return col;
            }
            catch
            {
                return null;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a TextBox named PART_EditableTextBox, because the next
            // line assigns to it without a null check.
            PART_EditableTextBox = this.Template.FindName("PART_EditableTextBox", this) as TextBox;
            PART_EditableTextBox.DataContext = SelectedItem;
        }
        /// <summary>
        /// Set on mouse enter and cleared on mouse leave, so it records whether the pointer is over
        /// the control; OnDropDownClosed reads it.
        /// </summary>
        private bool isMouseCaptured= false;
    }
}
