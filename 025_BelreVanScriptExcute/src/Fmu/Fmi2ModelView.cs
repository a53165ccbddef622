/*
 * Turns one ScalarVariable into a display row with its position, name, description, direction,
 * type name and start value. Causality decides the direction and whether the row starts checked.
 * The runtime type of the variable's child element decides the type label and how its start value
 * becomes text. Port and interface-block fields always start as None and are left for callers to
 * change.
 */
using System;
using System.Globalization;

namespace BelreVan.ScriptExcute.Fmu
{
    public class Fmi2ModelView
    {
        internal Fmi2ModelView(ScalarVariable scalar, int index)
        {
            Index = index;
            Name = scalar.Name;
            Description = scalar.Description;
            AsPort = AsPortEnum.None;
            InterfaceBlock = "None";
            // Only "output" and "input" get a direction and a checked row; every other causality,
            // such as parameter or local, becomes "N/A" and unchecked.
            switch (scalar.Causality)
            {
                case "output":
                    Direction = "out";
                    Check = true;
                    break;
                case "input":
                    Direction = "in";
                    Check = true;
                    break;
                default:
                    Direction = "N/A";
                    Check = false;
                    break;
            }

            // An Fmi2Enumeration child, or any other type, falls to the default case, giving type
            // "N/A" and an empty default value.
            switch (scalar.Child)
            {
                case Fmi2Real real:
                    Type = "Real";
                    // Formatting uses the current culture, so a start of 0.5 shows as "0,5" under
                    // a comma-decimal culture.
                    DefaultValue = real.Start.ToString(CultureInfo.CurrentCulture);
                    break;
                case Fmi2Boolean boolean:
                    Type = "Boolean";
                    DefaultValue = boolean.Start.ToString();
                    break;
                case Fmi2Integer integer:
                    Type = "Integer";
                    DefaultValue = integer.Start.ToString();
                    break;
                case Fmi2String text:
                    Type = "String";
                    // This is null when the element had no start attribute, since Fmi2String keeps
                    // the raw attribute value.
                    DefaultValue = text.Start;
                    break;
                default:
                    Type = "N/A";
                    DefaultValue = string.Empty;
                    break;
            }
        }

        public int Index { get; set; }

        public bool Check { get; set; }

        public string Direction { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public AsPortEnum AsPort { get; set; }

        public string InterfaceBlock { get; set; }

        public string DefaultValue { get; set; }


    }
}
