/*
 * Marks fields, parameters, properties or return values as application settings; the parameterless
 * constructor leaves Group at its enum default.
 */
using System;
using VD.Core.Enums;

namespace VD.Core.Settings
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public class ApplicationSettingsAttribute : Attribute
    {
        public ApplicationSettingsAttribute() { }
        public ApplicationSettingsAttribute(ApplicationSettingsGroup group) { this.Group = group; }

        public ApplicationSettingsGroup Group { get; set; }
    }
}
