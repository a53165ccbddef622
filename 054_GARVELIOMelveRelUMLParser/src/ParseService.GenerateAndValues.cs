/*
 * Builds an XMI file from an in-memory UML model held in an XmiDataView, and serializes the
 * literal, expression, tagged-value and time elements that model writing passes through.
 * GenerateXmiFile is the entry point: it stores the category and product settings in fields, then
 * a generator method loads a template into a fresh shared xmlDoc, finds its uml:Model element,
 * writes the model into it and saves it to the target path. Every Write* helper creates its nodes
 * through that shared xmlDoc, so the helpers only work while a generation call has set it up.
 * Write* methods write their base type's data first and their own after it, while Set* methods
 * read their own value first and then call their base.
 */
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;



using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Interactions;




using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;






using GARVELIO.MelveRel.UMLSyntax.Packages;


using GARVELIO.MelveRel.UMLSyntax.UseCases;


using File = System.IO.File;
using Model = GARVELIO.MelveRel.UMLSyntax.Packages.Model;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {

        /// <summary>
        /// 临时默写所有XMI属性字典
        /// </summary>
        private Dictionary<string, object> Dic = new Dictionary<string, object>();

        /// <summary>
        /// 临时属性Id-节点字典
        /// </summary>
        private List<RefProperty> refObjects = new List<RefProperty>();

        /// <summary>
        /// 临时工作目录
        /// </summary>
        public string baseDir = AppDomain.CurrentDomain.BaseDirectory + "/GARVELIO.MelveRel.UMLSyntax.dll";
        /// <summary>
        /// 是否为分析中心模式
        /// </summary>
        private bool IsAnalysisOfRhapsody = false;
        

        /// <summary>
        /// 临时制品资源字典
        /// </summary>
        private Dictionary<string, System.Xml.XmlNode> XmiNodeDic = new Dictionary<string, System.Xml.XmlNode>();

        private Dictionary<string, string> XmiAttachedFileDic = new Dictionary<string, string>();

        /// <summary>
        /// 临时解析文件列表
        /// </summary>
        private List<string> parsedFiles = new List<string>();

        /// <summary>
        /// 临时文件
        /// </summary>
        private string tempPath = "Template.xmi";
        /// <summary>
        /// SimConductor临时文件
        /// </summary>
        private string simConductorTempPath = "SimTemplate.xmi";

        /// <summary>
        /// 统一体临时文件
        /// </summary>
        private string uafTempPath = "UAFTemplate.xmi";

        /// <summary>
        /// 模软临时文件
        /// </summary>
        private string qualeraTempPath = "QualeraTemplate.xmi";

        /// <summary>
        /// 罗帕斯临时文件
        /// </summary>
        private string rhapsodyTempPath = "RhapsodyTemplate.xmi";

        /// <summary>
        /// 临时XMI对象
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// _productName, _productVersion and _ProductProfile hold defaults until GenerateXmiFile
        /// overwrites all three for the chosen category; _productVersion is then spliced into the
        /// loaded template text by GenerateMagicDrawXmiFile.
        /// </summary>
        private string _productName = "MagicDraw UML";

        private string _productVersion = "2021x";

        private string _ProductProfile = "MagicDraw_Profile";

        /// <summary>
        /// 当前友好生成的XMI类型
        /// </summary>
        private XMICategory currentCategory = XMICategory.MagicDraw;

        /// <summary>
        /// Reassigned on each generation call, so after an export it still refers to the last
        /// exported view.
        /// </summary>
        private XmiDataView _dataView = null;

        public Dictionary<string, string> DicElementClass = new Dictionary<string, string>();

        public ParseService()
        {
            GetElementClass();
        }

        /// <summary>
        /// currentCategory must be stored before the switch because GenerateMagicDrawXmiFile reads
        /// it to choose between two templates. magicDrawVersion is only used by the MagicDraw,
        /// SimConductor and UMLStandard branches. For example, calling this with
        /// XMICategory.SimConductor and version "v1" sets the product name to "MelveRel UML" and
        /// the version to "v1", then writes through GenerateMagicDrawXmiFile with the SimConductor
        /// template. An unlisted category falls to default and writes no file.
        /// </summary>
        public void GenerateXmiFile(XmiDataView dataView, string fullPath, XMICategory category, string magicDrawVersion = "")
        {
            this.currentCategory = category;
            switch (category)
            {
                case XMICategory.MagicDraw:
                    this._productName = "MagicDraw UML";
                    this._productVersion = magicDrawVersion;
                    this._ProductProfile = "MagicDraw_Profile";
                    GenerateMagicDrawXmiFile(dataView, fullPath);
                    break;
                case XMICategory.Qualera:
                    this._productName = "Qualera UML";
                    // Qualera and Rhapsody carry no product version.
                    this._productVersion = "";
                    this._ProductProfile = "Qualera_Profile";
                    GenerateQualeraXmiFile(dataView, fullPath);
                    break;
                case XMICategory.Rhapsody:
                    this._productName = "Rhapsody UML";
                    this._productVersion = "";
                    this._ProductProfile = "RhapsodyProfile";
                    GenerateRhapsodyXmiFile(dataView, fullPath);
                    break;
                // SimConductor and UMLStandard set identical product fields; they differ only in
                // the template file chosen inside GenerateMagicDrawXmiFile.
                case XMICategory.SimConductor:
                    this._productName = "MelveRel UML";
                    this._productVersion = magicDrawVersion;
                    this._ProductProfile = "MelveRel_Profile";
                    GenerateMagicDrawXmiFile(dataView, fullPath);
                    break;
                case XMICategory.UMLStandard:
                    this._productName = "MelveRel UML";
                    this._productVersion = magicDrawVersion;
                    this._ProductProfile = "MelveRel_Profile";
                    GenerateMagicDrawXmiFile(dataView, fullPath);
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Replaces the shared xmlDoc before doing anything else, so nodes created by the Write*
        /// helpers belong to this document. XmlDocument refuses to append nodes from another
        /// document. The template and its namespace set depend on dataView.ProjectType.
        /// </summary>
        private void GenerateMagicDrawXmiFile(XmiDataView dataView, string fullPath)
        {
            this._dataView = dataView;
            ///临时XML对象
            xmlDoc = new XmlDocument();
            Model model = dataView.ModelView;

            ///加载XML命名空间
            XmlNamespaceManager xmlManager = new XmlNamespaceManager(xmlDoc.NameTable);

            // SysML and UML share one template family. UAF has its own template and fewer
            // registered prefixes. Any other project type loads no template, so the document stays
            // empty when the query below runs.
            if (dataView.ProjectType == ProjectType.SysML|| dataView.ProjectType == ProjectType.UML)
            {
                /////加载XML模板文件
                string tempFilePath = currentCategory == XMICategory.SimConductor ? this.simConductorTempPath : this.tempPath;
                // The template path is relative, so it resolves against the process's current
                // working directory, not against the application's base directory.
                xmlDoc.Load(tempFilePath);
                // The replacement runs on the serialized text and then reparses the whole
                // document, so every occurrence of "2022x" changes, whether it sits in an
                // attribute or in element content. If the caller left magicDrawVersion at its
                // default "", each occurrence is removed rather than replaced.
                xmlDoc.InnerXml = xmlDoc.InnerXml.Replace("2022x", this._productVersion);
                /////添加对应的命名空间
                xmlManager.AddNamespace("uml", "http://www.omg.org/spec/UML/20131001");
                xmlManager.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
                xmlManager.AddNamespace("MD_Customization_for_SysML__additional_stereotypes", "http://www.magicdraw.com/spec/Customization/180/SysML");
                xmlManager.AddNamespace("sysml", "http://www.omg.org/spec/SysML/20181001/SysML");
                xmlManager.AddNamespace("MagicDraw_Profile", "http://www.omg.org/spec/UML/20131001/MagicDrawProfile");
            }
            else if (dataView.ProjectType == ProjectType.UAF)
            {
                /////加载XML模板文件
                xmlDoc.Load(uafTempPath);
                // The UAF template is searched for the literal "2021x" instead of "2022x".
                xmlDoc.InnerXml = xmlDoc.InnerXml.Replace("2021x", this._productVersion);
                /////添加对应的命名空间
                xmlManager.AddNamespace("uml", "http://www.omg.org/spec/UML/20131001");
                xmlManager.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
            }
            // "//uml:Model" returns the first matching element in document order. It returns null
            // when the template has no such element under the registered URI.
            XmlElement xmlEle = xmlDoc.SelectSingleNode("//uml:Model", xmlManager) as XmlElement;

            /////将UI-SyntaxTree中的值写进XMI节点
            WriteModelAttribute(xmlEle, model);

            // This relies on the template layout: the root element must be the second top-level
            // node, for example right after the XML declaration.
            XmlElement rootEle = xmlDoc.ChildNodes[1] as XmlElement;
            ////将文档附注添加进XMI
            WriteDocumentationNode(rootEle);
            /////将附加文件添加进XMI
            WriteAdditionalNode(dataView, rootEle);
            // XmlDocument.Save overwrites any existing file at fullPath.
            xmlDoc.Save(fullPath);
        }

        /// <summary>
        /// Follows the same load-query-write-save path as GenerateMagicDrawXmiFile. It uses an
        /// older set of namespace URIs, does no version substitution and adds no documentation
        /// node, and it saves only when the Model element was found.
        /// </summary>
        private void GenerateRhapsodyXmiFile(XmiDataView dataView, string fullPath)
        {
            this._dataView = dataView;
            ///临时XML对象
            xmlDoc = new XmlDocument();
            Model model = dataView.ModelView;

            ///加载XML命名空间
            XmlNamespaceManager xmlManager = new XmlNamespaceManager(xmlDoc.NameTable);

            /////加载XML模板文件
            xmlDoc.Load(this.rhapsodyTempPath);
            /////添加对应的命名空间
            xmlManager.AddNamespace("uml", "http://www.omg.org/spec/UML/20090901");
            xmlManager.AddNamespace("xmi", "http://schema.omg.org/spec/XMI/2.1");
            xmlManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xmlManager.AddNamespace("sysml", "http://www.omg.org/spec/SysML/20120401/SysML");
            xmlManager.AddNamespace("Blocks", "http://stm.RHPSysML/schemas/Blocks/_KQklIu6hEeeafbdHjG-0qQ/0");
            xmlManager.AddNamespace("RhapsodyProfile", "http://RhapsodyStandardModel/schemas/RhapsodyProfile/_KQj-EO6hEeeafbdHjG-0qQ/0");
            xmlManager.AddNamespace("RHP", "http://RhapsodyStandardModel.RhpProperties/schemas/RHP/_KQklIO6hEeeafbdHjG-0qQ/0");
            xmlManager.AddNamespace("PredefinedTypes_profile", "http://RhapsodyStandardModel.PredefinedTypes/schemas/PredefinedTypes_profile/_KQqrwO6hEeeafbdHjG-0qQ/0");
            XmlElement xmlEle = xmlDoc.SelectSingleNode("//uml:Model", xmlManager) as XmlElement;

            // When the template has no uml:Model under the registered URI, nothing is written and
            // no file is produced, and this method raises no error of its own.
            if (xmlEle != null)
            {
                /////将UI-SyntaxTree中的值写进XMI节点
                WriteModelAttribute(xmlEle, model);

                XmlElement rootEle = xmlDoc.ChildNodes[1] as XmlElement;
                /////将附加文件添加进XMI
                WriteAdditionalNodeForRhapsody(dataView, rootEle);
                xmlDoc.Save(fullPath);
            }
        }

        #region LiteralBoolean
        /// <summary>
        /// writeTypeFlag together with the exact GetType() check means xmi:type is written once, by
        /// the method matching the object's runtime type. For a LiteralBoolean, this method writes
        /// the type. The base call below then reaches WriteValueSpecificationAttribute and
        /// WriteTypedElementAttribute, which write only inherited data. Passing false suppresses
        /// the type entirely.
        /// </summary>
        private void WriteLiteralBooleanAttribute(XmlElement xmlEle, LiteralBoolean obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralBoolean))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
            // A false value writes no attribute, so on reading the model keeps whatever value its
            // constructor gave it.
            if (obj.value != false)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<LiteralBoolean>(a => a.value));
                // bool.ToString produces "True". bool.Parse in SetLiteralBooleanAttribute accepts
                // this case-insensitively, so a written value reads back unchanged.
                xmlAttr.Value = obj.value.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        /// <summary>
        /// Get* methods create an empty model and let the matching Set* method fill it from the
        /// node. Set* reads its own property first, then delegates to its base Set* method.
        /// </summary>
        private LiteralBoolean GetLiteralBoolean(XmlNode node)
        {
            var model = new LiteralBoolean();
            SetLiteralBooleanAttribute(model, node);
            return model;
        }

        private void SetLiteralBooleanAttribute(LiteralBoolean model, XmlNode node)
        {
            if (TryGetPropertyValue<LiteralBoolean>(a => a.value, node, out string strValue))
            {
                // bool.Parse throws FormatException for text other than true or false (ignoring
                // case and surrounding whitespace), such as "1" or "yes".
                model.setValue(bool.Parse(strValue));
            }
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralInteger
        private void WriteLiteralIntegerAttribute(XmlElement xmlEle, LiteralInteger obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralInteger))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
            // Only nonzero values are written: a value of 5 gives value="5", while 0 gives no
            // attribute at all.
            if (obj.value != 0)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<LiteralInteger>(a => a.value));
                xmlAttr.Value = obj.value.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        private LiteralInteger GetLiteralInteger(XmlNode node)
        {
            var model = new LiteralInteger();
            SetLiteralIntegerAttribute(model, node);
            return model;
        }

        private void SetLiteralIntegerAttribute(LiteralInteger model, XmlNode node)
        {
            if (TryGetPropertyValue<LiteralInteger>(a => a.value, node, out string strValue))
            {
                // int.Parse throws FormatException for non-integer text and OverflowException
                // beyond the Int32 range, for example "3000000000".
                model.setValue(int.Parse(strValue));
            }
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralNull
        /// <summary>
        /// LiteralNull carries no value of its own, so it writes only the xmi:type and the
        /// inherited value-specification data.
        /// </summary>
        private void WriteLiteralNullAttribute(XmlElement xmlEle, LiteralNull obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralNull))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
        }

        private LiteralNull GetLiteralNull(XmlNode node)
        {
            var model = new LiteralNull();
            SetLiteralNullAttribute(model, node);
            return model;
        }

        private void SetLiteralNullAttribute(LiteralNull model, XmlNode node)
        {
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralReal
        private void WriteLiteralRealAttribute(XmlElement xmlEle, LiteralReal obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralReal))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
            // float.ToString uses the current culture. Under a culture with a comma decimal
            // separator, 1.5 is written as "1,5".
            if (obj.value != 0f)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<LiteralReal>(a => a.value));
                xmlAttr.Value = obj.value.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        private LiteralReal GetLiteralReal(XmlNode node)
        {
            var model = new LiteralReal();
            SetLiteralRealAttribute(model, node);
            return model;
        }

        private void SetLiteralRealAttribute(LiteralReal model, XmlNode node)
        {
            if (TryGetPropertyValue<LiteralReal>(a => a.value, node, out string strValue))
            {
                // float.Parse also uses the current culture, so a file written and read under
                // different cultures can misread the decimal separator or fail with
                // FormatException.
                model.setValue(float.Parse(strValue));
            }
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralSpecification
        /// <summary>
        /// The two-argument calls from the literal writers bind to the overload below, because C#
        /// prefers a candidate that needs no default argument. That overload skips the type check
        /// and goes straight to the value-specification data.
        /// </summary>
        private void WriteLiteralSpecificationAttribute(XmlElement xmlEle, LiteralSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteValueSpecificationAttribute(xmlEle, obj);
        }

        /// <summary>
        /// Reached by every literal writer in this file. It adds nothing beyond
        /// WriteValueSpecificationAttribute.
        /// </summary>
        private void WriteLiteralSpecificationAttribute(XmlElement xmlEle, LiteralSpecification obj)
        {
            WriteValueSpecificationAttribute(xmlEle, obj);
        }

        private void SetLiteralSpecificationAttribute(LiteralSpecification model, XmlNode node)
        {
            SetValueSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralString
        private void WriteLiteralStringAttribute(XmlElement xmlEle, LiteralString obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralString))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
            // Both null and "" leave out the value attribute.
            if (!string.IsNullOrEmpty(obj.value))
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<LiteralString>(a => a.value));
                xmlAttr.Value = obj.value.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        private LiteralString GetLiteralString(XmlNode node)
        {
            var model = new LiteralString();
            SetLiteralStringAttribute(model, node);
            return model;
        }

        private void SetLiteralStringAttribute(LiteralString model, XmlNode node)
        {
            if (TryGetPropertyValue<LiteralString>(a => a.value, node, out string strValue))
            {
                model.setValue(strValue);
            }
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region LiteralUnlimitedNatural
        private void WriteLiteralUnlimitedNaturalAttribute(XmlElement xmlEle, LiteralUnlimitedNatural obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(LiteralUnlimitedNatural))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteLiteralSpecificationAttribute(xmlEle, obj);
            // The value is kept as text in naturalValue, so an unlimited value such as "*" passes
            // through as written. The attribute name is the literal "value" rather than one taken
            // from a property expression. obj.value must be non-null for this check to run.
            if (!string.IsNullOrEmpty(obj.value.naturalValue))
            {
                var xmlAttr = xmlDoc.CreateAttribute("value");
                xmlAttr.Value = obj.value.naturalValue.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        /// <summary>
        /// Reads only inherited data; no value is read back from the node here.
        /// </summary>
        private void SetLiteralUnlimitedNaturalAttribute(LiteralUnlimitedNatural model, XmlNode node)
        {
            SetLiteralSpecificationAttribute(model, node);
        }
        #endregion

        #region Observation
        private void WriteObservationAttribute(XmlElement xmlEle, Observation obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Observation))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WritePackageableElementAttribute(xmlEle, obj);
        }
        #endregion

        #region OpaqueExpression
        private void WriteOpaqueExpressionAttribute(XmlElement xmlEle, OpaqueExpression obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(OpaqueExpression))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteValueSpecificationAttribute(xmlEle, obj);
            if (obj.behavior != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<OpaqueExpression>(a => a.behavior));
                xmlAttr.Value = GetTempAttributeValue(obj.behavior);
                xmlEle.Attributes.Append(xmlAttr);
            }
            if (obj.result != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<OpaqueExpression>(a => a.result));
                xmlAttr.Value = GetTempAttributeValue(obj.result);
                xmlEle.Attributes.Append(xmlAttr);
            }

            // Bodies are written first, then languages, each as its own repeated child element in
            // list order. UML pairs the i-th body with the i-th language, so the order of both
            // lists must be preserved.
            foreach (string body in obj.body)
            {
                XmlElement xmlBodyEle = xmlDoc.CreateElement(GetPropertyName<OpaqueExpression>(a => a.body));
                xmlBodyEle.InnerText = body;

                xmlEle.AppendChild(xmlBodyEle);
            }

            foreach (string language in obj.language)
            {
                XmlElement xmlLanguageEle = xmlDoc.CreateElement(GetPropertyName<OpaqueExpression>(a => a.language));
                xmlLanguageEle.InnerText = language;

                xmlEle.AppendChild(xmlLanguageEle);
            }
        }

        private OpaqueExpression GetOpaqueExpression(XmlNode node)
        {
            var model = new OpaqueExpression();
            SetOpaqueExpressionAttribute(model, node);
            return model;
        }

        /// <summary>
        /// Only the value-specification step runs, so body, language, behavior and result are not
        /// read back from the node.
        /// </summary>
        private void SetOpaqueExpressionAttribute(OpaqueExpression model, XmlNode node)
        {
            SetValueSpecificationAttribute(model, node);
        }
        #endregion

        #region RealTaggedValue
        /// <summary>
        /// Unlike LiteralReal, a tagged value's value is written as a child element with inner text
        /// rather than as an attribute, and only when nonzero.
        /// </summary>
        private void WriteRealTaggedValueAttribute(XmlElement xmlEle, RealTaggedValue obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(RealTaggedValue))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            // The base call uses the default writeTypeFlag, but GetType() is RealTaggedValue, not
            // TaggedValue, so WriteTaggedValueAttribute writes no second xmi:type.
            WriteTaggedValueAttribute(xmlEle, obj);
            if (obj.value != 0f)
            {
                var xmlAttr = xmlDoc.CreateElement(GetPropertyName<StringTaggedValue>(a => a.value));
                xmlAttr.InnerText = obj.value.ToString();
                xmlEle.AppendChild(xmlAttr);
            }
        }
        #endregion

        #region StringExpression
        private void WriteStringExpressionAttribute(XmlElement xmlEle, StringExpression obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(StringExpression))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteTemplateableElementAttribute(xmlEle, obj);
        }
        #endregion

        #region StringTaggedValue
        private void WriteStringTaggedValueAttribute(XmlElement xmlEle, StringTaggedValue obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(StringTaggedValue))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteTaggedValueAttribute(xmlEle, obj);
            if (!string.IsNullOrEmpty(obj.value))
            {
                var xmlAttr = xmlDoc.CreateElement(GetPropertyName<StringTaggedValue>(a => a.value));
                xmlAttr.InnerText = obj.value;
                xmlEle.AppendChild(xmlAttr);
            }
        }
        #endregion

        #region TaggedValue
        /// <summary>
        /// The tagged-value chain goes straight to WriteElementAttribute, bypassing the
        /// typed-element data that the value-specification chain writes.
        /// </summary>
        private void WriteTaggedValueAttribute(XmlElement xmlEle, TaggedValue obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TaggedValue))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteElementAttribute(xmlEle, obj);
        }
        #endregion

        #region TimeConstraint
        /// <summary>
        /// The time constraint writes the interval-constraint data first, then its own firstEvent
        /// flag and nested specification.
        /// </summary>
        private void WriteTimeConstraintAttribute(XmlElement xmlEle, TimeConstraint obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TimeConstraint))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteIntervalConstraintAttribute(xmlEle, obj);
            // firstEvent is emitted here only when it is false. WriteTimeObservationAttribute
            // emits its own firstEvent only when it is true.
            if (!obj.firstEvent)
            {
                var xmlElement = xmlDoc.CreateElement(GetPropertyName<TimeConstraint>(a => a.firstEvent));
                xmlElement.InnerText = obj.firstEvent.ToString();
                xmlEle.AppendChild(xmlElement);
            }
            // The specification becomes a nested child element, and ReflexWriteChildAttribute
            // fills it from the specification object.
            if (obj.specification != null)
            {
                var xmlNode = xmlDoc.CreateElement(GetPropertyName<TimeConstraint>(a => a.specification));
                ReflexWriteChildAttribute(xmlNode, obj.specification);
                xmlEle.AppendChild(xmlNode);
            }
        }
        #endregion

        #region TimeExpression
        private void WriteTimeExpressionAttribute(XmlElement xmlEle, TimeExpression obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TimeExpression))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteValueSpecificationAttribute(xmlEle, obj);
            if (obj.expr != null)
            {
                // expr becomes a child element named after the property and filled by
                // ReflexWriteChildAttribute, whereas each observation gets a child with the fixed
                // name "observation".
                var xmlNode = xmlDoc.CreateElement(GetPropertyName<TimeExpression>(a => a.expr));
                ReflexWriteChildAttribute(xmlNode, obj.expr);
                xmlEle.AppendChild(xmlNode);
            }
            foreach (var o in obj.observation)
            {
                var xmlNode = xmlDoc.CreateElement("observation");
                ReflexWriteChildAttribute(xmlNode, o);
                xmlEle.AppendChild(xmlNode);
            }
        }

        private TimeExpression GetTimeExpression(XmlNode node)
        {
            var model = new TimeExpression();
            SetTimeExpressionAttribute(model, node);
            return model;
        }

        /// <summary>
        /// Only children whose xmi:type is "uml:LiteralString" are read, and setExpr is called once
        /// for each such child in document order. Children with any other type, including
        /// observations, are ignored.
        /// </summary>
        private void SetTimeExpressionAttribute(TimeExpression model, XmlNode node)
        {
            SetValueSpecificationAttribute(model, node);
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (TryGetPropertyValue("xmi:type", childNode, out string xmiType))
                {
                    if (xmiType == "uml:LiteralString")
                    {
                        var item = GetLiteralString(childNode);
                        model.setExpr(item);
                    }
                }
            }
        }
        #endregion

        #region TimeInterval
        private void WriteTimeIntervalAttribute(XmlElement xmlEle, TimeInterval obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TimeInterval))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteIntervalAttribute(xmlEle, obj);
            // max and min are written as attributes whose text comes from GetTempAttributeValue,
            // not as nested elements.
            if (obj.max != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<TimeInterval>(a => a.max));
                xmlAttr.Value = GetTempAttributeValue(obj.max);
                xmlEle.Attributes.Append(xmlAttr);
            }
            if (obj.min != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<TimeInterval>(a => a.min));
                xmlAttr.Value = GetTempAttributeValue(obj.min);
                xmlEle.Attributes.Append(xmlAttr);
            }
        }
        #endregion

        #region TimeObservation
        private void WriteTimeObservationAttribute(XmlElement xmlEle, TimeObservation obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TimeObservation))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteObservationAttribute(xmlEle, obj);
            // Written only when true, as a child element with the text "True".
            if (obj.firstEvent)
            {
                var xmlElement = xmlDoc.CreateElement(GetPropertyName<TimeObservation>(a => a.firstEvent));
                xmlElement.InnerText = obj.firstEvent.ToString();
                xmlEle.AppendChild(xmlElement);
            }
            // The event is written as a child element that carries an idref attribute, built from
            // GetTempAttributeValue of the referenced event.
            if (obj.event_ != null)
            {
                var xmlNode = xmlDoc.CreateElement(GetPropertyName<TimeObservation>(a => a.event_));
                WriteIdrefAttribute(xmlNode, GetTempAttributeValue(obj.event_));
                xmlEle.AppendChild(xmlNode);
            }
        }
        #endregion

        #region ValueSpecification
        /// <summary>
        /// The common end of the literal, opaque-expression and time-expression chains; everything
        /// past this point is typed-element data.
        /// </summary>
        private void WriteValueSpecificationAttribute(XmlElement xmlEle, ValueSpecification obj)
        {
            WriteTypedElementAttribute(xmlEle, obj);
        }

        private void SetValueSpecificationAttribute(ValueSpecification model, XmlNode node)
        {
        }
        #endregion
    }
}
