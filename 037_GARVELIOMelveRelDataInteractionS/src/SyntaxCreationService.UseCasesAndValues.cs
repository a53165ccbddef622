/*
 * Turns stored data items from the current work into UML syntax objects for use cases, durations,
 * intervals, constraints, literals, observations and expressions. Every builder first creates the
 * object and copies base attributes with SetBaseAttribute, then follows the same three-way control
 * path. In simple mode it records the id with AddSimpleCreateData and returns at once. When
 * DecideIsFullCreatedData(dataItem.Id) returns true it returns the object without children.
 * Otherwise it fills inherited children through a FillChildItemsFor… helper and resolves its own
 * references by id against SingleApp.Instance().CurrentWork, mostly building referenced items in
 * full mode and use-case ends and subjects in simple mode.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Builds an Include from its two ends, addition and includingCase, each looked up by id
        /// and built as a simple UseCase, so the referenced use cases carry base attributes only
        /// and their own children are not expanded here.
        /// </summary>
        private Include CreateInclude(DataItem dataItem, bool isSimple = false)
        {
            Include data = new Include();
            SetBaseAttribute(data, dataItem);
           
            var additionDataItemId = string.Empty;
            DataItem subDataItem = null;
            UseCase subValueSpecification = null;
            // A missing property or an id that does not resolve in the current work leaves
            // addition unset, which later decides whether the method returns null.
            if (TryGetPropertyDataByDataSpecification(dataItem, "addition", out additionDataItemId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, additionDataItemId , out subDataItem))
                {
                	subValueSpecification = CreateUseCase(subDataItem, true);
                	if (IsNotNullNodeElement(subValueSpecification))
                	{                    
                	    data.setAddition(subValueSpecification);
                	}
                }
            }
            
            var includingCaseDataItemId = string.Empty;
            DataItem subDataItem2 = null;
            UseCase subValueSpecification2 = null;
            // Same lookup as for addition; unlike addition, a missing includingCase never makes
            // the method return null.
            if (TryGetPropertyDataByDataSpecification(dataItem, "includingCase", out includingCaseDataItemId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, includingCaseDataItemId , out subDataItem2))
                {
                	subValueSpecification2 = CreateUseCase(subDataItem2, true);
                	if (IsNotNullNodeElement(subValueSpecification2))
                	{                    
                	    data.setIncludingCase(subValueSpecification2);
                	}
                }
            }

            // Simple mode registers this id with AddSimpleCreateData before returning, the same
            // step every builder in this class takes.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                // In simple mode an Include whose addition did not resolve is dropped by returning
                // null, so callers must accept a null result.
                return data.addition == null ? null : data;
            }
            
            // This early return hands back the Include even when addition is null, unlike the two
            // other exits.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            
            // Only the full path fills the inherited directed-relationship children; afterwards
            // the same addition check as the simple path decides between the object and null.
            FillChildItemsForDirectedRelationship(data, dataItem);
            return data.addition == null ? null : data;
        }
        /// <summary>
        /// Builds a UseCase, and in full mode adds its subjects and its owned Include, Extend and
        /// ExtensionPoint items; in simple mode or when DecideIsFullCreatedData returns true only
        /// base attributes are set.
        /// </summary>
        private UseCase CreateUseCase(DataItem dataItem, bool isSimple = false)
        {
            UseCase data = new UseCase();
            SetBaseAttribute(data, dataItem);
           
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            
            // Inherited behaviour-classifier children are filled before the use-case-specific
            // subject and owned-item lists.
            FillChildItemsForBehaviorClassifier(data, dataItem);
            
            if (ExtendMethodService.TryGetDataProperty(dataItem, "subject", out var subject))
            {
                // The subject property holds several ids joined by ';', for example "idA;idB"
                // gives two lookups; ids that do not resolve are skipped without error.
                var strSplitList = GeneralExtensionClass.ToListBySplit(subject.Value, ';');
                foreach (var item in strSplitList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem subDataItem))
                    {
                        // Subjects are built in simple mode, so a classifier referenced here is
                        // not expanded with its own children.
                        var subValueSpecification = CreateClassifier(subDataItem, true);
                        if (IsNotNullNodeElement(subValueSpecification))
                        {
                            data.addSubject(subValueSpecification);
                        }
                    }
                }
            }
            
            // Owned items are those whose owner is this use case; each is matched by schema
            // generalization and any other kind of child is ignored.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var childItems))
            {
                foreach (var item in childItems)
                {
                    // The checks run in order Include, Extend, ExtensionPoint and the first match
                    // wins, so an item whose schema generalizes from more than one of these goes
                    // to the earliest branch.
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Include"), false, false))
                    {
                        // Owned includes are built in full mode, and CreateInclude can return null
                        // when the addition end did not resolve, so the IsNotNullNodeElement check
                        // stands before addInclude.
                        var subValueSpecification = CreateInclude(item);
                        if (IsNotNullNodeElement(subValueSpecification))
                        {
                            data.addInclude(subValueSpecification);
                        }
                    }
                    else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extend"), false, false))
                    {
                        var subValueSpecification = CreateExtend(item);
                        if (IsNotNullNodeElement(subValueSpecification))
                        {
                            data.addExtend(subValueSpecification);
                        }
                    }
                    else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExtensionPoint"), false, false))
                    {
                        var subValueSpecification = CreateExtensionPoint(item);
                        if (IsNotNullNodeElement(subValueSpecification))
                        {
                            data.addExtensionPoint(subValueSpecification);
                        }
                    }
                }
            }
            
            return data;
        }
        /// <summary>
        /// Builds a Duration and, in full mode, attaches its expr and observation references after
        /// the value-specification children.
        /// </summary>
        private Duration CreateDuration(DataItem dataItem, bool isSimple = false)
        {
            Duration data = new Duration();
            SetBaseAttribute(data, dataItem);
           

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            
            FillChildItemsForValueSpecification(data, dataItem);
            
            // Both conditions must hold: the expr property must exist and its value must be an id
            // found in the current work; otherwise expr stays unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "expr", out var subProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty.Value, out var subDataItem))
            {
                // The expression is built in full mode through CreateValueSpecification, so its
                // own children are expanded here too.
                var subValueSpecification = CreateValueSpecification(subDataItem);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setExpr(subValueSpecification);
                }
            }
            
            if (ExtendMethodService.TryGetDataProperty(dataItem, "observation", out var subProperty2) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty2.Value, out var subDataItem2))
            {
                // CreateObservation dispatches on schema, giving a DurationObservation or
                // otherwise a TimeObservation.
                var subValueSpecification = CreateObservation(subDataItem2);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setObservation(subValueSpecification);
                }
            }
            
            return data;
        }
        /// <summary>
        /// Builds a DurationConstraint; its firstEvent flag is read only in full mode.
        /// </summary>
        private DurationConstraint CreateDurationConstraint(DataItem dataItem, bool isSimple = false)
        {
            DurationConstraint data = new DurationConstraint();
            SetBaseAttribute(data, dataItem);
           
            
            // SimpleChildItemsForConstraint runs before the simple-mode check, so it applies in
            // both simple and full mode.
            SimpleChildItemsForConstraint(data, dataItem);
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            
            FillChildItemsForIntervalConstraint(data, dataItem);
            
            // firstEvent is set only when the text parses as a boolean: "true" or "False" are
            // accepted case-insensitively, while "1", "yes" or an empty value leave the flag
            // untouched.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "firstEvent", out var subProperty) && bool.TryParse(subProperty.Value, out bool isFirstEvent))
            {
                data.setFirstEvent(isFirstEvent);
            }
            
            return data;
        }
        /// <summary>
        /// Builds a DurationInterval whose max and min ends are Duration objects resolved by id.
        /// </summary>
        private DurationInterval CreateDurationInterval(DataItem dataItem, bool isSimple = false)
        {
            DurationInterval data = new DurationInterval();
            SetBaseAttribute(data, dataItem);
           

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
                        
            // Inherited interval children are filled first, then the max and min references.
            FillChildItemsForInterval(data, dataItem);

            if (ExtendMethodService.TryGetDataProperty(dataItem, "max", out var subProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty.Value, out var subDataItem))
            {
                // The referenced durations are built in full mode, so each brings its own expr and
                // observation if present.
                var subValueSpecification = CreateDuration(subDataItem);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    // The max property feeds setRMax and the min property feeds setRMin; either
                    // can be absent independently.
                    data.setRMax(subValueSpecification);
                }
            }
            
            if (ExtendMethodService.TryGetDataProperty(dataItem, "min", out var subProperty2) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty2.Value, out var subDataItem2))
            {
                var subValueSpecification = CreateDuration(subDataItem2);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setRMin(subValueSpecification);
                }
            }
            
            return data;
        }
        /// <summary>
        /// Builds a DurationObservation with an optional event reference and firstEvent flag, both
        /// read only in full mode.
        /// </summary>
        private DurationObservation CreateDurationObservation(DataItem dataItem, bool isSimple = false)
        {
            DurationObservation data = new DurationObservation();
            SetBaseAttribute(data, dataItem);
           

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
                        
            FillChildItemsForObservation(data, dataItem);
            
            if (ExtendMethodService.TryGetDataProperty(dataItem, "event", out var subProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty.Value, out var subDataItem))
            {
                // The event target is built through CreateNamedElement in full mode from whatever
                // item the id names.
                var subValueSpecification = CreateNamedElement(subDataItem);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setEvent(subValueSpecification);
                }
            }
            
            // As in CreateDurationConstraint, an unparsable firstEvent value leaves the flag as
            // the object's default.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "firstEvent", out var subProperty2) && bool.TryParse(subProperty2.Value, out bool isFirstEvent))
            {
                data.setFirstEvent(isFirstEvent);
            }
            
            return data;
        }
        /// <summary>
        /// Builds an Expression, except that items whose schema generalizes from StringExpression
        /// are handed to CreateTEMPStringExpressionForExpression with the same isSimple flag.
        /// </summary>
        private Expression CreateExpression(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StringExpression"), false, false))
            {
                //临时转换方案
                return CreateTEMPStringExpressionForExpression(dataItem, isSimple);
            }
            
            // For any other schema a plain Expression goes through the usual simple/duplicate/full
            // sequence.
            Expression data = new Expression();
            SetBaseAttribute(data, dataItem);
           

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
                        
            FillChildItemsForExpression(data, dataItem);
            
            return data;
        }
        /// <summary>
        /// Dispatches DurationInterval and TimeInterval schemas to their own builders and builds a
        /// plain Interval only when neither matches.
        /// </summary>
        private Interval CreateInterval(DataItem dataItem, bool isSimple = false)
        {
            // The subtype checks come before the base case so that specialised intervals keep
            // their max/min handling rather than being built as a plain Interval.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationInterval"), false, false))
            {
                return CreateDurationInterval(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeInterval"), false, false))
            {
                return CreateTimeInterval(dataItem, isSimple);
            }

            Interval data = new Interval();
            SetBaseAttribute(data, dataItem);
           

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
                        
            FillChildItemsForInterval(data, dataItem);
            
            return data;
        }
        /// <summary>
        /// Dispatches DurationConstraint and TimeConstraint schemas to their own builders and
        /// otherwise builds a plain IntervalConstraint.
        /// </summary>
        private IntervalConstraint CreateIntervalConstraint(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationConstraint"), false, false))
            {
                return CreateDurationConstraint(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeConstraint"), false, false))
            {
                return CreateTimeConstraint(dataItem, isSimple);
            }
            
            IntervalConstraint data = new IntervalConstraint();
            SetBaseAttribute(data, dataItem);
           
            
            // As in CreateDurationConstraint, the simple constraint children are filled before the
            // simple-mode exit, so both modes get them.
            SimpleChildItemsForConstraint(data, dataItem);
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
                        
            FillChildItemsForIntervalConstraint(data, dataItem);
            
            return data;
        }
        /// <summary>
        /// Builds a LiteralBoolean whose value is read before construction, so it is set in every
        /// mode, including simple mode and the DecideIsFullCreatedData exit.
        /// </summary>
        private LiteralBoolean CreateLiteralBoolean(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            bool value = false;
            // A value such as "True" becomes true, while a missing or unparsable value such as
            // "yes" leaves the default false.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var subProperty) && bool.TryParse(subProperty.Value, out bool resultValue))
            {
                value = resultValue;
            }

            LiteralBoolean data = new LiteralBoolean()
            {
                value = value
            };

            SetBaseAttribute(data, dataItem);
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        /// <summary>
        /// Builds a LiteralInteger with its value set in every mode, read the same way as the
        /// boolean literal.
        /// </summary>
        private LiteralInteger CreateLiteralInteger(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            int value = 0;
            // int.TryParse fails on "4.2", on an empty value and on anything outside the int range
            // such as "3000000000"; each of these keeps 0, while "42" gives 42.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var subProperty) && int.TryParse(subProperty.Value, out int resultValue))
            {
                value = resultValue;
            }

            LiteralInteger data = new LiteralInteger()
            {
                value = value
            };

            SetBaseAttribute(data, dataItem);
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        private LiteralNull CreateLiteralNull(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            LiteralNull data = new LiteralNull();
            SetBaseAttribute(data, dataItem);
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        /// <summary>
        /// Builds a LiteralReal whose value is set in every mode; the numeric text is stored in a
        /// float.
        /// </summary>
        private LiteralReal CreateLiteralReal(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            float value = 0;
            // float.TryParse without a culture argument uses the current culture, so whether "2.5"
            // parses to 2.5 depends on that culture's decimal separator; a failed parse keeps 0.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var subProperty) && float.TryParse(subProperty.Value, out float resultValue))
            {
                value = resultValue;
            }

            LiteralReal data = new LiteralReal()
            {
                value = value
            };
            
            SetBaseAttribute(data, dataItem);
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        /// <summary>
        /// Chooses the literal builder by schema generalization in a fixed order, passing isSimple
        /// through unchanged.
        /// </summary>
        private LiteralSpecification CreateLiteralSpecification(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralBoolean"), false, false))
            {
                return CreateLiteralBoolean(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralInteger"), false, false))
            {
                return CreateLiteralInteger(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralReal"), false, false))
            {
                return CreateLiteralReal(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralString"), false, false))
            {
                return CreateLiteralString(dataItem, isSimple);
            }
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralNull"), false, false))
            {
                return CreateLiteralNull(dataItem, isSimple);
            }
            // Any schema not matching the five checks above, including one that matches none of
            // the literal kinds, is built as a LiteralUnlimitedNatural.
            return CreateLiteralUnlimitedNatural(dataItem, isSimple);
        }
        /// <summary>
        /// Builds a LiteralString whose value text is copied as stored, with no parsing, and is set
        /// in every mode.
        /// </summary>
        private LiteralString CreateLiteralString(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            string value = string.Empty;
            // Without a value property the literal keeps string.Empty.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var subProperty))
            {
                value = subProperty.Value;
            }
            
            LiteralString data = new LiteralString()
            {
                value = value
            };

            SetBaseAttribute(data, dataItem);
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        /// <summary>
        /// Builds a LiteralUnlimitedNatural whose value is reached in two steps: the item's value
        /// property holds the id of another item, and that item's own value property supplies the
        /// text.
        /// </summary>
        private LiteralUnlimitedNatural CreateLiteralUnlimitedNatural(DataItem dataItem, bool isSimple = false)
        {
            #region 基本属性和数据填充
            LiteralUnlimitedNatural data = new LiteralUnlimitedNatural();
            SetBaseAttribute(data, dataItem);
            // All three lookups must succeed for setValue to run; if any fails the literal keeps
            // whatever value the UnlimitedNatural object starts with.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var subProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty.Value, out var subDataItem) && ExtendMethodService.TryGetDataProperty(subDataItem, "value", out var valueProperty))
            {
                data.setValue(new UMLSyntax.Additional.UnlimitedNatural(valueProperty.Value));
            }
            #endregion
            
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            
            #region 简单数据返回，简单返回
            if (isSimple)
            {
                return data;
            }
            #endregion
            
            #region 重复项判断，重复返回
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            #endregion

            #region 非重复项，初始创建
            FillChildItemsForLiteralSpecification(data, dataItem);
            #endregion
            
                                            
            return data;
        }
        /// <summary>
        /// Only DurationObservation schemas get their own builder; every other item, whatever its
        /// schema, is built as a TimeObservation.
        /// </summary>
        private Observation CreateObservation(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationObservation"), false, false))
            {
                return CreateDurationObservation(dataItem, isSimple);
            }

            return CreateTimeObservation(dataItem, isSimple);
        }
        /// <summary>
        /// Builds an OpaqueExpression whose body and language lists are filled before the
        /// simple-mode exit, so they are present in every mode, while behavior and result are added
        /// only in full mode.
        /// </summary>
        private OpaqueExpression CreateOpaqueExpression(DataItem dataItem, bool isSimple = false)
        {
            OpaqueExpression data = new OpaqueExpression();
            SetBaseAttribute(data, dataItem);

            if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var subProperty))
            {
                // The body text is split on the exact two-character "\r\n" sequence: "a\r\nb"
                // gives two body entries, "a\nb" gives one, and an empty body still adds one empty
                // entry.
                string[] strSplitList = subProperty.Value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                if (strSplitList != null)
                {
                    foreach (var item in strSplitList)
                    {
                        data.addBody(item);
                    }
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var subProperty2))
            {
                // Languages use the same "\r\n" split, so the nth language entry lines up with the
                // nth body entry only when both texts have the same number of lines.
                string[] strSplitList2 = subProperty2.Value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                if (strSplitList2 != null)
                {
                    foreach (var item in strSplitList2)
                    {
                        var targetValue = item;
                        // Only a language entry equal to "SESL" exactly is replaced by "English";
                        // every other entry is added unchanged.
                        if (targetValue == "SESL")
                        {
                            targetValue = "English";
                        }

                        data.addLanguage(targetValue);
                    }
                }
            }

            // A simple-mode OpaqueExpression already carries its body and language lists at this
            // point.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }
            
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            
            // Full mode fills the inherited value-specification children before resolving behavior
            // and result.
            FillChildItemsForValueSpecification(data, dataItem);
            
            if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out var subProperty3) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty3.Value, out var subDataItem3))
            {
                // The behavior is built in full mode through CreateBehavior, so its own children
                // are expanded as part of this expression.
                var subValueSpecification = CreateBehavior(subDataItem3);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setBehavior(subValueSpecification);
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, "result", out var subProperty4) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, subProperty4.Value, out var subDataItem4))
            {
                // The result parameter is resolved and built in full mode through CreateParameter;
                // a missing property or unknown id leaves result unset.
                var subValueSpecification = CreateParameter(subDataItem4);
                if (IsNotNullNodeElement(subValueSpecification))
                {
                    data.setResult(subValueSpecification);
                }
            }

            return data;
        }
    }
}
