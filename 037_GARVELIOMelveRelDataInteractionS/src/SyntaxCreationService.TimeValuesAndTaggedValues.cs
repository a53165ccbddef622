/*
 * Turns DataItem records from the current work into UML syntax nodes for string and time
 * expressions, time constraints, intervals and observations, value specifications and tagged
 * values. Each Create method builds the node and sets its identity. When isSimple is true, it
 * registers the id with AddSimpleCreateData and returns that shell. Otherwise it returns early if
 * DecideIsFullCreatedData reports the id. If not, it fills inherited children through the
 * FillChildItemsFor chain and resolves id-valued properties by calling other Create methods.
 * CreateValueSpecification and CreateTaggedValue choose the concrete builder from the item's
 * schema.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 语法创建服务
    /// </summary>
    public partial class SyntaxCreationService
    {
        #region Values Creation

        /// <summary>
        /// 创建字符串表达式
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private StringExpression CreateStringExpression(DataItem dataItem, bool isSimple = false)
        {
            // The xmi id is taken straight from dataItem.Id, and stereotype nodes are set before
            // the isSimple branch, so even the shell returned on the simple path has both.
            var nodeElement = new StringExpression();
            nodeElement.setXmiId(dataItem.Id);
            //设置构造型
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                // The parameter doc on the sibling methods says ids recorded here are built fully
                // once import finishes; the shell returned now carries only the id and
                // stereotypes.
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                // When the id is reported as already fully created, this node comes back without
                // its template children or its owning and sub expressions.
                return nodeElement;
            }

            //填充对象包含的属性。当然也包括默认属性如：xmi:id等。
            FillChildItemsForTemplateableElement(nodeElement, dataItem);

            // owningExpressionProperty serves the owner lookup and dataProperty serves the later
            // subExpression lookup; both are filled only by their own TryGetDataProperty calls.
            DataProperty dataProperty, owningExpressionProperty;
            // owningExpression holds the id of another data item. It is looked up in the current
            // work and built recursively with the default isSimple false. A missing property, an
            // unknown id, or a node rejected by IsNotNullNodeElement leaves the owner unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "owningExpression",
                    out owningExpressionProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owningExpressionProperty.Value, out DataItem owningExpressionItem))
                {
                    StringExpression node = CreateStringExpression(owningExpressionItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setOwningExpression(node);
                    }
                }
            }

            // subExpression is treated as one id, not a ';'-separated list, so at most one
            // subexpression is attached.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "subExpression", out dataProperty))
            {
                //从DataBase中根据字符串id寻找相关DataItem
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem temDataItem))
                {
                    StringExpression node = CreateStringExpression(temDataItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setSubExpression(node);
                    }
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建用于XElement的StringExpression对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TEMPStringExpressionForExpression CreateTEMPStringExpressionForExpression(DataItem dataItem, bool isSimple = false)
        {
            // The wrapper's Tag first holds the built StringExpression; the isSimple flag is
            // passed through, so a simple call yields a shell inside the wrapper.
            var nodeElement = new TEMPStringExpressionForExpression();
            nodeElement.Tag = CreateStringExpression(dataItem, isSimple);

            //数据转换
            if (TryGetRealDataAndType(nodeElement.Tag, out object newTag))
            {
                // Tag is replaced only when TryGetRealDataAndType produces another object;
                // otherwise it keeps the StringExpression.
                nodeElement.Tag = newTag;
            }

            //类型确定
            nodeElement.DataType = nodeElement.Tag?.GetType().Name;

            // DataType holds the short runtime type name of the final Tag, for example
            // "StringExpression" when no conversion happened, or null when Tag is null.
            return nodeElement;
        }
        
        /// <summary>
        /// 创建时间约束
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TimeConstraint CreateTimeConstraint(DataItem dataItem, bool isSimple = false)
        {
            // SetBaseAttribute and SimpleChildItemsForConstraint run before the isSimple branch,
            // so a time constraint shell already carries its base and simple constraint data.
            var nodeElement = new TimeConstraint();

            SetBaseAttribute(nodeElement, dataItem);
            SimpleChildItemsForConstraint(nodeElement, dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForIntervalConstraint(nodeElement, dataItem);

            // FillChildItemsForIntervalConstraint has already read "specification" and passed a
            // CreateInterval result to setSpecification. The block below reads the same id again,
            // builds it with CreateTimeInterval and passes it to setRSpecification.
            DataProperty firstEventProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "firstEvent", out firstEventProperty))
            {
                // bool.TryParse accepts "true" or "false" in any letter case and ignores
                // surrounding whitespace. Text such as "1" or "yes" leaves firstEvent unset.
                if (bool.TryParse(firstEventProperty.Value, out var firstEvent))
                {
                    nodeElement.setFirstEvent(firstEvent);
                }
            }

            DataProperty specificationProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "specification", out specificationProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specificationProperty.Value, out DataItem specificationItem))
                {
                    TimeInterval node = CreateTimeInterval(specificationItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setRSpecification(node);
                    }
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建时间表达式
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TimeExpression CreateTimeExpression(DataItem dataItem, bool isSimple = false)
        {
            // Only base attributes are set before the isSimple branch; the typed element children,
            // expr and observations are added on the full path alone.
            var nodeElement = new TimeExpression();

            SetBaseAttribute(nodeElement, dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForValueSpecification(nodeElement, dataItem);

            DataProperty exprProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "expr", out exprProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, exprProperty.Value, out DataItem exprItem))
                {
                    // expr goes through the CreateValueSpecification dispatcher, so the node type
                    // follows the referenced item's schema, for example a Duration item yields a
                    // CreateDuration result.
                    ValueSpecification node = CreateValueSpecification(exprItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setExpr(node);
                    }
                }
            }

            DataProperty observationProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "observation",
                    out observationProperty))
            {
                // observation holds several ids joined by ';'. For example, "a;b" gives two
                // lookups in that order. Ids not found in the current work are skipped, and the
                // rest are added in list order.
                List<string> strList = observationProperty.Value.ToListBySplit(';').ToList();
                foreach (var str in strList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, str, out DataItem observationItem))
                    {
                        // Each resolved id is built through CreateObservation and added only if
                        // IsNotNullNodeElement accepts the node.
                        Observation node = CreateObservation(observationItem);
                        if (IsNotNullNodeElement(node))
                        {
                            nodeElement.addObservation(node);
                        }
                    }
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建时间区间
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TimeInterval CreateTimeInterval(DataItem dataItem, bool isSimple = false)
        {
            // Only base attributes are set before the isSimple branch; max and min are filled on
            // the full path alone.
            var nodeElement = new TimeInterval();

            SetBaseAttribute(nodeElement, dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForInterval(nodeElement, dataItem);

            // FillChildItemsForInterval has already read "max" and "min" and passed
            // CreateValueSpecification results to setMax and setMin. Here the same ids are read
            // again, built with CreateTimeExpression, and passed to setRMax and setRMin.
            DataProperty maxProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "max", out maxProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, maxProperty.Value, out DataItem maxItem))
                {
                    TimeExpression node = CreateTimeExpression(maxItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setRMax(node);
                    }
                }
            }

            // Works the same way as max; either bound can be missing on its own without affecting
            // the other.
            DataProperty minProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "min", out minProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, minProperty.Value, out DataItem minItem))
                {
                    TimeExpression node = CreateTimeExpression(minItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setRMin(node);
                    }
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建时间观察
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TimeObservation CreateTimeObservation(DataItem dataItem, bool isSimple = false)
        {
            // Only base attributes are set before the isSimple branch; the event and firstEvent
            // are set on the full path alone.
            var nodeElement = new TimeObservation();

            SetBaseAttribute(nodeElement, dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充包含的子属性。
            FillChildItemsForObservation(nodeElement, dataItem);

            DataProperty eventProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "event", out eventProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, eventProperty.Value, out DataItem eventItem))
                {
                    // event is resolved through CreateNamedElement, so any named element kind can
                    // be the observed event.
                    NamedElement node = CreateNamedElement(eventItem);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setEvent(node);
                    }
                }
            }

            DataProperty firstEventProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "firstEvent", out firstEventProperty))
            {
                // Same parsing rule as in CreateTimeConstraint: only text that bool.TryParse
                // accepts sets firstEvent.
                if (bool.TryParse(firstEventProperty.Value, out var firstEvent))
                {
                    nodeElement.setFirstEvent(firstEvent);
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建值规范
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private ValueSpecification CreateValueSpecification(DataItem dataItem, bool isSimple = false)
        {
            // The checks run in this order and the first match wins. An item whose schema
            // satisfied both the Expression and TimeExpression checks would reach
            // CreateExpression, not CreateTimeExpression.
            if (dataItem.SchemaId.IsGeneralizationFrom("Duration".ToSchemaId()))
            {
                return this.CreateDuration(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Expression".ToSchemaId()))
            {
                return this.CreateExpression(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Interval".ToSchemaId()))
            {
                return this.CreateInterval(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("TimeExpression".ToSchemaId()))
            {
                return this.CreateTimeExpression(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId()))
            {
                return this.CreateInstanceValue(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("OpaqueExpression".ToSchemaId()))
            {
                return this.CreateOpaqueExpression(dataItem, isSimple);
            }

            // Any schema that matches none of the six names, including an unexpected one, is built
            // as a literal specification.
            return this.CreateLiteralSpecification(dataItem, isSimple);
        }

        /// <summary>
        /// 创建标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">
        /// 简单构造。用于数据导入过程中的数据创建。
        /// 具体来说，是用于数据的简单创建，在导入过程中，如果简单创建，则会记录下来，当导入完毕后，进行完整创建。
        /// </param>
        /// <returns></returns>
        private TaggedValue CreateTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            // The checks run in this order and the first match wins, so a schema satisfying two
            // checks is built by the earlier one.
            if (dataItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
            {
                return this.CreateElementTaggedValue(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId()))
            {
                return this.CreateStringTaggedValue(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("BooleanTaggedValue".ToSchemaId()))
            {
                return this.CreateBooleanTaggedValue(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("RealTaggedValue".ToSchemaId()))
            {
                return this.CreateRealTaggedValue(dataItem, isSimple);
            }

            // IntegerTaggedValue is the fallback for every schema that matches none of the four
            // names above.
            return this.CreateIntegerTaggedValue(dataItem, isSimple);
        }

        /// <summary>
        /// 创建指定类型的标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private ElementTaggedValue CreateElementTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            // Like the other tagged value builders, this one sets the xmi id and stereotypes
            // directly rather than calling SetBaseAttribute.
            var nodeElement = new ElementTaggedValue();
            nodeElement.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForTaggedValue(nodeElement, dataItem);

            DataProperty valueProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out valueProperty))
            {
                // value holds the id of the referenced element, which is built with
                // CreateElement(valueItem, false) and set only if IsNotNullNodeElement accepts it.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueProperty.Value, out DataItem valueItem))
                {
                    Element node = CreateElement(valueItem, false);
                    if (IsNotNullNodeElement(node))
                    {
                        nodeElement.setValue(node);
                    }
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建指定类型的标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private StringTaggedValue CreateStringTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            var nodeElement = new StringTaggedValue();
            nodeElement.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForTaggedValue(nodeElement, dataItem);

            DataProperty valueProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out valueProperty))
            {
                // The string is stored as read, with no parsing or trimming, so an empty value
                // stays empty.
                nodeElement.setValue(valueProperty.Value);
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建指定类型的标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private BooleanTaggedValue CreateBooleanTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            var nodeElement = new BooleanTaggedValue();
            nodeElement.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForTaggedValue(nodeElement, dataItem);

            DataProperty valueProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out valueProperty))
            {
                // Only text that bool.TryParse accepts is stored; otherwise the value stays at
                // whatever the new BooleanTaggedValue holds.
                if (bool.TryParse(valueProperty.Value, out var value))
                {
                    nodeElement.setValue(value);
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建指定类型的标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private IntegerTaggedValue CreateIntegerTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            var nodeElement = new IntegerTaggedValue();
            nodeElement.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForTaggedValue(nodeElement, dataItem);

            // The field is set to 0 before parsing, so a missing or unparsable value stays 0. For
            // example, "42" gives 42, while "12.5", "abc" or the out-of-range "3000000000" leave
            // 0.
            int value = 0;
            nodeElement.value = value;

            DataProperty valueProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out valueProperty))
            {
                if (int.TryParse(valueProperty.Value, out var valueI))
                {
                    nodeElement.setValue(valueI);
                }
            }

            return nodeElement;
        }

        /// <summary>
        /// 创建指定类型的标记值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private RealTaggedValue CreateRealTaggedValue(DataItem dataItem, bool isSimple = false)
        {
            var nodeElement = new RealTaggedValue();
            nodeElement.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            //考虑到Import机制带来的"简单数据"等情况，只生成基本数据
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            //构造做简单构造。如果前置判断已经完成了构造，则直接返回。
            if (isSimple)
            {
                return nodeElement;
            }

            //判断是否已经构造完成
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return nodeElement;
            }

            //填充拥有的子属性。
            FillChildItemsForTaggedValue(nodeElement, dataItem);

            // The field is set to 0.0f before parsing, so a missing or unparsable value stays 0.
            // float.TryParse uses the current culture, so the text "1.5" may fail where the
            // decimal separator is a comma.
            float value = 0.0f;
            nodeElement.value = value;

            DataProperty valueProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out valueProperty))
            {
                if (float.TryParse(valueProperty.Value, out var valueF))
                {
                    nodeElement.setValue(valueF);
                }
            }

            return nodeElement;
        }

        #endregion

        #region Create Child Part

        /// <summary>
        /// 填充值规范对象所拥有的子属性
        /// </summary>
        /// <param name="specification"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForValueSpecification(ValueSpecification specification, DataItem dataItem)
        {
            // A value specification adds nothing of its own here; it receives only the typed
            // element children.
            FillChildItemsForTypedElement(specification, dataItem);
        }

        /// <summary>
        /// 填充间隔约束对象所拥有的子属性
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForIntervalConstraint(IntervalConstraint constraint, DataItem dataItem)
        {
            // Base constraint children are filled first. The specification id is then built with
            // CreateInterval and set through setSpecification.
            FillChildItemsForConstraint(constraint, dataItem);

            DataProperty dataProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "specification", out dataProperty))
            {
                //从DataBase中根据字符串id寻找相关DataItem
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem temDataItem))
                {
                    Interval node = CreateInterval(temDataItem);
                    if (IsNotNullNodeElement(node))
                    {
                        constraint.setSpecification(node);
                    }
                }
            }
        }

        /// <summary>
        /// 填充区间对象所拥有的子属性
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForInterval(Interval interval, DataItem dataItem)
        {
            // The typed element children come first; max and min are then each resolved separately
            // through the CreateValueSpecification dispatcher.
            FillChildItemsForValueSpecification(interval, dataItem);

            DataProperty dataProperty, dataProperty1;

            //从DataBase中根据字符串id寻找相关DataItem
            if (ExtendMethodService.TryGetDataProperty(dataItem, "max", out dataProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem temDataItem))
                {
                    ValueSpecification node = CreateValueSpecification(temDataItem);
                    if (IsNotNullNodeElement(node))
                    {
                        // A missing, unknown or rejected max leaves the bound unset without
                        // affecting min below.
                        interval.setMax(node);
                    }
                }
            }

            //从DataBase中根据字符串id寻找相关DataItem
            if (ExtendMethodService.TryGetDataProperty(dataItem, "min", out dataProperty1))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty1.Value, out DataItem temDataItem))
                {
                    ValueSpecification node = CreateValueSpecification(temDataItem);
                    if (IsNotNullNodeElement(node))
                    {
                        // min follows the same rules as max.
                        interval.setMin(node);
                    }
                }
            }
        }

        /// <summary>
        /// 填充观察对象所拥有的子属性
        /// </summary>
        /// <param name="observation"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForObservation(Observation observation, DataItem dataItem)
        {
            // Observations receive only packageable element children here; event-specific data is
            // set by the caller, for example CreateTimeObservation.
            FillChildItemsForPackageableElement(observation, dataItem);
        }

        /// <summary>
        /// 填充字面值规范对象所拥有的子属性
        /// </summary>
        /// <param name="specification"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForLiteralSpecification(LiteralSpecification specification, DataItem dataItem)
        {
            // A literal specification receives only value specification children here.
            FillChildItemsForValueSpecification(specification, dataItem);
        }

        /// <summary>
        /// 填充表达式规范对象所拥有的子属性
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForExpression(Expression expression, DataItem dataItem)
        {
            // Value specification children come first. The operands follow, as ';'-separated ids,
            // each built through CreateValueSpecification and added in list order; ids not found
            // are skipped.
            FillChildItemsForValueSpecification(expression, dataItem);

            DataProperty dataProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "operand", out dataProperty))
            {
                List<string> strList = dataProperty.Value.ToListBySplit(';').ToList();
                foreach (var str in strList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, str, out DataItem temDataItem))
                    {
                        ValueSpecification node = CreateValueSpecification(temDataItem);
                        if (IsNotNullNodeElement(node))
                        {
                            expression.addOperand(node);
                        }
                    }
                }
            }

            DataProperty dataProperty1;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "symbol", out dataProperty1))
            {
                // The symbol is copied as read, with no parsing.
                expression.setSymbol(dataProperty1.Value);
            }
        }

        /// <summary>
        /// 填充指定类型标记值对象所拥有的子属性
        /// </summary>
        /// <param name="tagged"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForTaggedValue(TaggedValue tagged, DataItem dataItem)
        {
            // Every tagged value builder calls this, so tagged values receive only element-level
            // children before their own value is set.
            FillChildItemsForElement(tagged, dataItem);
        }

        #endregion
    }
}
