// Stand-in for System.Windows.Interactivity (Blend SDK behaviours): the targeted trigger action
// base class only. Nothing attaches actions to triggers here; the target is the TargetObject.
namespace System.Windows.Interactivity
{
    public abstract class TargetedTriggerAction<T> : Freezable where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(TargetedTriggerAction<T>), new PropertyMetadata(null));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        protected T Target
        {
            get { return TargetObject as T; }
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
