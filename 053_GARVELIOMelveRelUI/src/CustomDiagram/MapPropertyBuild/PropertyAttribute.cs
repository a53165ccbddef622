/*
 * Flattens an object's DisplayName-marked public properties into a dictionary of CustomProperty
 * editor rows by recursive reflection. GetMapProperty clears one shared static dictionary and lets
 * CustomPropertyData walk the object. The walk descends into each marked property's value before
 * listing the property itself, and PropertyToDic writes a row only when a Category is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;

namespace GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild
{
    public class PropertyAttribute
    {
        /// <summary>
        /// Shared by every call: GetMapProperty returns this same instance, so a result kept from
        /// an earlier call is emptied and refilled by the next one.
        /// </summary>
        private static Dictionary<string, CustomProperty> ListCustomProperty = new Dictionary<string, CustomProperty>();

        public static Dictionary<string, CustomProperty> GetMapProperty(object obj,bool isShape)
        {
            ListCustomProperty.Clear();
            CustomPropertyData(obj, out string str);
            return ListCustomProperty;
        }


        private static bool CustomPropertyData(object obj, out string str)
        {
            if (obj != null && TryGetBrowsableProperties(obj, out var properties))
            {
                var sb = new System.Text.StringBuilder();

                foreach (var property in properties)
                {
                    var propertyDisplayName = GetDisplayName(property);
                    var propertyDescription = GetDescription(property);
                    var propertyCategory = GetCategory(property);

                    // Properties without a DisplayName are skipped entirely, which also stops
                    // recursion into the members of framework values such as strings or colors.
                    if (!string.IsNullOrEmpty(propertyDisplayName))
                    {
                        var customProperty = property.GetValue(obj);
                        // The recursive call first adds the value's own marked members to the
                        // dictionary. Either way, the property itself is listed only when its
                        // value is non-null, so a null nested object contributes nothing.
                        if (CustomPropertyData(customProperty, out str)&&!string.IsNullOrEmpty(str))
                        {
                            PropertyToDic(property.Name, propertyDisplayName, propertyDescription, propertyCategory, customProperty);
                        }
                        else if (customProperty != null)
                        {
                            PropertyToDic(property.Name, propertyDisplayName, propertyDescription, propertyCategory, customProperty);

                        }
                    }
                }
                str = sb.ToString();
                return true;
            }
            str = null;
            return false;
        }


        private static string GetDisplayName(PropertyInfo property)
        {
            return TryGetAttribute<System.ComponentModel.DisplayNameAttribute>(property, out var attr) ? attr.DisplayName : string.Empty;
        }

        private static string GetDescription(PropertyInfo property)
        {
            return TryGetAttribute<System.ComponentModel.DescriptionAttribute>(property, out var attr) ? attr.Description : string.Empty;
        }

        private static string GetCategory(PropertyInfo property)
        {
            return TryGetAttribute<System.ComponentModel.CategoryAttribute>(property, out var attr) ? attr.Category : string.Empty;
        }

        private static bool TryGetAttribute<T>(PropertyInfo property, out T attribute) where T : Attribute
        {
            // Only the first matching attribute is used; with none, the Get helpers return an
            // empty string.
            var attrs = property.GetCustomAttributes<T>(false);
            if (attrs is not null && attrs.Count() > 0)
            {
                attribute = attrs.First();
                return true;
            }

            attribute = default;

            return false;
        }

        private static bool TryGetBrowsableProperties(object obj, out List<PropertyInfo> properties)
        {
            properties = GetProperties(obj).ToList();

            // For any non-null obj this is true, possibly with an empty list, because reflection
            // returns an empty array when a type has no public instance properties.
            return properties is not null;
        }
        private static List<PropertyInfo> GetProperties(object obj)
        {
            var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);

            return properties is null ? null : properties.ToList();
        }

        private static void PropertyToDic(string propertyName, string displayName, string groupName, string controlType, object propertyValue)
        {
            // A row is written only when a Category supplied a control type, so marked properties
            // without one, such as nested setting objects, are dropped here.
            if (!string.IsNullOrEmpty(controlType))
            {
                var customProperty = new CustomProperty();
                customProperty.PropertyNameAs = displayName;
                customProperty.GroupName = groupName;
                customProperty.ControlType = controlType;
                customProperty.PropertyValue = propertyValue;
                // The fresh GUID prefix keeps keys unique when one property name occurs at several
                // nesting levels, e.g. LineColor in more than one setting class. As a result,
                // callers cannot look up rows by property name alone.
                var keyPrefix = Guid.NewGuid().ToString();
                ListCustomProperty.Add(keyPrefix+ "_" + propertyName, customProperty);

            }
        }

    }
}
