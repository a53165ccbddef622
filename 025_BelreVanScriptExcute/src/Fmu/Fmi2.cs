using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{

    #region Variable types
    /// <summary>
    /// Parsed view of a Real variable element. Every attribute is optional: a missing or blank one
    /// becomes a fixed default rather than null or an error.
    /// </summary>
    public class Fmi2Real
    {
        /// <summary>
        /// Numbers go through Convert with the invariant culture's format. Non-blank text that
        /// does not parse throws FormatException and stops the whole element.
        /// </summary>
        internal Fmi2Real(XElement element)
        {
            Quantity = element.Attribute("quantity")?.Value;
            Unit = element.Attribute("unit")?.Value;
            DisplayUnit = element.Attribute("displayUnit")?.Value;
            // This line has no blank check. A missing attribute gives false, because
            // Convert.ToBoolean(null) is false, but an empty or whitespace value throws. Only
            // "true" or "false" in any case are accepted; "1" or "0" throw.
            RelativeQuantity = Convert.ToBoolean(element.Attribute("relativeQuantity")?.Value);
            // A blank nominal becomes 0, so 0 cannot be told apart from "not given".
            Nominal = string.IsNullOrWhiteSpace(element.Attribute("nominal")?.Value) ? 0 : Convert.ToDouble(element.Attribute("nominal")?.Value, CultureInfo.InvariantCulture);
            // The && short-circuits, so Convert.ToBoolean only sees non-blank text; missing or
            // blank gives false.
            Unbounded = !string.IsNullOrWhiteSpace(element.Attribute("unbounded")?.Value) && Convert.ToBoolean(element.Attribute("unbounded")?.Value);
            DeclaredType = element.Attribute("declaredType")?.Value;
            // Parsed as a double even though it refers to another variable; blank gives 0.0.
            Derivative = string.IsNullOrWhiteSpace(element.Attribute("derivative")?.Value) ? 0.0 : Convert.ToDouble(element.Attribute("derivative")?.Value, CultureInfo.InvariantCulture);
            Reinit = !string.IsNullOrWhiteSpace(element.Attribute("reinit")?.Value) && Convert.ToBoolean(element.Attribute("reinit")?.Value);

            // The constructor always assigns Min and Max, so the double.MinValue/MaxValue
            // initializers below never survive. An absent min becomes int.MinValue = -2147483648,
            // and an absent max becomes int.MaxValue = 2147483647.
            Min = string.IsNullOrWhiteSpace(element.Attribute("min")?.Value) ? int.MinValue : Convert.ToDouble(element.Attribute("min")?.Value, CultureInfo.InvariantCulture);
            Max = string.IsNullOrWhiteSpace(element.Attribute("max")?.Value) ? int.MaxValue : Convert.ToDouble(element.Attribute("max")?.Value, CultureInfo.InvariantCulture);
            // A blank start becomes 0.
            Start = string.IsNullOrWhiteSpace(element.Attribute("start")?.Value) ? 0 : Convert.ToDouble(element.Attribute("start")?.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// value is physical quantity, for example “Position”, “ForceVolumic”. Tools might use this information for example for default units in plotting tools
        /// </summary>
        public string Quantity { get; private set; }

        /// <summary>
        /// unit of value, only the non-scaled unit, with predefined units as in chapter “Units”.
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// suggested default unit for display purposes. It is assumed that there is a linear transformation between unit and displayUnit: value[displayUnit] = ((value[unit] - offset) / factor)
        /// The units to do the conversion have to be from the corresponding element in “UnitDefinitions”.
        /// </summary>
        public string DisplayUnit { get; private set; }

        /// <summary>
        /// boolean, default=false
        /// If true, declaredType is a relative quantity without a unit. The offset-attribute of unit (see chapter “Units”) has to be ignored, i.e., assumed to be zero.
        /// <example>
        /// Relative end time with respect to a reference time tcur:
        /// <font color="#00FF00">&lt;Real name="time.tend" declaredType="Modelica.SIunits.Time" start="0" relativeQuantity="true"/&gt;</font>
        /// <font color="#FF0000">&lt;SimpleType name="Modelica.SIunits.Time"&gt;</font>
        /// <font color="#FFFF00">&lt;Real quantity="Time" unit="s" displayUnit="min"/&gt;</font>
        /// <font color="#FF0000">&lt;/SimpleType&gt;</font>
        /// the absolute stop time value with respect to tcur therefore is <font color="#00FF00">"time.tend"</font> + tcur.
        /// </example>
        /// </summary>
        public bool RelativeQuantity { get; private set; }

        /// <summary>
        /// double, optional
        /// Nominal value of variable, if not defined a default value has to be computed.
        /// </summary>
        public double Nominal { get; private set; }

        /// <summary>
        /// boolean, optional
        /// This attribute is an indication for models with states for the tool chain on which side of the equality sign the variable appears best.
        /// If unbounded = <font color="#00FF00">true</font>, then variable can appear on the left hand side, for example it does not appear within a div operator and it does not appear within an if-condition.
        /// <example><font color="#00FF00">&lt;Real name="L.phi" unbounded="true"/&gt;</font></example>
        /// If unbounded = <font color="#FF0000">false</font>, variable must appear on the right hand side.
        /// </summary>
        public bool Unbounded { get; private set; }

        /// <summary>
        /// string, optional
        /// This attribute exists for ScalarVariable of type Real, Integer, Enumeration, Boolean and String. If a ScalarVariable has a non-empty declaredType, it means that this variable can be associated with a user-defined, unit/display-unit/nominal/min/max/relativeQuantity information.
        /// The name of the user-defined type has to be defined in element TypeDefinitions of ModelDescription and “declaredType” refers to this name.
        /// <example>
        /// <font color="#FF0000">&lt;SimpleType name="Modelica.SIunits.Angle"&gt;</font>
        /// <font color="#FFFF00">&lt;Real quantity="Angle" unit="rad"/&gt;</font>
        /// <font color="#FF0000">&lt;/SimpleType&gt;</font>
        /// <font color="#00FF00">&lt;Real name="inertia1.phi" unit="rad" declaredType="Modelica.SIunits.Angle"/&gt;</font>
        /// </example>
        /// If the definition of the ScalarVariable contains an element that is a considered in the declaredType (e.g. the unit), it shall overwrite the defined element in the TypeDefinitions and is therefore not allowed to change the type of the variable, e.g. from linear to angle is forbidden.
        /// <example>
        /// <font color="#00FF00">&lt;Real name="inertia1.phi" unit="mm" declaredType="Modelica.SIunits.Angle"/&gt;</font>
        /// not allowed because change of type due to redefinition of unit to linear position.
        /// </example>
        /// </summary>
        public string DeclaredType { get; private set; }

        /// <summary>
        /// double, optional
        /// The attribute defines the start value of the ScalarVariable.This value will be set after the instantiation of the model.
        /// </summary>
        public double Start { get; }

        /// <summary>
        /// int, default=<font color="#00FF00">0</font>
        /// If this variable is a derivative, then the value of the attribute refers to the state variable by defining the ScalarVariable->Name.For example, if
        /// the state variable with ScalarVariable->Name="x" is derived, then derivative="x" should be used.
        /// <example>
        /// if <font color="#00FF00">der(x) := cos(time)</font> then
        /// <font color="#00FF00">&lt;Real valueReference="2" name="y_ref" derivative="1"/&gt;</font>
        /// </example>
        /// </summary>
        public double Derivative { get; private set; }

        /// <summary>
        /// boolean, default=<font color="#00FF00">false</font>
        /// if "true", the variable can be reinitialized during Event mode and the state of the FMU is the previous state before reinitialization. (This is normally required for differentiated discontinuous variables).
        /// </summary>
        public bool Reinit { get; private set; }

        /// <summary>
        /// double, optional
        /// Minimum value of the variable used for model evaluation.
        /// </summary>
        public double Min { get; private set; } = double.MinValue;

        /// <summary>
        /// double, optional
        /// Maximum value of the variable used for model evaluation.
        /// </summary>
        public double Max { get; private set; } = double.MaxValue;
    }
    /// <summary>
    /// Parsed view of an Integer variable element, with the same blank-to-default rules as
    /// Fmi2Real.
    /// </summary>
    public class Fmi2Integer
    {
        internal Fmi2Integer(XElement element)
        {
            Quantity = element.Attribute("quantity")?.Value;
            DeclaredType = element.Attribute("declaredType")?.Value;
            // Convert.ToInt32 throws OverflowException for text outside the Int32 range, e.g.
            // "3000000000". Blank min gives int.MinValue.
            Min = string.IsNullOrWhiteSpace(element.Attribute("min")?.Value) ? int.MinValue : Convert.ToInt32(element.Attribute("min")?.Value);
            // Max is always set here, so its int.MinValue initializer is never what callers see. A
            // blank max gives int.MaxValue.
            Max = string.IsNullOrWhiteSpace(element.Attribute("max")?.Value) ? int.MaxValue : Convert.ToInt32(element.Attribute("max")?.Value);
            // A blank start gives 0.
            Start = string.IsNullOrWhiteSpace(element.Attribute("start")?.Value) ? 0 : Convert.ToInt32(element.Attribute("start")?.Value);
        }

        /// <summary>
        /// string, optional
        /// Quantity of the variable.
        /// In Modelica, the quantity can be defined by an enumeration.
        /// </summary>
        public string Quantity { get; private set; }

        /// <summary>
        /// string, optional
        /// The variable is associated with a linear - TypeDefinition for definition.
        /// </summary>
        public string DeclaredType { get; private set; }

        /// <summary>
        /// int, optional
        /// Minimum value of the variable used for model evaluation.
        /// </summary>
        public int Min { get; private set; } = int.MinValue;

        /// <summary>
        /// int, optional
        /// Maximum value of the variable used for model evaluation.
        /// </summary>
        public int Max { get; private set; } = int.MinValue;

        /// <summary>
        /// int, optional
        /// The attribute defines the start value of the ScalarVariable.This value will be set after the instantiation of the model.
        /// </summary>
        public int Start { get; }
    }
    /// <summary>
    /// Integer-valued enumeration variable plus the Item children it lists.
    /// </summary>
    public class Fmi2Enumeration
    {
        /// <summary>
        /// One named entry of an enumeration.
        /// </summary>
        public class Fmi2EnumerationItem
        {
            internal Fmi2EnumerationItem(XElement element)
            {
                Name = element.Attribute("name")?.Value;
                // A blank value gives 0, so several items without a value all share 0. Duplicates
                // are not detected.
                Value = string.IsNullOrWhiteSpace(element.Attribute("value")?.Value) ? 0 : Convert.ToInt32(element.Attribute("value")?.Value);
                Description = element.Attribute("description")?.Value;
            }

            /// <summary>
            /// string
            /// displayed menu entry, has to be unique for all Items
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// int, required
            /// the values the menu entry represents
            /// </summary>
            public int Value { get; private set; }

            /// <summary>
            /// string, optional
            /// description of menu entry, can for instance be used in tooltip
            /// </summary>
            public string Description { get; private set; }
        }
        internal Fmi2Enumeration(XElement element)
        {
            Quantity = element.Attribute("quantity")?.Value;
            DeclaredType = element.Attribute("declaredType")?.Value;
            Min = string.IsNullOrWhiteSpace(element.Attribute("min")?.Value) ? int.MinValue : Convert.ToInt32(element.Attribute("min")?.Value);
            Max = string.IsNullOrWhiteSpace(element.Attribute("max")?.Value) ? int.MaxValue : Convert.ToInt32(element.Attribute("max")?.Value);
            Start = string.IsNullOrWhiteSpace(element.Attribute("start")?.Value) ? 0 : Convert.ToInt32(element.Attribute("start")?.Value);

            // Elements returns only direct Item children, kept in document order. Names are not
            // checked for uniqueness here.
            foreach (var item in element.Elements("Item"))
            {
                Items.Add(new Fmi2EnumerationItem(item));
            }
        }

        /// <summary>
        /// string, optional
        /// Quantity of the variable. In Modelica, the quantity can be defined by an enumeration.
        /// </summary>
        public string Quantity { get; private set; }

        /// <summary>
        /// string, optional
        /// The variable is associated with a linear - TypeDefinition for definition.
        /// </summary>
        public string DeclaredType { get; private set; }

        /// <summary>
        /// int, optional
        /// Minimum value of the variable used for model evaluation.
        /// </summary>
        public int Min { get; private set; }

        /// <summary>
        /// int, optional
        /// Maximum value of the variable used for model evaluation.
        /// </summary>
        public int Max { get; private set; }

        /// <summary>
        /// int, optional
        /// The attribute defines the start value of the ScalarVariable.This value will be set after the instantiation of the model.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// Created with the object, so it is empty, never null, when there are no Item children.
        /// </summary>
        public System.Collections.Generic.List<Fmi2EnumerationItem> Items { get; } = new System.Collections.Generic.List<Fmi2EnumerationItem>();
    }

    /// <summary>
    /// Boolean variable; only declaredType and start are read.
    /// </summary>
    public class Fmi2Boolean
    {
        internal Fmi2Boolean(XElement element)
        {
            DeclaredType = element.Attribute("declaredType")?.Value;
            // A missing or blank start gives false. Any non-blank text other than true/false
            // throws FormatException.
            Start = !string.IsNullOrWhiteSpace(element.Attribute("start")?.Value) && Convert.ToBoolean(element.Attribute("start")?.Value);
        }

        /// <summary>
        /// string, optional
        /// The variable is associated with a linear - TypeDefinition for definition.
        /// </summary>
        public string DeclaredType { get; private set; }

        /// <summary>
        /// boolean, optional
        /// The attribute defines the start value of the ScalarVariable.This value will be set after the instantiation of the model.
        /// </summary>
        public bool Start { get; set; }
    }

    /// <summary>
    /// String variable; start text is kept as written.
    /// </summary>
    public class Fmi2String
    {
        internal Fmi2String(XElement element)
        {
            DeclaredType = element.Attribute("declaredType")?.Value;
            // Null when the attribute is absent, and "" when it is present but empty.
            Start = element.Attribute("start")?.Value;
        }

        /// <summary>
        /// string, optional
        /// The variable is associated with a linear - TypeDefinition for definition.
        /// </summary>
        public string DeclaredType { get; private set; }

        /// <summary>
        /// string, optional
        /// The attribute defines the start value of the ScalarVariable.This value will be set after the instantiation of the model.
        /// </summary>
        public string Start { get; set; }
    }

    #endregion

    /// <summary>
    /// Outputs, derivatives and initial unknowns read from a ModelStructure element. Each list
    /// stays empty when its section is absent.
    /// </summary>
    public class ModelStructure
    {
        /// <summary>
        /// allowed to contain Unknown elements, defines exact order and dependencies of output top-level variables.
        /// </summary>
        public System.Collections.Generic.List<Unknown> Outputs { get; } = new System.Collections.Generic.List<Unknown>();

        /// <summary>
        /// allowed to contain Unknown elements, defines exact order and dependencies of output variables, if it contains derivatives of state variables.
        /// </summary>
        public System.Collections.Generic.List<Unknown> Derivatives { get; } = new System.Collections.Generic.List<Unknown>();

        /// <summary>
        /// allowed to contain Unknown elements, defines exact order and dependencies of variables which are unknown after initialization.
        /// </summary>
        public System.Collections.Generic.List<Unknown> InitialUnknowns { get; } = new System.Collections.Generic.List<Unknown>();

        internal ModelStructure(XElement element)
        {
            // Element returns null for a missing section, so ?. yields a null sequence and the
            // null check skips the loop.
            var unknownList = element.Element("Outputs")?.Elements("Unknown");
            if (unknownList != null)
                foreach (XElement unknown in unknownList)
                {
                    Outputs.Add(new Unknown(unknown));
                }

            unknownList = element.Element("Derivatives")?.Elements("Unknown");
            if (unknownList != null)
                foreach (var unknown in unknownList)
                {
                    Derivatives.Add(new Unknown(unknown));
                }

            unknownList = element.Element("InitialUnknowns")?.Elements("Unknown");
            if (unknownList != null)
                foreach (var unknown in unknownList)
                {
                    InitialUnknowns.Add(new Unknown(unknown));
                }
        }
    }

    /// <summary>
    /// One Unknown entry, referring to a variable by index with optional dependency lists.
    /// </summary>
    public class Unknown
    {
        internal Unknown(XElement element)
        {
            // A blank index gives 0. Convert.ToUInt32 throws OverflowException for negative text
            // such as "-1".
            Index = string.IsNullOrWhiteSpace(element.Attribute("index")?.Value) ? 0 : Convert.ToUInt32(element.Attribute("index")?.Value);
            // Kept as raw text: null when the attribute is absent and "" when present but empty,
            // which the summary gives different meanings.
            Dependencies = element.Attribute("dependencies")?.Value;
            DependenciesKind = element.Attribute("dependenciesKind")?.Value;
        }

        /// <summary>
        /// int, required
        /// Value reference to the known variable.
        /// </summary>
        public uint Index { get; private set; }

        /// <summary>
        /// space separated list of ints, optional
        /// If present, the content may contain value references to ModelVariables.
        /// Values of other variable are not taken into account to compute the knownVariable, i.e.value changes in these variables does not notice that the knownVariable may be affected.
        /// If the attribute is present, but the attribute value is the empty string "", then the Unknown depends on no other variables.
        /// Unknowns that are not explicitly listed in ModelStructure->Output or ModelStructure->InitialUnknowns and that do not have a dependencies attribute shall be evaluated as if all known variables belonged to the dependency set.
        /// </summary>
        public string Dependencies { get; private set; }

        /// <summary>
        /// space separated list of enumeration, optional
        /// Defines the functional dependency of the Unknown-element from Knows.The content of the attribute has to be a list (separated by space) of enumerations from the following list:
        /// <font color="#00FF00">constant</font> (i.e. independent of anything),<font color="#00FF00">fixed</font> (i.e. fixed after initialization, e.g. parameter), <font color="#00FF00">tunable</font> (i.e. tunable), <font color="#00FF00">discrete</font> (i.e. from delayed,discrete variables), and <font color="#00FF00">dependent</font> (i.e. from continuous - time variables).
        /// </summary>
        public string DependenciesKind { get; private set; }
    }
}
