/*
 * Builds the in-memory form of an FMI 2.0 model description from its root XML element, with a
 * nested CoSimulation block for the co-simulation capabilities. The Fmi2Model constructor reads
 * the root attributes and hands the CoSimulation child to its own constructor. Only when a
 * ModelVariables element exists does it go on to fill the variables, units and type definitions
 * and to build the default experiment and model structure. All values are set once at
 * construction, and the lists are get-only properties whose contents stay mutable.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu
{
    public class Fmi2Model
    {

        /// <summary>
        /// Requires a non-null root and a CoSimulation child, since both are read without a null
        /// check. Without a ModelVariables element, the unit and type lists stay empty and
        /// DefaultExperiment and ModelStructure stay null.
        /// </summary>
        internal Fmi2Model(XElement element)
        {
            this.FmiVersion = element.Attribute("fmiVersion")?.Value;
            this.ModelName = element.Attribute("modelName")?.Value;
            this.Description = element.Attribute("description")?.Value;
            this.GenerationTool = element.Attribute("generationTool")?.Value;
            // An absent attribute gives DateTime.MinValue. A present one is parsed with the
            // current culture and throws FormatException if it cannot be read.
            this.GenerationDateAndTime = Convert.ToDateTime(element.Attribute("generationDateAndTime")?.Value);
            this.Guid = element.Attribute("guid")?.Value;
            this.Author = element.Attribute("author")?.Value;
            this.Version = element.Attribute("version")?.Value;
            this.CopyRight = element.Attribute("copyright")?.Value;
            this.License = element.Attribute("license")?.Value;
            // Only the exact, case-sensitive text "structured" selects Structured. An absent
            // attribute or any other value yields Flat.
            this.VariableNamingConvention = element.Attribute("variableNamingConvention")?.Value == "structured" ? VariableNamingConventionEnum.Structured : VariableNamingConventionEnum.Flat;
            // An absent attribute gives 0. Negative or non-numeric text throws.
            this.NumberOfEventIndicators = Convert.ToUInt32(element.Attribute("numberOfEventIndicators")?.Value);
            this.CoSimulation = new CoSimulation(element.Element("CoSimulation"));
            
            XElement modelVariablesElement = element.Element("ModelVariables");
            if (modelVariablesElement != null)
            {

                // Every child element becomes a ScalarVariable whatever its element name, in
                // document order, so list positions follow the XML.
                foreach (XElement modelVariableElement in modelVariablesElement?.Elements())
                {
                    this.ModelVariables.Add(new ScalarVariable(modelVariableElement));
                }

                XElement unitDefinitionsElement = element.Element("UnitDefinitions");
                if (unitDefinitionsElement != null && unitDefinitionsElement?.Elements() != null)
                {
                    foreach (XElement unitElement in unitDefinitionsElement?.Elements())
                    {
                        this.UnitDefinitions.Add(new Unit(unitElement));
                    }
                }

                XElement typeDefinitionsElement = element.Element("TypeDefinitions");
                if (typeDefinitionsElement != null && typeDefinitionsElement?.Elements() != null)
                {
                    foreach (XElement typeElement in typeDefinitionsElement?.Elements())
                    {
                        this.TypeDefinitions.Add(new SimpleType(typeElement));
                    }
                }

                // A missing DefaultExperiment element still yields an object, filled from that
                // constructor's fallback values.
                this.DefaultExperiment = new DefaultExperiment(element.Element("DefaultExperiment"));
                this.ModelStructure = new ModelStructure(element.Element("ModelStructure"));
            }
        }

        public enum VariableNamingConventionEnum
        {
            Flat,
            Structured
        }

        public string FmiVersion { get; private set; }
        public string ModelName { get; private set; }
        public string Description { get; private set; }
        public string GenerationTool { get; private set; }
        public DateTime GenerationDateAndTime { get; private set; }
        public string Guid { get; private set; }
        public string Author { get; private set; }
        public string Version { get; private set; }
        public string CopyRight { get; private set; }
        public string License { get; private set; }
        public VariableNamingConventionEnum VariableNamingConvention { get; private set; }
        public uint NumberOfEventIndicators { get; private set; }
        public CoSimulation CoSimulation { get; private set; }
        /// <summary>
        /// The three lists are created with the object, so they are never null. An absent section
        /// leaves its list empty.
        /// </summary>
        public List<ScalarVariable> ModelVariables { get; } = new List<ScalarVariable>();
        public List<Unit> UnitDefinitions { get; } = new List<Unit>();
        public List<SimpleType> TypeDefinitions { get; } = new List<SimpleType>();
        public ModelStructure ModelStructure { get; private set; }
        public DefaultExperiment DefaultExperiment { get; private set; }
    }

    public class CoSimulation
    {
        /// <summary>
        /// Each flag attribute that is absent or blank becomes false. A present value goes through
        /// Convert.ToBoolean, which accepts only "true" or "false" in any letter case, so "1"
        /// throws FormatException.
        /// </summary>
        internal CoSimulation(XElement element)
        {
            this.ModelIdentifier = element.Attribute("modelIdentifier")?.Value;
            this.NeedsExecutionTool = string.IsNullOrWhiteSpace((element.Attribute("needsExecutionTool")?.Value)) ? false : Convert.ToBoolean(element.Attribute("needsExecutionTool")?.Value);
            this.CanHandleVariableCommunicationStepSize = string.IsNullOrWhiteSpace((element.Attribute("canHandleVariableCommunicationStepSize")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canHandleVariableCommunicationStepSize")?.Value);
            this.CanInterpolateInputs = string.IsNullOrWhiteSpace((element.Attribute("canInterpolateInputs")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canInterpolateInputs")?.Value);
            // Absent or blank gives 0. Any other text must parse as a non-negative whole number,
            // or the constructor throws.
            this.MaxOutputDerivativeOrder = string.IsNullOrWhiteSpace((element.Attribute("maxOutputDerivativeOrder")?.Value)) ? 0 : Convert.ToUInt32(element.Attribute("maxOutputDerivativeOrder")?.Value);
            this.CanRunAsynChronuously = string.IsNullOrWhiteSpace((element.Attribute("canRunAsynchronuously")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canRunAsynchronuously")?.Value);
            this.CanBeInstantiatedOnlyOncePerProcess = string.IsNullOrWhiteSpace((element.Attribute("canBeInstantiatedOnlyOncePerProcess")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canBeInstantiatedOnlyOncePerProcess")?.Value);
            this.CanNotUseMemoryManagementFunctions = string.IsNullOrWhiteSpace((element.Attribute("canNotUseMemoryManagementFunctions")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canNotUseMemoryManagementFunctions")?.Value);
            this.CanGetAndSetFmuState = string.IsNullOrWhiteSpace((element.Attribute("canGetAndSetFMUstate")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canGetAndSetFMUstate")?.Value);
            this.CanSerializeFmuState = string.IsNullOrWhiteSpace((element.Attribute("canSerializeFMUstate")?.Value)) ? false : Convert.ToBoolean(element.Attribute("canSerializeFMUstate")?.Value);
            this.ProvidesDirectionalDerivative = string.IsNullOrWhiteSpace((element.Attribute("providesDirectionalDerivative")?.Value)) ? false : Convert.ToBoolean(element.Attribute("providesDirectionalDerivative")?.Value);
            
            // A missing SourceFiles element ends the constructor here with SourceFiles left empty.
            // This is the last step, so nothing else is skipped.
            var sourceFilesElements = element.Element("SourceFiles")?.Elements();
            if (sourceFilesElements == null) return;
            // Each child counts as a source file whatever its element name, and only its name
            // attribute is kept.
            foreach (var sourceFilesElement in sourceFilesElements)
            {
                SourceFiles.Add(new FmiSourceFile(sourceFilesElement));
            }
        }

        public class FmiSourceFile
        {
            public string Name { get; private set; }

            internal FmiSourceFile(XElement element)
            {
                this.Name = element.Attribute("name")?.Value;
            }
        }

        public string ModelIdentifier { get; private set; }
        /// <summary>
        /// Every flag defaults to false, so a reader cannot tell an absent attribute from an
        /// explicit false.
        /// </summary>
        public bool NeedsExecutionTool { get; private set; }
        public bool CanHandleVariableCommunicationStepSize { get; private set; }
        public bool CanInterpolateInputs { get; private set; }
        public uint MaxOutputDerivativeOrder { get; private set; }
        public bool CanRunAsynChronuously { get; private set; }
        public bool CanBeInstantiatedOnlyOncePerProcess { get; private set; }
        public bool CanNotUseMemoryManagementFunctions { get; private set; }
        public bool CanGetAndSetFmuState { get; private set; }
        public bool CanSerializeFmuState { get; private set; }
        public bool ProvidesDirectionalDerivative { get; private set; }
        public List<FmiSourceFile> SourceFiles { get; } = new List<FmiSourceFile>();
    }
}
