/*
 * Trigger action that assigns Value to a named property on TargetObject, or on the sender when no
 * target is set. PropertyName may be a dotted path: reflection reads the leading segments to reach
 * the object that owns the final property. A string Value is converted to that property's type,
 * and any other Value is assigned as is. Invoke passes the action's Target to Execute as the
 * sender, and Execute reports the outcome as a boxed bool.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;

namespace PelsaRex.UI.Helpers
{
    public class ChangePropertyAction : TargetedTriggerAction<object>
    {
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register("PropertyName", typeof(string), typeof(ChangePropertyAction), new PropertyMetadata());

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ChangePropertyAction), new PropertyMetadata());

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { base.SetValue(ChangePropertyAction.PropertyNameProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { base.SetValue(ChangePropertyAction.ValueProperty, value); }
        }

        /// <summary>
        /// Returns false when PropertyName is empty, when both target and sender are null, when a
        /// path segment yields null, or when the final property is not found. Otherwise it returns
        /// true after the assignment.
        /// </summary>
        public object Execute(object sender, object parameter)
        {
            if (!string.IsNullOrEmpty(this.PropertyName))
            {
                if (this.TargetObject == null && sender == null)
                    return false;

                var targetObject = this.TargetObject != null ? this.TargetObject : sender;//when target is set by user need to use it
                // Property lookups start from the sender's runtime type, even when the value is
                // assigned to TargetObject.
                Type type = sender.GetType();

                var fieldName = this.PropertyName;

                if (fieldName.Contains("."))
                {
                    var splitNesting = fieldName.Split('.');

                    // Every segment except the last is resolved. For example, "Options.Quality"
                    // reads Options from the target and then sets Quality on that object.
                    for (int i = 0; i < splitNesting.Length - 1; i++)
                    {
                        targetObject = type.GetProperty(splitNesting[i]).GetValue(targetObject);

                        if (targetObject != null)
                        {
                            type = targetObject.GetType();
                        }
                        else
                        {
                            // A null intermediate object stops the walk, and the method then
                            // returns false.
                            type = null;
                            break;
                        }
                    }

                    if (type != null)
                    {
                        fieldName = splitNesting[splitNesting.Length - 1];
                    }
                }

                if (type != null)
                {
                    PropertyInfo propertyInfo = type.GetProperty(fieldName);

                    if (propertyInfo != null)
                    {
                        object value = Value is string ? System.Convert.ChangeType(Value, propertyInfo.PropertyType) : Value;//doesn't allow to set string, therefor if Value is string convert it to appropriate type
                        propertyInfo.SetValue(targetObject, value);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }


        protected override void Invoke(object parameter)
        {
            this.Execute(base.Target, parameter);
        }
    }
}
