using System;
using System.Windows;
using System.Windows.Data;

namespace PelsaRex.UI.Helpers
{
    /// <summary>
    /// Provides a forwarder for property change notifications exposed by a
    /// DependencyProperty. This class provides a weak-reference listener for
    /// DependencyPropertyDescriptor.AddValueChanged, to allow consumers to
    /// not worry about leaking memory when using the
    /// DependencyPropertyDescriptor.AddValueChanged method. This class is
    /// useful when a binding is not suitable, or when a two-way binding is
    /// not desired.
    /// </summary>
    public sealed class WeakPropertyChangeNotifier : DependencyObject, IDisposable
    {
        /// <summary>
        /// Value mirrors the watched property through a one-way binding, and its change callback is
        /// what raises ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WeakPropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnPropertyChanged));

        private readonly WeakReference _propertySource;

        /// <summary>
        /// Initializes a new instance of the WeakPropertyChangeNotifier
        /// class that listens for changes on a DependencyProperty of a
        /// DependencyObject.
        /// </summary>
        /// <param name="propertySource">The source of the property changed
        /// event.This object must inherit from DependencyObject.</param>
        /// <param name="path">The property on propertySource.</param>
        /// <exception cref="ArgumentNullException">propertySource is null.-or-path is null.</exception>
        /// <exception cref="ArgumentException">path is not a valid path.-or-path resolves to a value that is not a DependencyProperty.</exception>
        public WeakPropertyChangeNotifier(DependencyObject propertySource, string path)
            : this(propertySource, new PropertyPath(path))
        {
        }

        /// <summary>
        /// Initializes a new instance of the WeakPropertyChangeNotifier
        /// class that listens for changes on a DependencyProperty of a
        /// DependencyObject.
        /// </summary>
        /// <param name="propertySource">The source of the property changed event.</param>
        /// <param name="property">The property on propertySource.</param>
        /// <exception cref="ArgumentNullException">propertySource is null.-or-property is null.</exception>
        public WeakPropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
            : this(propertySource, new PropertyPath(property))
        {
        }

        /// <summary>
        /// Initializes a new instance of the WeakPropertyChangeNotifier
        /// class that listens for changes on a DependencyProperty of a
        /// DependencyObject.
        /// </summary>
        /// <param name="propertySource">The source of the property changed event.</param>
        /// <param name="property">The property on propertySource.</param>
        /// <exception cref="ArgumentNullException">propertySource is null.-or-property is null.</exception>
        /// <exception cref="ArgumentException">property resolves to a value that is not a DependencyProperty.</exception>
        public WeakPropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // Only a weak reference is kept, so this notifier does not keep the source alive.
            _propertySource = new WeakReference(propertySource);

            // Set up data binding
            Binding binding = new Binding();
            binding.Path = property;
            // OneWay: changes flow from the source into Value only, and setting Value never writes
            // back to the source.
            binding.Mode = BindingMode.OneWay;
            binding.Source = propertySource;
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    // Returns null once the source has been collected.
                    return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// This event gets raised when the DependencyProperty changes.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The cast holds because this callback is registered only in the metadata of this type's
        /// own property.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeakPropertyChangeNotifier source = (WeakPropertyChangeNotifier)d;

            // The binding can push the first value during construction, before any handler is
            // attached, so an empty event must be tolerated.
            if (source.ValueChanged != null) source.ValueChanged(source, EventArgs.Empty);
        }

        [System.ComponentModel.Description("Returns/sets the value of the property")]
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Bindable(true)]
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Clearing the binding resets Value to its default of null, which itself raises
        /// ValueChanged if the last value was not null.
        /// </summary>
        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }

    }
}
