/*
 * Defines a class whose only member is an empty parameterless constructor.
 */
using System;
namespace TelmeLin.ViewControllers.Convert
{
    public class EditableTextDelegate
    {
        public EditableTextDelegate()
        {
        }
    }
}
