/*
 * Wraps a behaviored-classifier DataItem in a TEMPBehavioredClassifier. Tag holds the built
 * element, or the real data reported by TryGetRealDataAndType, and DataType holds that object's
 * runtime type name.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.TempClass;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 创建临时行为分类元素
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private TEMPBehavioredClassifier CreateTempBehavioredClassifier(DataItem dataItem, bool isSimple = false)
        {
            var result = new TEMPBehavioredClassifier();
            // Actor is tested first, then UseCase, then Class, and any other schema is built as a
            // Collaboration.
            if (dataItem.SchemaId.IsGeneralizationFrom("Actor".ToSchemaId(SchemaOrigin.UMLPackage)))
                result.Tag = CreateActor(dataItem, isSimple);//参与者
            else if (dataItem.SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId(SchemaOrigin.UMLPackage)))
                result.Tag = CreateUseCase(dataItem, isSimple);//用例
            else if (dataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(SchemaOrigin.UMLPackage)))
                result.Tag = CreateClass(dataItem, isSimple);//类
            else
                result.Tag = CreateCollaboration(dataItem, isSimple);//协作
            // When TryGetRealDataAndType succeeds, Tag is replaced by the data it returns.
            if (TryGetRealDataAndType(result.Tag, out var realData))
                result.Tag = realData;
            // DataType becomes null when Tag is null.
            result.DataType = result.Tag?.GetType().Name;
            return result;
        }
    }
}
