/*
 * Builds UML syntax objects for template bindings, template parameters, parameter substitutions,
 * template signatures, typed elements and usages from the data items of the current work. It also
 * fills the shared attributes of directed relationships, named and packageable elements,
 * constraints, realizations and template parameters. A create method makes the object and sets its
 * id or base attributes. In simple mode it registers the id with AddSimpleCreateData and returns a
 * shallow object; otherwise it returns early when DecideIsFullCreatedData reports true for the id,
 * and only then runs the fill steps. Each fill step reads a reference, resolves it with
 * DataExtends.TryGetDataItem against SingleApp.Instance().CurrentWork, creates the referenced
 * object and attaches it only when IsNotNullNodeElement accepts it. Dispatchers test the schema id
 * with CustomizationExtend.IsGeneralizationFrom in a fixed order, and TEMP wrappers keep the
 * created object in Tag and its runtime class name in DataType.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;
using System;
using System.Collections.Generic;
using System.Text.Json;
using Type = GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type;
using UMLSyntaxMissingType = GARVELIO.MelveRel.UMLSyntax.TempClass.TEMPTypedElement;
using StructuralFeature = GARVELIO.MelveRel.UMLSyntax.Classification.StructuralFeature;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 模板操作结构部件上下文
    /// </summary>
    public partial class SyntaxCreationService
    {

        #region 模板相关

        /// <summary>
        /// 创建模板绑定（TemplateBinding）。
        /// 用于表示模板类型的使用（绑定），将模板的参数与实际类型进行绑定。
        /// 包含两个主要部分：模板签名和参数替换。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含模板绑定的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 TemplateBinding 对象，如果签名为空则返回 null</returns>
        private TemplateBinding CreateTemplateBinding(DataItem dataItem, bool isSimple = false)
        {
            // 创建模板绑定对象
            TemplateBinding templateBinding = new TemplateBinding();
            
            // 设置基础属性（ID、名称等通用属性）
            SetBaseAttribute(templateBinding, dataItem);

            // TryGetPropertyDataByDataSpecification returns the referenced item's id as a string,
            // and the condition needs both that lookup and the TryGetDataItem resolution in the
            // current work to succeed; if either fails, the signature stays unset.
            string signatureStr;
            DataItem signatureData;
            // 查找模板签名数据
            if (TryGetPropertyDataByDataSpecification(dataItem, "signature", out signatureStr) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signatureStr, out signatureData))
            {
                // 创建模板签名对象
                TemplateSignature signature = CreateTemplateSignature(signatureData, true);
                // The signature is created in simple mode, so CreateTemplateSignature returns it
                // before filling its parameter lists or its template; only the id and stereotype
                // step are done for it here.
                if (IsNotNullNodeElement(signature))
                {
                    // The signature is attached only when IsNotNullNodeElement accepts the created
                    // object.
                    templateBinding.setSignature(signature); // 设置模板绑定的签名
                }
            }

            // The id is registered before the signature test below, so in simple mode it is
            // recorded even when the binding is then discarded for lacking a signature.
            if (isSimple)
            {
                // The cast needs the data item to be a DataProperty at run time; any other
                // DataItem subtype throws InvalidCastException here, and every creator in this
                // class uses the same cast.
                AddSimpleCreateData(((DataProperty)dataItem).Id); // 如果是简化模式，添加到简化处理列表
            }
            
            // 在简化模式下，如果缺少必要属性则返回 null
            if (isSimple)
            {
                // In simple mode the signature resolved above is the binding's only reference;
                // without it the caller gets null and attaches nothing.
                if (templateBinding.signature == null)
                {
                    return null; // 简化模式下签名为必需的
                }
                return templateBinding;
            }
            
            // 判断是否需要完整创建数据
            if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
            {
                // This return comes before the fill steps and before the final signature test, so
                // on this path the binding is returned whether or not its signature was found.
                return templateBinding; // 如果已经创建过，直接返回
            }
            
            // 填充有向关系的相关属性
            FillChildItemsForDirectedRelationship(templateBinding, dataItem);

            // boundElement is read only in full mode.
            string boundNode;
            DataItem boundNodeData;
            // 查找绑定谁的模板数据（boundElement）
            if (TryGetPropertyDataByDataSpecification(dataItem, "boundElement", out boundNode) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, boundNode, out boundNodeData))
            {
                // 创建被模板绑定的元素对象
                TemplateableElement boundElement = CreateTemplateableElement(boundNodeData, true);
                // The bound element is created as a simple TemplateableElement, so its own
                // contents are not filled through this binding.
                if (IsNotNullNodeElement(boundElement))
                {
                    templateBinding.setBoundElement(boundElement); // 设置模板绑定的被绑定元素
                }
            }

            // Substitutions are not read from a property: they are found as the child items whose
            // owner is this binding's id.
            List<DataItem> parameterSubstitutionDataList;
            // 查询所有属于此模板绑定的参数替换数据
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out parameterSubstitutionDataList))
            {
                // 遍历所有参数替换数据项
                foreach (var parameterSubstitutionData in parameterSubstitutionDataList)
                {
                    // 检查是否为模板参数替换类型
                    if (!CustomizationExtend.IsGeneralizationFrom(((DataProperty)parameterSubstitutionData).SchemaId, CustomizationExtend.ToSchemaId("TemplateParameterSubstitution", default(SchemaOrigin)), false, false))
                    {
                        // A child is used only when its schema id generalizes from
                        // TemplateParameterSubstitution; every other owned child is skipped.
                        continue; // 不是参数替换类型，跳过
                    }
                    
                    // 创建模板参数替换对象
                    TemplateParameterSubstitution parameterSubstitution = CreateTemplateParameterSubstitution(parameterSubstitutionData);

                    // Each substitution is built in full mode. CreateTemplateParameterSubstitution
                    // creates its templateBinding back-reference in simple mode, so that call
                    // returns before reaching this loop again.
                    if (IsNotNullNodeElement(parameterSubstitution))
                    {
                        templateBinding.addParameterSubstitution(parameterSubstitution); // 添加到模板绑定的参数替换列表
                    }
                }
            }

            // 如果签名为空，返回 null（签名是模板绑定的必需属性）
            if (templateBinding.signature == null)
            {
                // A missing signature makes the whole result null even after the source, target,
                // bound element and substitutions were filled.
                return null;
            }
            return templateBinding;
        }

        /// <summary>
        /// 创建模板参数（TemplateParameter）。
        /// 参数是模板中的占位符，用于在使用模板时指定具体的类型或值。
        /// 该方法会根据参数的具体类型调用相应的创建方法。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含模板参数的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 TemplateParameter 对象，如果创建失败则返回 null</returns>
        private TemplateParameter CreateTemplateParameter(DataItem dataItem, bool isSimple = false)
        {
            // 根据数据项的class属性判断具体的参数类型，调用相应的创建方法
            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("ConnectableElementTemplateParameter", default(SchemaOrigin)), false, false))
            {
                // The checks run in this order and the first match wins, so a schema that
                // generalizes from more than one of these kinds goes to the connectable-element
                // creator. Each specialised creator receives the same isSimple flag.
                return CreateConnectableElementTemplateParameter(dataItem, isSimple); // 创建连接元素模板参数
            }
            else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("ClassifierTemplateParameter", default(SchemaOrigin)), false, false))
            {
                return CreateClassifierTemplateParameter(dataItem, isSimple); // 创建分类器模板参数
            }
            else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("OperationTemplateParameter", default(SchemaOrigin)), false, false))
            {
                return CreateOperationTemplateParameter(dataItem, isSimple); // 创建操作模板参数
            }


            // 如果不是特殊参数类型，使用基础的 TemplateParameter 创建
            TemplateParameter parameter = new TemplateParameter();
            
            // 设置参数的ID
            parameter.setXmiId(((DataProperty)dataItem).Id);
            
            // 设置参数的构造型
            SetStereotypeNodes(dataItem);


            // Only the base TemplateParameter reaches this point; the three specialised kinds have
            // already returned from their own creators.
            if (isSimple)
            {
                AddSimpleCreateData(((DataProperty)dataItem).Id); // 如果是简化模式，添加到简化处理列表
            }
            
            // 在简化模式下直接返回
            if (isSimple)
            {
                // A simple-mode parameter has only its xmi id set, apart from the
                // SetStereotypeNodes call made above with the same data item.
                return parameter;
            }
            
            // 判断是否需要完整创建数据
            if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
            {
                // Like the other creators here, this return comes before any fill step.
                return parameter; // 如果已经创建过，直接返回
            }
            
            // 填充模板参数的相关属性
            FillChildItemsForTemplateParameter(parameter, dataItem);
            // By here FillChildItemsForTemplateParameter has resolved the default, owned default,
            // both parametered elements and the signature, each only when its reference resolved.
            return parameter;
        }

        /// <summary>
        /// 创建模板参数替换（TemplateParameterSubstitution）。
        /// 参数替换用于指定形式参数（formal）与实际参数（actual）的对应关系。
        /// 在使用模板时，形式参数会被替换为实际参数。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含参数替换的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 TemplateParameterSubstitution 对象</returns>
        private TemplateParameterSubstitution CreateTemplateParameterSubstitution(DataItem dataItem, bool isSimple = false)
        {
            // 创建模板参数替换对象
            TemplateParameterSubstitution templateParameterSubstitution = new TemplateParameterSubstitution();
            
            // 设置参数替换的ID
            templateParameterSubstitution.setXmiId(((DataProperty)dataItem).Id);
            
            // 设置参数替换的构造型
            SetStereotypeNodes(dataItem);

            // Simple mode leaves the substitution with just its id, and none of actual, formal,
            // ownedActual or templateBinding is read.
            if (isSimple)
            {
                AddSimpleCreateData(((DataProperty)dataItem).Id); // 如果是简化模式，添加到简化处理列表
            }

            // 在简化模式下直接返回
            if (isSimple)
            {
                return templateParameterSubstitution;
            }

            // 判断是否需要完整创建数据
            if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
            {
                // The element fill and all four reference lookups below are skipped on this path.
                return templateParameterSubstitution; // 如果已经创建过，直接返回
            }

            // 填充模板参数替换的相关属性
            FillChildItemsForElement(templateParameterSubstitution, dataItem);

            // actual and templateBinding are read as id strings, while formal and ownedActual come
            // back as DataProperty objects whose Value holds the id; both forms end in the same
            // TryGetDataItem lookup.
            string actualData;
            DataProperty formalData, ownedActualData;
            string templateBindingData;
            DataItem actualItemData;
            // 查找实际参数数据（actual）
            if (TryGetPropertyDataByDataSpecification(dataItem, "actual", out actualData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, actualData, out actualItemData))
            {
                // 创建实际参数对象
                ParameterableElement actual = CreateParameterableElement(actualItemData);
                // The actual element is created with the default full mode, as is ownedActual
                // below.
                if (IsNotNullNodeElement(actual))
                {
                    templateParameterSubstitution.setActual(actual); // 设置实际参数
                }
            }

            // A missing formal leaves the substitution without a formal parameter but does not
            // make the result null.
            DataItem formalItemData;
            // 查找形式参数数据（formal）
            if (ExtendMethodService.TryGetDataProperty(dataItem, "formal", out formalData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, formalData.Value, out formalItemData))
            {
                // 创建形式参数对象
                TemplateParameter formalParameter = CreateTemplateParameter(formalItemData);
                // formal goes through CreateTemplateParameter in full mode, so it is dispatched by
                // schema to the connectable-element, classifier or operation variant before the
                // base parameter is used.
                if (IsNotNullNodeElement(formalParameter))
                {
                    templateParameterSubstitution.setFormal(formalParameter); // 设置形式参数
                }
            }

            DataItem ownedActualItemData;
            // 查找是否具有实际参数数据（ownedActual）
            if (ExtendMethodService.TryGetDataProperty(dataItem, "ownedActual", out ownedActualData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownedActualData.Value, out ownedActualItemData))
            {
                // 创建拥有的实际参数对象
                ParameterableElement ownedActual = CreateParameterableElement(ownedActualItemData);
                // ownedActual is created in full mode, like actual.
                if (IsNotNullNodeElement(ownedActual))
                {
                    templateParameterSubstitution.setOwnedActual(ownedActual); // 设置拥有的实际参数
                }
            }

            // The back-reference to the owning binding is created in simple mode, which returns
            // null when that binding has no signature; in that case nothing is set.
            DataItem templateBindingItemData;
            // 查找对应模板绑定数据
            if (TryGetPropertyDataByDataSpecification(dataItem, "templateBinding", out templateBindingData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateBindingData, out templateBindingItemData))
            {
                // 创建模板绑定对象
                TemplateBinding templateBinding = CreateTemplateBinding(templateBindingItemData, true);
                if (IsNotNullNodeElement(templateBinding))
                {
                    // The binding is attached only when IsNotNullNodeElement accepts it.
                    templateParameterSubstitution.setTemplateBinding(templateBinding); // 设置模板绑定
                }
            }

            // Every reference above is optional, so a substitution whose references all failed to
            // resolve is still returned with only its id and element fill.
            return templateParameterSubstitution;
        }

        /// <summary>
        /// 创建模板签名（TemplateSignature）。
        /// 模板签名定义了模板的参数列表，是模板定义和模板绑定的关键部分。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含模板签名的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 TemplateSignature 对象</returns>
        private TemplateSignature CreateTemplateSignature(DataItem dataItem, bool isSimple = false)
        {
            // 根据数据项的class属性判断具体的签名类型，调用相应的创建方法
            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("RedefinableTemplateSignature", default(SchemaOrigin)), false, false))
            {
                // Redefinable signatures are returned as a TEMPTemplateSignature wrapper in place
                // of a TemplateSignature, and none of the base steps below run for them.
                return CreateTEMPTemplateSignature(dataItem, isSimple); // 创建可重定义模板签名（临时类型）
            }
            
            // 如果不是特殊签名类型，使用基础的 TemplateSignature 创建
            TemplateSignature templateSignature = new TemplateSignature();
            
            // 设置模板签名的ID
            templateSignature.setXmiId(((DataProperty)dataItem).Id);
            
            // 设置模板签名的构造型
            SetStereotypeNodes(dataItem);


            // Only the base TemplateSignature reaches this point.
            if (isSimple)
            {
                AddSimpleCreateData(((DataProperty)dataItem).Id); // 如果是简化模式，添加到简化处理列表
            }

            // 在简化模式下直接返回
            if (isSimple)
            {
                return templateSignature;
            }

            // 判断是否需要完整创建数据
            if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
            {
                // This return skips the element fill, both parameter lists and the template
                // reference.
                return templateSignature; // 如果已经创建过，直接返回
            }

            // 填充模板签名的相关属性
            FillChildItemsForElement(templateSignature, dataItem);


            // ownedParameter and parameter each hold zero or more ids joined by ';'. For example,
            // "p1;p2" gives two lookups, and an id that does not resolve is skipped without error.
            string ownedParamerterData, paramerterData;
            DataProperty templateData;
            // 查找模板自己拥有的参数列表（ownedParameter）
            if (TryGetPropertyDataByDataSpecification(dataItem, "ownedParameter", out ownedParamerterData))
            {
                // 分割多个参数数据（用分号分隔）
                foreach (string parameterData in GeneralExtensionClass.ToListBySplit(ownedParamerterData, ';'))
                {
                    DataItem parameterItemData;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parameterData, out parameterItemData))
                    {
                        // 创建模板参数对象
                        TemplateParameter parameter = CreateTemplateParameter(parameterItemData, true);
                        if (IsNotNullNodeElement(parameter))
                        {
                            // Entries keep the order they have in the ';'-joined list.
                            templateSignature.addOwnedParameter(parameter); // 添加到模板自己的参数列表
                        }
                    }
                }
            }

            // 查找模板参数列表（parameter）
            if (TryGetPropertyDataByDataSpecification(dataItem, "parameter", out paramerterData))
            {
                // 分割多个参数数据（用分号分隔）
                foreach (string parameterData in GeneralExtensionClass.ToListBySplit(paramerterData, ';'))
                {
                    DataItem parameterItemData;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parameterData, out parameterItemData))
                    {
                        // 创建模板参数对象
                        TemplateParameter parameter = CreateTemplateParameter(parameterItemData);
                        if (IsNotNullNodeElement(parameter))
                        {
                            templateSignature.addParameter(parameter); // 添加到模板的参数列表
                        }
                    }
                }
            }
            // template is read as a DataProperty, and its Value holds the id of the signed
            // element.
            DataItem templateItemData;
            // 查找签名所属的被签名元素（template）
            if (ExtendMethodService.TryGetDataProperty(dataItem, "template", out templateData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateData.Value, out templateItemData))
            {
                // 创建被签名的模板元素对象
                TemplateableElement templateableElement = CreateTemplateableElement(templateItemData, true);
                // The signed element is created as a simple TemplateableElement, so its own
                // signature is not rebuilt from here.
                if (IsNotNullNodeElement(templateableElement))
                {
                    templateSignature.setTemplate(templateableElement); // 设置被签名的模板
                }
            }


            // The parameter lists and template are optional; a signature with none of them
            // resolved is still returned.
            return templateSignature;
        }

        /// <summary>
        /// 创建临时模板签名（TEMPTemplateSignature）。
        /// 临时对象保存可重定义模板签名，并在可能时转换为真实对象。
        /// </summary>
        /// <param name="dataItem">数据项对象</param>
        /// <param name="isSimple">是否采用简化模式创建</param>
        /// <returns>返回临时模板签名对象</returns>
        private TEMPTemplateSignature CreateTEMPTemplateSignature(DataItem dataItem, bool isSimple = false)
        {
            // The wrapper starts empty, and Tag receives whatever
            // CreateRedefinableTemplateSignature returns for the same isSimple flag, null
            // included.
            TEMPTemplateSignature instance = new TEMPTemplateSignature();
            
            // 创建可重定义模板签名并保存到临时对象中
            instance.Tag = CreateRedefinableTemplateSignature(dataItem, isSimple);

            // When TryGetRealDataAndType succeeds, its output replaces Tag; otherwise the object
            // from CreateRedefinableTemplateSignature stays there.
            object tag;
            // 尝试将临时类型转换为真实类型
            if (TryGetRealDataAndType(instance.Tag, out tag))
            {
                instance.Tag = tag; // 保存转换后的真实对象
            }
            
            // The null-conditional leaves DataType null when Tag is null; otherwise DataType is
            // the runtime class name of the stored object, which can differ from its declared
            // type.
            instance.DataType = instance.Tag?.GetType().Name;
            return instance;
        }

        /// <summary>
        /// 创建类型（Type）。
        /// 类型是所有 UML 分类器的基础类型。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含类型的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 Type 对象或其派生类，如果创建失败则返回 null</returns>
        private Type CreateType(DataItem dataItem, bool isSimple = false)
        {
            // 类型是所有分类器的基类，直接创建不同的分类器
            return CreateClassifier(dataItem, isSimple);
        }

        /// <summary>
        /// 创建类型化元素（TypedElement）。
        /// 类型化元素是具有类型信息的元素，可以是结构特性、行为特性、参数等。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含元素的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 TypedElement 对象或其派生类，如果创建失败则返回 null</returns>
        private TypedElement CreateTypedElement(DataItem dataItem, bool isSimple = false)
        {
            // 类型化元素是一个统称，实际创建会根据具体类型判断
            return CreateTempTypedElement(dataItem, isSimple);
        }

        /// <summary>
        /// 创建临时类型化元素（TEMPTypedElement）。
        /// 这是临时类型，需要根据具体的schema类型调用相应的创建方法。
        /// </summary>
        /// <param name="dataItem">数据项对象</param>
        /// <param name="isSimple">是否采用简化模式创建</param>
        /// <returns>返回临时类型化元素对象</returns>
        private TEMPTypedElement CreateTempTypedElement(DataItem dataItem, bool isSimple = false)
        {
            // The wrapper is always returned, even when the chosen creator returns null for Tag.
            TEMPTypedElement typedElement = new TEMPTypedElement();
            
            // 根据数据项的schema判断具体的类型化元素类型，创建相应的对象
            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("ObjectNode", default(SchemaOrigin)), false, false))
            {
                // ObjectNode is tested before ValueSpecification and ConnectableElement, and the
                // first match wins.
                typedElement.Tag = CreateObjectNode(dataItem, isSimple); // 创建对象节点
            }
            else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("ValueSpecification", default(SchemaOrigin)), false, false))
            {
                typedElement.Tag = CreateValueSpecification(dataItem, isSimple); // 创建值规范
            }
            else if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("ConnectableElement", default(SchemaOrigin)), false, false))
            {
                // The else branch covers every schema that matches none of the three kinds, so
                // CreateStructuralFeature is used as the fallback rather than returning null.
                typedElement.Tag = CreateConnectableElement(dataItem, isSimple); // 创建连接元素
            }
            else
            {
                // 如果没有匹配到特定类型，创建结构特性作为通用类型化元素
                typedElement.Tag = CreateStructuralFeature(dataItem, isSimple);
            }

            // When TryGetRealDataAndType succeeds, its output replaces the object stored in Tag;
            // otherwise the created object is kept as is.
            object tag;
            // 尝试将临时类型转换为真实类型
            if (TryGetRealDataAndType(typedElement.Tag, out tag))
            {
                typedElement.Tag = tag; // 保存转换后的真实对象
            }
            // DataType stays null when Tag is null; otherwise it is the runtime class name of Tag.
            typedElement.DataType = typedElement.Tag?.GetType().Name;
            return typedElement;
        }

        /// <summary>
        /// 创建用法关系（Usage）。
        /// 用法是依赖关系的一种，表示客户端以某种方式使用供应者。
        /// </summary>
        /// <param name="dataItem">数据项对象，包含用法关系的所有数据</param>
        /// <param name="isSimple">是否采用简化模式创建，简化模式下只创建基础属性</param>
        /// <returns>返回创建的 Usage 对象，如果创建失败则返回 null</returns>
        private Usage CreateUsage(DataItem dataItem, bool isSimple = false)
        {
            // 创建用法关系对象
            Usage usage = new Usage();
            
            // 设置基础属性（ID、名称等）
            SetBaseAttribute(usage, dataItem);

            // The id is registered before the client and supplier check, so it stays recorded even
            // when the usage is then rejected.
            if (isSimple)
            {
                AddSimpleCreateData(((DataProperty)dataItem).Id); // 如果是简化模式，添加到简化处理列表
            }

            // 在简化模式下填充关系相关属性
            if (isSimple)
            {
                // The simple path resolves client and supplier with
                // SimpleFillChildItemsForDependency; the full path below uses
                // FillChildItemsForDependency.
                SimpleFillChildItemsForDependency(usage, dataItem);
                // 验证客户端和供应者是否都存在
                if (usage.client == null || usage.supplier == null)
                {
                    // A usage must have both ends, so if either client or supplier is missing the
                    // caller gets null.
                    return null; // 缺少客户端或供应者则返回 null
                }
                return usage;
            }

            // 判断是否需要完整创建数据
            if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
            {
                // Like the other creators, this early return skips the client and supplier check
                // that follows.
                return usage; // 如果已经创建过，直接返回
            }

            // 填充依赖关系的相关属性（客户端和供应者）
            FillChildItemsForDependency(usage, dataItem);

            // 客户端和供应者都是必需的，缺少任何一个则返回 null
            if (usage.client == null || usage.supplier == null)
            {
                // Even after a full fill, an unresolved client or supplier makes the result null.
                return null; // 缺少客户端或供应者则返回 null
            }

            return usage;
        }






        #endregion

        #region 模板相关填充

        /// <summary>
        /// 填充有向关系元素的属性。
        /// 包括源元素和目标元素的信息。
        /// </summary>
        /// <param name="relationship">有向关系对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForDirectedRelationship(DirectedRelationship relationship, DataItem dataItem)
        {
            // 首先填充基础关系属性
            FillChildItemsForRelationship(relationship, dataItem);

            // source and target are single ids, not ';' lists; either end can be missing without
            // affecting the other.
            string sourceData, targetData;
            DataItem sourceItemData, targetItemData;
            // 获取并创建源元素
            if (TryGetPropertyDataByDataSpecification(dataItem, "source", out sourceData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sourceData, out sourceItemData))
            {
                // Each end is created as a simple Element, so the related elements are not filled
                // through this relationship.
                Element source = CreateElement(sourceItemData, true); // 创建源元素
                if (IsNotNullNodeElement(source))
                {
                    relationship.setSource(source); // 设置关系的源元素
                }
            }

            // 获取并创建目标元素
            if (TryGetPropertyDataByDataSpecification(dataItem, "target", out targetData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, targetData, out targetItemData))
            {
                Element target = CreateElement(targetItemData, true); // 创建目标元素
                if (IsNotNullNodeElement(target))
                {
                    relationship.setTarget(target); // 设置关系的目标元素
                }
            }
        }

        /// <summary>
        /// 填充命名元素的属性。
        /// 包括名称、可见性、依赖关系等。
        /// </summary>
        /// <param name="element">命名元素对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForNamedElement(NamedElement element, DataItem dataItem)
        {
            // 首先填充基础元素属性
            FillChildItemsForElement(element, dataItem);

            // name and qualifiedName are not resolved references: name comes from the item itself,
            // and qualifiedName is copied as stored rather than built from the namespace chain.
            string clientDependencyData, supplierDependencyData, name, namespaceData;
            DataProperty nameExpressionData, visibilityData;
            // 获取客户端依赖列表（当前元素是客户端时的依赖）
            if (TryGetPropertyDataByDataSpecification(dataItem, "clientDependency", out clientDependencyData))
            {
                // clientDependency and supplierDependency are ';'-joined id lists. Each resolved
                // entry becomes a simple-mode Dependency, and an unresolved or rejected entry is
                // dropped without affecting the rest.
                foreach (var item in GeneralExtensionClass.ToListBySplit(clientDependencyData, ';'))
                {
                    DataItem itemData;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out itemData))
                    {
                        Dependency clientDependency = CreateDependency(itemData, true);
                        if (IsNotNullNodeElement(clientDependency))
                        {
                            element.addClientDependency(clientDependency); // 添加客户端依赖
                        }
                    }
                }
            }

            // 获取供应者依赖列表（当前元素是供应者时的依赖）
            if (TryGetPropertyDataByDataSpecification(dataItem, "supplierDependency", out supplierDependencyData))
            {
                foreach (var item in GeneralExtensionClass.ToListBySplit(supplierDependencyData, ';'))
                {
                    DataItem supplierItemData;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out supplierItemData))
                    {
                        Dependency supplierDependency = CreateDependency(supplierItemData, true);
                        if (IsNotNullNodeElement(supplierDependency))
                        {
                            element.addSupplierDependency(supplierDependency); // 添加供应者依赖
                        }
                    }
                }
            }

            // 获取元素的名称
            name = ((DataProperty)dataItem).Value;
            // The name is the Value of the data item itself, not a named property, and it is
            // passed to setName unchanged, empty or null included.
            element.setName(name); // 设置元素名称

            DataItem exprItemData;
            // 获取名称表达式数据（动态名称）
            if (ExtendMethodService.TryGetDataProperty(dataItem, "nameExpression", out nameExpressionData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nameExpressionData.Value, out exprItemData))
            {
                // The name expression is created in simple mode as a StringExpression and set
                // alongside the plain name, not in its place.
                StringExpression nameExpression = CreateStringExpression(exprItemData, true); // 创建名称表达式
                if (IsNotNullNodeElement(nameExpression))
                {
                    element.setNameExpression(nameExpression); // 设置名称表达式
                }
            }



            DataItem nsItemData;
            // 获取元素所属的命名空间
            if (TryGetPropertyDataByDataSpecification(dataItem, "namespace", out namespaceData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, namespaceData, out nsItemData))
            {
                // The owning namespace is created as a simple TEMPNamespace and then cast
                // explicitly to Namespace before it is set.
                TEMPNamespace ownerNamespace = CreateTempNamespace(nsItemData, true); // 创建命名空间
                if (IsNotNullNodeElement(ownerNamespace))
                {
                    element.setNamespace((Namespace)ownerNamespace); // 设置所属命名空间
                }
            }


            // 获取元素的限定名称
            if (ExtendMethodService.TryGetDataProperty(dataItem, "qualifiedName", out DataProperty qualifiedNameData))
            {
                // The stored qualifiedName string is set unchanged.
                element.setQualifiedName(qualifiedNameData.Value); // 设置限定名称
            }

            // Enum.TryParse is called with "_" appended to the stored value. For example, a stored
            // "public" is looked up as "public_" case-sensitively; if nothing matches, the
            // visibility is left unchanged.
            VisibilityKind visibilityType;
            // 获取可见性类型并解析
            if (ExtendMethodService.TryGetDataProperty(dataItem, "visibility", out visibilityData) &&
                Enum.TryParse(visibilityData.Value + "_", out visibilityType))
            {
                element.setVisibility(visibilityType); // 设置元素的可见性
            }
        }

        /// <summary>
        /// 填充约束的属性。
        /// </summary>
        /// <param name="constraint">约束对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForConstraint(Constraint constraint, DataItem dataItem)
        {
            // 约束应该属于 PackageableElement，需要先创建包可包含元素的基础
            FillChildItemsForPackageableElement(constraint, dataItem);
        }

        /// <summary>
        /// 填充约束的属性（简化处理）。
        /// 包括约束的上下文和约束表达式。
        /// </summary>
        /// <param name="constraint">约束对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void SimpleChildItemsForConstraint(Constraint constraint, DataItem dataItem)
        {
            DataProperty constrainedElementData;
            string contextData;
            DataProperty specificationData;
            // 获取受约束的元素
            if (ExtendMethodService.TryGetDataProperty(dataItem, "constrainedElement", out constrainedElementData))
            {
                foreach (var item in GeneralExtensionClass.ToListBySplit(constrainedElementData.Value, ';'))
                {
                }
            }


            // The context is created as a simple TEMPNamespace and cast to Namespace, the same way
            // FillChildItemsForNamedElement handles the owning namespace.
            DataItem contextItemData;
            // 获取约束的上下文
            if (TryGetPropertyDataByDataSpecification(dataItem, "context", out contextData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, contextData, out contextItemData))
            {
                TEMPNamespace contextNamespace = CreateTempNamespace(contextItemData, true); // 创建上下文命名空间
                if (IsNotNullNodeElement(contextNamespace))
                {
                    constraint.setContext((Namespace)contextNamespace); // 设置约束的上下文
                }
            }


            // specification is read as a DataProperty whose Value holds the id of the constraint's
            // value specification.
            DataItem specItemData;
            // 获取值规范（约束表达式）
            if (ExtendMethodService.TryGetDataProperty(dataItem, "specification", out specificationData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specificationData.Value, out specItemData))
            {
                // The value specification is created in simple mode, so its own contents are not
                // filled through the constraint.
                ValueSpecification specification = CreateValueSpecification(specItemData, true); // 创建值规范
                if (IsNotNullNodeElement(specification))
                {
                    constraint.setSpecification(specification); // 设置约束的值规范
                }
            }
        }

        /// <summary>
        /// 填充实现关系的属性。
        /// 实现关系是依赖关系的派生类。
        /// </summary>
        /// <param name="realization">实现关系对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForRealization(Realization realization, DataItem dataItem)
        {
            // Realization adds no attributes of its own here; all of them come from
            // FillChildItemsForAbstraction.
            FillChildItemsForAbstraction(realization, dataItem);
        }

        /// <summary>
        /// 填充可包含元素的属性。
        /// 包括命名元素属性和可见性。
        /// </summary>
        /// <param name="element">可包含元素对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForPackageableElement(PackageableElement element, DataItem dataItem)
        {
            // 首先填充基础命名元素属性
            FillChildItemsForNamedElement(element, dataItem);

            // This uses the same "_" suffix rule as FillChildItemsForNamedElement; a stored value
            // that does not parse leaves whatever visibility the element already has.
            DataProperty visibilityData;
                VisibilityKind visibilityType2;

            // 获取可见性类型并解析
            if (ExtendMethodService.TryGetDataProperty(dataItem, "visibility", out visibilityData) &&
                Enum.TryParse(visibilityData.Value + "_", out visibilityType2))
            {
                element.setVisibility(visibilityType2); // 设置可见性
            }
        }

        /// <summary>
        /// 填充模板参数的属性。
        /// 包括默认值、参数化元素等。
        /// </summary>
        /// <param name="template">模板参数对象</param>
        /// <param name="dataItem">数据项对象</param>
        private void FillChildItemsForTemplateParameter(TemplateParameter template, DataItem dataItem)
        {
            // 首先填充基础元素属性
            FillChildItemsForElement(template, dataItem);

            // default, ownedDefault and signature come as DataProperty values whose Value is the
            // id, and the two parametered elements come as id strings; each reference is optional
            // and set only when it resolves.
            DataProperty defaulData;
            DataProperty ownedDefaultData;
            string parameteredElementData;
            string parameteredElementData2;
            DataProperty signatureData;
            DataItem defaultItemData;
            DataItem ownedDefaultItemData;
            DataItem parameteredElementItemData;
            DataItem paramEle2ItemData;
            DataItem signatureItemData;

            // 获取默认值
            if (ExtendMethodService.TryGetDataProperty(dataItem, "default", out defaulData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, defaulData.Value, out defaultItemData))
            {
                // default and parameteredElement are references and are created in simple mode.
                ParameterableElement defaultValue = CreateParameterableElement(defaultItemData, true); // 创建默认参数化元素
                if (IsNotNullNodeElement(defaultValue))
                {
                    template.setDefault(defaultValue); // 设置默认值
                }
            }



            // 获取拥有的默认值
            if (ExtendMethodService.TryGetDataProperty(dataItem, "ownedDefault", out ownedDefaultData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownedDefaultData.Value, out ownedDefaultItemData))
            {
                // ownedDefault and ownedParameteredElement are created in full mode, so owned
                // values are filled completely.
                ParameterableElement ownedDefaultValue = CreateParameterableElement(ownedDefaultItemData); // 创建拥有的默认参数化元素
                if (IsNotNullNodeElement(ownedDefaultValue))
                {
                    template.setOwnedDefault(ownedDefaultValue); // 设置拥有的默认值
                }
            }


            // 获取拥有的参数化元素
            if (TryGetPropertyDataByDataSpecification(dataItem, "ownedParameteredElement", out parameteredElementData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parameteredElementData, out parameteredElementItemData))
            {
                // The owned parametered element is created in full mode.
                ParameterableElement parameteredElement = CreateParameterableElement(parameteredElementItemData); // 创建参数化元素
                if (IsNotNullNodeElement(parameteredElement))
                {
                    template.setOwnedParameteredElement(parameteredElement); // 设置参数化元素
                }
            }



            // 获取参数化元素
            if (TryGetPropertyDataByDataSpecification(dataItem, "parameteredElement", out parameteredElementData2) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, parameteredElementData2, out paramEle2ItemData))
            {
                // parameteredElement is set separately from ownedParameteredElement above, so a
                // parameter can carry both.
                ParameterableElement parameteredElement = CreateParameterableElement(paramEle2ItemData, true); // 创建参数化元素
                if (IsNotNullNodeElement(parameteredElement))
                {
                    template.setParameteredElement(parameteredElement); // 设置参数化元素
                }
            }

            // 获取签名
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signature", out signatureData) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signatureData.Value, out signatureItemData))
            {
                // The signature back-reference is created in simple mode, so
                // CreateTemplateSignature returns before reading its parameter lists and does not
                // fill this parameter again.
                TemplateSignature signature = CreateTemplateSignature(signatureItemData, true); // 创建模板签名
                if (IsNotNullNodeElement(signature))
                {
                    template.setSignature(signature); // 设置签名
                }
            }
        }

        #endregion

    }
}
