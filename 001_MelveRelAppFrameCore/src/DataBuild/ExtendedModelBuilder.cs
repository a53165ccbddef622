/*
 * Adds the derived properties declared by model customizations to data items and to schema
 * property lists, after whatever the caller already put there. Assemble and AssembleSchemaProperty
 * both resolve an item's metaclass and stereotypes, widen the stereotypes by their generalization
 * ancestors, and look up the customization that targets each id. In the Extension project
 * perspective they also add the derived properties of one fixed customization. ConverTo turns a
 * derived property specification into a schema property with an editor control, taken from a JSON
 * expression or from the property type through GetControlType. All lookups read the current work
 * of the SingleApp instance, and the one builder object is reached through Instance().
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MelveRel.AppFrame.Core.DataBuild
{
    class ExtendedModelBuilder : DataBuilder
    {
        private static ExtendedModelBuilder instance = null;
        private ExtendedModelBuilder()
        { }

        /// <summary>
        /// Creates the builder on the first call and returns that same object on every later call.
        /// </summary>
        public static ExtendedModelBuilder Instance()
        {
            if (instance == null)
                instance = new ExtendedModelBuilder();
            return instance;
        }

        /// <summary>
        /// Appends a new DataProperty with State 2 for each derived property specification found.
        /// Existing entries in dm.DataProperties are kept, and nothing checks for duplicates; the
        /// Extension step below still runs when the metaclass lookup fails.
        /// </summary>
        public override void Assemble(ref DataItem dm)
        {
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dm.SchemaId, out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes))
            {
                // With stereotypes, their customizations supply the properties; with none, only
                // the metaclass's customization does.
                if(stereotypes != null)
                {
                    // Example: stereotype S generalizing from A gives the ancestor ids of S
                    // (including A) followed by S itself. Distinct then drops ids reached through
                    // more than one stereotype.
                    List<string> idList = new List<string>();
                    foreach (var streotype in stereotypes)
                    {
                        if (SchemaExtends.TryGetInheritSchemaDataByGeneralization(SingleApp.Instance().CurrentWork, streotype.Id, out List<string> idList1))
                        {
                            idList.AddRange(idList1);
                        }
                        idList.Add(streotype.Id);
                    }

                    idList = idList.Distinct().ToList();

                    foreach (var cla in idList)
                    {
                        // Find returns only the first customization whose target list holds this
                        // id, so at most one customization contributes per id.
                        var tmp = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(cla));
                        if (tmp != null)
                        {
                            if (tmp.DerivedPropertySpecifications != null)
                            {
                                foreach (var derived in tmp.DerivedPropertySpecifications)
                                {
                                    // Each derived property gets a fresh random id, so assembling
                                    // the same item twice yields different ids for the same schema
                                    // property.
                                    DataProperty mpe = new DataProperty
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        SchemaId = derived.Id,
                                        OwnerId = dm.Id,
                                        State = 2
                                    };

                                    // An empty Value is stored as null rather than as an empty
                                    // string.
                                    if (string.IsNullOrEmpty(mpe.Value))
                                    {
                                        mpe.Value = null;
                                    }
                                    dm.DataProperties.Add(mpe);
                                }
                            }
                        }
                    }
                }
                else
                {
                    var tmp = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(metaClass.Id));
                    if (tmp != null)
                    {
                        if (tmp.DerivedPropertySpecifications != null)
                        {
                            foreach (var derived in tmp.DerivedPropertySpecifications)
                            {
                                DataProperty mpe = new DataProperty
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    SchemaId = derived.Id,
                                    OwnerId = dm.Id,
                                    State = 2
                                };

                                if (string.IsNullOrEmpty(mpe.Value))
                                {
                                    mpe.Value = null;
                                }

                                dm.DataProperties.Add(mpe);
                            }
                        }
                    }
                }
            }

            // When ProjectMode is null the comparison is false and this step is skipped. Otherwise
            // the fixed customization's derived properties are added after any found above.
            if(SingleApp.Instance().CurrentWork.ProjectMode?.ProjectService.ProjectPerspective == ProjectPerspective.Extension)
            {
                var baseElement = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == "8c9c70c9-584a-74d8-6774-7f8794ebcefa");
                if (baseElement != null)
                {
                    if (baseElement.DerivedPropertySpecifications != null)
                    {
                        foreach (var derived in baseElement.DerivedPropertySpecifications)
                        {
                            DataProperty mpe = new DataProperty
                            {
                                Id = Guid.NewGuid().ToString(),
                                SchemaId = derived.Id,
                                OwnerId = dm.Id,
                                State = 2
                            };

                            if (string.IsNullOrEmpty(mpe.Value))
                            {
                                mpe.Value = null;
                            }

                            dm.DataProperties.Add(mpe);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds schema property entries for the same derived properties Assemble creates data
        /// for. It then applies the meta property overrides of the customization whose own id
        /// equals schemaId.
        /// </summary>
        public override void AssembleSchemaProperty(string schemaId, ref List<SchemaPropertyItem> schemaProperties)
        {

            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes))
            {
                if (stereotypes != null)
                {
                    List<string> idList = new List<string>();
                    foreach (var streotype in stereotypes)
                    {
                        if (SchemaExtends.TryGetInheritSchemaDataByGeneralization(SingleApp.Instance().CurrentWork, streotype.Id, out List<string> idList1))
                        {
                            idList.AddRange(idList1);
                        }
                        idList.Add(streotype.Id);
                    }

                    idList = idList.Distinct().ToList();

                    foreach (var cla in idList)
                    {
                        var tmp = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(cla));
                        if (tmp != null)
                        {
                            if (tmp.DerivedPropertySpecifications != null)
                            {
                                if(tmp.DerivedPropertySpecifications.Count > 0)
                                {
                                    foreach (var dp in tmp.DerivedPropertySpecifications)
                                    {
                                        schemaProperties.Add(ConverTo(dp));
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    var tmp = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(metaClass.Id));
                    if(tmp != null)
                    {
                        if (tmp.DerivedPropertySpecifications != null)
                        {
                            if (tmp.DerivedPropertySpecifications.Count > 0)
                            {
                                foreach (var dp in tmp.DerivedPropertySpecifications)
                                {
                                    schemaProperties.Add(ConverTo(dp));
                                }
                            }
                        }
                    }
                }
            }

            if (SingleApp.Instance().CurrentWork.ProjectMode?.ProjectService.ProjectPerspective == ProjectPerspective.Extension)
            {
                var baseElement = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == "8c9c70c9-584a-74d8-6774-7f8794ebcefa");
                if (baseElement != null && baseElement.DerivedPropertySpecifications != null)
                {
                    if (baseElement.DerivedPropertySpecifications.Count > 0)
                    {
                        foreach (var dp in baseElement.DerivedPropertySpecifications)
                        {
                            schemaProperties.Add(ConverTo(dp));
                        }
                    }
                }
            }


            // Overrides run last, so they can target the derived properties added above as well as
            // entries the caller passed in.
            var customization = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == schemaId);
            if(customization != null)
            {
                if(customization.MetaProperties!=null 
                    && customization.MetaProperties.Count > 0)
                {
                    foreach (var metaProperty in customization.MetaProperties)
                    {
                        // Properties are matched by the meta property's OriginProperty id; a meta
                        // property with no matching entry is ignored.
                        var prop = schemaProperties.Find(o => o.Id == metaProperty.OriginProperty);
                        if (prop != null)
                        {
                            // The override is made on a copy, so an item that is also held
                            // elsewhere keeps its values. The schema definitions that
                            // MetaclassBuilder adds to the list directly are one such case.
                            var newProp = CopyNew(prop);
                            if (metaProperty.NewTypes != null)
                            {
                                // Example: NewTypes t1 and t2 give the DataSourceType t1;t2, and
                                // the same joining applies to SuggestedValues below.
                                newProp.Control.DataSourceType = string.Join(';', metaProperty.NewTypes);
                            }
                            if (!string.IsNullOrEmpty(metaProperty.NewName))
                            {
                                newProp.NameAs = metaProperty.NewName;
                            }
                            if(metaProperty.SuggestedValues != null)
                            {
                                newProp.Control.Specification = string.Join(';', metaProperty.SuggestedValues);
                                newProp.Control.SpecPurpose = SpecPurpose.EditorSpec;
                            }
                            // The copy replaces the original at the end of the list, so overridden
                            // properties move after all the others.
                            schemaProperties.Remove(prop);
                            schemaProperties.Add(newProp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the listed fields one by one and builds a new SchemaControl, so editing the
        /// copy's control leaves the source's control unchanged.
        /// </summary>
        private SchemaPropertyItem CopyNew(SchemaPropertyItem schemaProperty)
        {
            SchemaPropertyItem result = new SchemaPropertyItem
            {
                MarkId = schemaProperty.MarkId,
                OwnerId = schemaProperty.OwnerId,
                Id = schemaProperty.Id,
                Name = schemaProperty.Name,
                NameAs = schemaProperty.NameAs,
                Description = schemaProperty.Description,
                ChineseDescription = schemaProperty.ChineseDescription,
                Version = schemaProperty.Version,
                State = schemaProperty.State,
                DefaultValue = schemaProperty.DefaultValue,

                Redefinition = schemaProperty.Redefinition,
                Feature = schemaProperty.Feature,
                IsAdditional = schemaProperty.IsAdditional,
                AdditionalTarget = schemaProperty.AdditionalTarget,
                AdditionalFeature = schemaProperty.AdditionalFeature
            };

            result.Control = new SchemaControl
            {
                IsReadOnly = schemaProperty.Control.IsReadOnly,
                Visblity = schemaProperty.Control.Visblity,
                ControlType = schemaProperty.Control.ControlType,
                DataSourceType = schemaProperty.Control.DataSourceType,
                Specification = schemaProperty.Control.Specification,
                SpecPurpose = schemaProperty.Control.SpecPurpose
            };

            return result;
        }

        /// <summary>
        /// Both descriptions take the same documentation text. The control starts empty, so a
        /// failed expression parse still returns a usable object.
        /// </summary>
        public SchemaPropertyItem ConverTo(DerivedPropertySpecification derivedProperty) {
            

            SchemaPropertyItem schemaProperty = new SchemaPropertyItem
            {
                Id = derivedProperty.Id,
                Name = derivedProperty.Name,
                NameAs = derivedProperty.Caption,
                Description = derivedProperty.Documentation,
                ChineseDescription = derivedProperty.Documentation,
                Control = new SchemaControl(),
                Version = "3.0"
            };

            if (!string.IsNullOrEmpty(derivedProperty.Expression))
            {
                try
                {
                    // The expression is JSON whose fields map one to one onto the control settings
                    // below.
                    var expression = JsonSerializer.Deserialize<StructuredExpress>(derivedProperty.Expression);

                    schemaProperty.Control = new SchemaControl
                    {
                        DataSourceType = expression.DataSourceType,
                        Visblity = expression.Visibility,
                        IsReadOnly = expression.IsReadOnly,
                        SpecPurpose = expression.SpecPurpose,
                        ControlType = expression.ControlType,
                        Specification = expression.Specification
                    };
                }
                catch (Exception ex)
                {
                    // A malformed expression is logged with the property name, and the empty
                    // control set above is kept.
                    Log.Error(ex,$"派生属性[{derivedProperty.Name}]表达式解析异常");
                }
            }
            else
            {
                // With neither an expression nor a type, the property falls back to an editable
                // string editor with a fixed data source id.
                if (string.IsNullOrEmpty(derivedProperty.Type))
                {
                    schemaProperty.Control = new SchemaControl
                    {
                        DataSourceType = "fcc69966-b119-4747-f3fe-bb0d74868068",
                        Visblity = Visibility.ReadAndEditable,
                        IsReadOnly = derivedProperty.IsReadOnly,
                        SpecPurpose = SpecPurpose.CommonSpec,
                        ControlType = "StringEdit",
                        Specification = ""
                    };
                    
                }
                else
                {
                    // Joining a one-element array yields the type id itself as the data source.
                    // Specification becomes FindAll only when the type generalizes from the UML
                    // Element schema, which is the same test GetControlType uses to pick a tree
                    // selector.
                    schemaProperty.Control = new SchemaControl
                    {
                        DataSourceType = string.Join(';', new string[] { derivedProperty.Type }),
                        Visblity = Visibility.ReadAndEditable,
                        IsReadOnly = derivedProperty.IsReadOnly,
                        SpecPurpose = SpecPurpose.CommonSpec,
                        ControlType = GetControlType(derivedProperty.Type, derivedProperty.Multiplicity),
                        Specification = CustomizationExtend.IsGeneralizationFrom(derivedProperty.Type, CustomizationExtend.ToSchemaId("Element", SchemaOrigin.UMLRoot), false, false) ? "FindAll" : ""
                    };
                }
            }
            return schemaProperty;
        }

        /// <summary>
        /// Picks an editor name from a type id. A null type gives an empty string, and types
        /// generalizing from the UML Element schema get a tree selector. That selector is
        /// multi-select when the multiplicity contains *: 0..* gives TreestyleMultiSelectEdit and 1
        /// gives TreestyleSingleSelectEdit. Three fixed type ids map to the integer, boolean and
        /// real editors, and any other type is edited as a string.
        /// </summary>
        private string GetControlType(string type, string multi)
        {
            if (type == null)
                return string.Empty;

            if (CustomizationExtend.IsGeneralizationFrom(type, CustomizationExtend.ToSchemaId("Element", SchemaOrigin.UMLRoot), false, false))
            {
                if (multi.Contains("*"))
                {
                    return "TreestyleMultiSelectEdit";
                }
                else
                {
                    return "TreestyleSingleSelectEdit";
                }
            }
            else if (type == "f9739d2e-8103-52ef-ac5f-de7689090328")
            {
                return "IntegerEdit";
            }
            else if (type == "b14bd0d2-091a-a84e-5dab-f0c8735ce864")
            {
                return "BooleanCheckEdit";
            }
            else if (type == "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2")
            {
                return "RealEdit";
            }
            else
            {
                return "StringEdit";
            }
        }

        /// <summary>
        /// Returns the customization's allowed source types when sourceOrTarget is true and its
        /// target types otherwise. It returns null when schemaId has no customization.
        /// </summary>
        public override string[] ConnectionConstraints(string schemaId, bool sourceOrTarget)
        {
            if(CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, schemaId, out CustomizationItem customization))
            {
                return sourceOrTarget? customization.TypesForSource: customization.TypesForTarget;
            }

            return null;
        }

        /// <summary>
        /// Disassembly leaves the item unchanged.
        /// </summary>
        public override void Disassemble(ref DataItem dm)
        {
            return;
        }
    }
}
