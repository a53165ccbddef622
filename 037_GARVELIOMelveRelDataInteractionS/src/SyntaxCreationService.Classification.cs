/*
 * Builds UML syntax nodes for classification elements from DataItem records of the current work
 * held by SingleApp. These elements are template parameters, features, generalizations and their
 * sets, instance specifications and values, and operations. Each Create method makes the node and
 * copies its id and stereotypes or base attributes. It stops at a shell when isSimple is true
 * (recording the id through AddSimpleCreateData) or when DecideIsFullCreatedData reports the id;
 * otherwise it fills inherited children and then reads each property. Properties that reference
 * other elements hold ids, semicolon-separated when multi-valued, and ids not found in the current
 * work are skipped. Referenced elements are mostly built with isSimple true, but some, such as
 * operation parameters and pre- and postconditions, are built fully.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using SingleApp = MelveRel.AppFrame.Core.SingleApp;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.DataAccess;
using System.Xml.Serialization;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Tag first holds the Classifier from CreateClassifier, and if TryGetRealDataAndType
        /// yields another object, that object replaces it. DataType is the runtime type name of
        /// whatever Tag ends up holding, and stays null when Tag is null thanks to the
        /// null-conditional.
        /// </summary>
        private TEMPClassifierForRedefinableElement CreateTempClassifierForRedefinableElement
		( DataItem dataItem,bool isSimple=false)
		{
			TEMPClassifierForRedefinableElement tempLyr=new TEMPClassifierForRedefinableElement();
			tempLyr.Tag=CreateClassifier(dataItem,isSimple);
			object realData=null;
			if ( TryGetRealDataAndType(tempLyr.Tag,out realData))
			{
				 tempLyr.Tag=realData;
			}
			tempLyr.DataType=tempLyr.Tag?.GetType().Name;
			return tempLyr;
		}
		/// <summary>
		/// Builds a classifier template parameter whose constraining classifiers and parametered
		/// element are created as shells through CreateClassifier with isSimple true.
		/// </summary>
		private ClassifierTemplateParameter CreateClassifierTemplateParameter
		( DataItem dataItem,bool isSimple=false)
		{
			ClassifierTemplateParameter node=new ClassifierTemplateParameter();
			node.setXmiId(dataItem.Id);
			// Stereotype nodes are set before the isSimple exit, so shells get them too.
			SetStereotypeNodes(dataItem);
			// In simple mode the id is recorded through AddSimpleCreateData and the bare node is
			// returned; nothing below runs.
			if (isSimple){AddSimpleCreateData(dataItem.Id);}
			if (isSimple) {return node;}
			// When DecideIsFullCreatedData returns true for this id, the node also comes back
			// without children or properties.
			if (DecideIsFullCreatedData(dataItem.Id)){return node;}
			FillChildItemsForTemplateParameter(node,dataItem);
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.allowSubstitutable.ToString(),out DataProperty allowSubstitutable))
			{
				// Text that bool.TryParse rejects, for example "yes", leaves the setting untouched
				// instead of failing.
				if (bool.TryParse(allowSubstitutable.Value, out bool newallowSubstitutable)) { node.setAllowSubstitutable(newallowSubstitutable); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.constrainingClassifier.ToString(),out DataProperty constrainingClassifier))
			{
				// The property holds ids joined by semicolons, so "c1;c2" gives two lookups. An id
				// not found in the current work is skipped, and classifiers failing
				// IsNotNullNodeElement are not added.
				foreach (var constrainingClassifierId in constrainingClassifier.Value.ToListBySplit(";").ToList())
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,constrainingClassifierId,out DataItem constrainingClassifierItem)) {continue;}
					Classifier newconstrainingClassifier = CreateClassifier(constrainingClassifierItem,true);
					if (IsNotNullNodeElement(newconstrainingClassifier)) {node.addConstrainingClassifier(newconstrainingClassifier);}
				}
			}
			// The parametered element is read through TryGetPropertyDataByDataSpecification rather
			// than a plain property value, and must also resolve to an item in the current work.
			if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.parameteredElement.ToString(),out string dataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,dataspec,out DataItem dataspecitem) )
				{
					Classifier LinkingNode = CreateClassifier(dataspecitem,true);
					if (IsNotNullNodeElement(LinkingNode)) {node.setParameteredElement(LinkingNode);}
				}
			return node;
		}
		/// <summary>
		/// Dispatches on the item's schema: BehavioralFeature is tested before StructuralFeature,
		/// and any item matching neither goes to CreateConnector. isSimple is passed through
		/// unchanged.
		/// </summary>
		private Feature CreateFeature
		( DataItem dataItem,bool isSimple=false)
		{
		    if (dataItem.SchemaId.IsGeneralizationFrom("BehavioralFeature".ToSchemaId(SchemaOrigin.System)))
		    {
		        return CreateBehavioralFeature(dataItem, isSimple);
		    }
		    if (dataItem.SchemaId.IsGeneralizationFrom("StructuralFeature".ToSchemaId(SchemaOrigin.System))) 
		    {
		        return CreateStructuralFeature(dataItem, isSimple);
		    }
		    return CreateConnector(dataItem, isSimple);
		}
		/// <summary>
		/// Returns null whenever no general classifier was resolved, so callers check the result;
		/// CreateGeneralizationSet does so through IsNotNullNodeElement.
		/// </summary>
		private Generalization CreateGeneralization
		( DataItem dataItem,bool isSimple=false)
		{
		    Generalization node = new Generalization();
		    SetBaseAttribute(node,dataItem);
		    // The general is resolved before the isSimple exit because both the simple and the
		    // full path use it to decide whether to return null.
		    if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.general.ToString(),out string generaldataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,generaldataspec,out DataItem generaldataspecitem) )
		    {
		        node.setGeneral(CreateClassifier(generaldataspecitem,true));
		    }	
		        
		    // The id is recorded even when the simple path then returns null for a missing
		    // general.
		    if (isSimple){AddSimpleCreateData(dataItem.Id);}
		    if (isSimple) {if (node.general == null) {return null;}return node;}
		    // This early return comes before the final general check, so on this path a node
		    // without a general can be returned.
		    if (DecideIsFullCreatedData(dataItem.Id)){return node;}
		    FillChildItemsForDirectedRelationship(node,dataItem);
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.generalizationSet.ToString(),out DataProperty generalizationSet))
		    {
		        // Each listed set is built with isSimple true, and CreateGeneralizationSet builds
		        // its generalizations simply in turn, so neither expands the other fully.
		        foreach (var generalizationSetId in generalizationSet.Value.ToListBySplit(";").ToList())
		        {
		            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,generalizationSetId,out DataItem generalizationSetItem)) {continue;}
		            GeneralizationSet newgeneralizationSet = CreateGeneralizationSet(generalizationSetItem,true);
		            if (IsNotNullNodeElement(newgeneralizationSet)) {node.addGeneralizationSet(newgeneralizationSet);}
		        }
		    }
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isSubstitutable.ToString(),out DataProperty isSubstitutable))
		    {
				if (bool.TryParse(isSubstitutable.Value, out bool newisSubstitutable)) { node.setIsSubstitutable(newisSubstitutable); }
			}
			// specific is resolved the same way as general, but unlike general it does not affect
			// whether the node is returned.
			if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.specific.ToString(),out string specificdataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,specificdataspec,out DataItem specificdataspecitem) )
		    {
		        Classifier LinkingNode = CreateClassifier(specificdataspecitem,true);
		        if (IsNotNullNodeElement(LinkingNode)) {node.setSpecific(LinkingNode);}
		    }
		    if (node.general == null) { return null; }
			return node;
		}
		/// <summary>
		/// Builds a generalization set from semicolon-separated generalization ids, each created
		/// with isSimple true. Such a generalization may come back null when its general cannot be
		/// resolved, and only results passing IsNotNullNodeElement are added.
		/// </summary>
		private GeneralizationSet CreateGeneralizationSet
		( DataItem dataItem,bool isSimple=false)
		{
			GeneralizationSet node=new GeneralizationSet();
			SetBaseAttribute(node,dataItem);
			if (isSimple){AddSimpleCreateData(dataItem.Id);}
			if (isSimple) {return node;}
			if (DecideIsFullCreatedData(dataItem.Id)){return node;}
			// Children are filled as for a packageable element before the set's own properties are
			// read.
			FillChildItemsForPackageableElement(node,dataItem);
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.generalization.ToString(),out DataProperty generalization))
		    {
		        foreach (var generalizationId in generalization.Value.ToListBySplit(";").ToList())
		        {
		            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,generalizationId,out DataItem generalizationItem)) {continue;}
		            Generalization newgeneralization = CreateGeneralization(generalizationItem,true);
		            if (IsNotNullNodeElement(newgeneralization)) {node.addGeneralization(newgeneralization);}
		        }
		    }
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isCovering.ToString(),out DataProperty isCovering))
		    {
				if (bool.TryParse(isCovering.Value, out bool newisCovering)) { node.setIsCovering(newisCovering); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isDisjoint.ToString(),out DataProperty isDisjoint))
			{
				if (bool.TryParse(isDisjoint.Value, out bool newisDisjoint)) { node.setIsDisjoint(newisDisjoint); }
			}
			// Unlike general or specific in CreateGeneralization, the powertype property value is
			// itself taken as the item id.
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.powertype.ToString(),out DataProperty powertype) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,powertype.Value,out DataItem powertypeItem))
			{
				Classifier newpowertype = CreateClassifier(powertypeItem,true);
				if (IsNotNullNodeElement(newpowertype)) {node.setPowertype(newpowertype);}
			}
		    return node;
		}
		/// <summary>
		/// Items whose schema generalizes from EnumerationLiteral are handed to
		/// CreateEnumerationLiteral before anything is built here.
		/// </summary>
		private InstanceSpecification CreateInstanceSpecification
		( DataItem dataItem,bool isSimple=false)
		{
		    if (dataItem.SchemaId.IsGeneralizationFrom("EnumerationLiteral".ToSchemaId(SchemaOrigin.System)))
		    {
		        return CreateEnumerationLiteral(dataItem, isSimple);
		    }
		    InstanceSpecification node = new InstanceSpecification();
		    SetBaseAttribute(node,dataItem);
		    // Classifiers are attached before the isSimple exit, so a simple instance
		    // specification still carries its classifier shells. Their ids are
		    // semicolon-separated.
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.classifier.ToString(),out DataProperty classifier))
		    {
		        foreach (var classifierId in classifier.Value.ToListBySplit(';'))
		        {
		            if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,classifierId,out DataItem classifierItem)) {continue;}
		            Classifier newclassifier = CreateClassifier(classifierItem,true);
		            if (IsNotNullNodeElement(newclassifier)) {node.addClassifier(newclassifier);}
		        }
		    }
		    if (isSimple){AddSimpleCreateData(dataItem.Id);}
			if (isSimple) {return node;}
			if (DecideIsFullCreatedData(dataItem.Id)){return node;}
			// Only the full path fills instance-specification children.
			FillChildItemsForInstanceSpecification(node,dataItem);
			return node;
		}
		/// <summary>
		/// The instance reference is resolved before the isSimple exit, so shells and full nodes
		/// both carry it. The referenced InstanceSpecification is built simply and so holds only
		/// base attributes and classifiers.
		/// </summary>
		private InstanceValue CreateInstanceValue
		( DataItem dataItem,bool isSimple=false)
		{
			InstanceValue node=new InstanceValue();
			SetBaseAttribute(node,dataItem);
		    if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.instance.ToString(),out DataProperty instance) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,instance.Value,out DataItem instanceItem))
		    {
		        InstanceSpecification newinstance = CreateInstanceSpecification(instanceItem,true);
		        if (IsNotNullNodeElement(newinstance)) {node.setInstance(newinstance);}
		    }
		    if (isSimple){AddSimpleCreateData(dataItem.Id);}
		    if (isSimple) {return node;}
		    if (DecideIsFullCreatedData(dataItem.Id)){return node;}
		    FillChildItemsForValueSpecification(node,dataItem);
		    return node;
		}
		/// <summary>
		/// In simple mode an operation carries only its id, stereotypes and a name taken from
		/// dataItem.Value. The full path fills parameterable-element children and then reads every
		/// operation property. It builds parameters, body, pre- and postconditions, raised
		/// exceptions, type and methods fully, while owning class, datatype, interface and
		/// redefined operations become shells.
		/// </summary>
		private Operation CreateOperation
		( DataItem dataItem,bool isSimple=false)
		{
			Operation node=new Operation();
			node.setXmiId(dataItem.Id);
			SetStereotypeNodes(dataItem);
			node.setName(dataItem.Value);
			if (isSimple){AddSimpleCreateData(dataItem.Id);}
			if (isSimple) {return node;}
			if (DecideIsFullCreatedData(dataItem.Id)){return node;}
			FillChildItemsForParameterableElement(node,dataItem);
			// The body condition is a single item id, built as a full constraint.
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.bodyCondition.ToString(),out DataProperty bodyCondition)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,bodyCondition.Value,out DataItem bodyConditionItem))
			{
				Constraint newbodyCondition = CreateConstraint(bodyConditionItem,false);
				if (IsNotNullNodeElement(newbodyCondition)) {node.setBodyCondition(newbodyCondition);}
			}
			// The owning class, datatype and interface come through data specifications, and each
			// is built as a shell with isSimple true.
			if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.@class.ToString(),out string classdataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,classdataspec,out DataItem classdataspecitem) )
			{
				Class_ newclass = CreateClass(classdataspecitem,true);
				if (IsNotNullNodeElement(newclass)) {node.setClass(newclass);}
			}
			if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.datatype.ToString(),out string datatypedataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,datatypedataspec,out DataItem datatypedataspecitem) )
			{
				DataType newdatatype = CreateDataType(datatypedataspecitem,true);
				if (IsNotNullNodeElement(newdatatype)) {node.setDatatype(newdatatype);}
			}
			if (TryGetPropertyDataByDataSpecification(dataItem, UMLConstraintProperty.@interface.ToString(),out string interfacedataspec) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,interfacedataspec,out DataItem interfacedataspecitem) )
			{
				Interface_ newinterface = CreateInterface(interfacedataspecitem,true);
				if (IsNotNullNodeElement(newinterface)) {node.setInterface(newinterface);}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isOrdered.ToString(),out DataProperty isOrdered))
			{
				if (bool.TryParse(isOrdered.Value, out bool newisOrdered)) { node.setIsOrdered(newisOrdered); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isQuery.ToString(),out DataProperty isQuery))
			{
				if (bool.TryParse(isQuery.Value, out bool newisQuery)) { node.setIsQuery(newisQuery); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isUnique.ToString(),out DataProperty isUnique))
			{
				if (bool.TryParse(isUnique.Value, out bool newisUnique)) { node.setIsUnique(newisUnique); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.lower.ToString(),out DataProperty lower))
			{
				// lower is assigned straight to the field when the text parses as an int, for
				// example "0"; non-numeric text leaves it unchanged.
				if (int.TryParse(lower.Value, out int newlower)) { node.lower = newlower; }
			}
			// Parameters are child items with the Parameter schema, built fully and added in the
			// order returned.
			if (TryGetChildDataItems(dataItem,"Parameter".ToSchemaId(SchemaOrigin.System),out var parameterList))
			{
				foreach (var parameterItem in parameterList)
				{
					Parameter newparameter = CreateParameter(parameterItem,false);
					if (IsNotNullNodeElement(newparameter)) {node.addOwnedParameter(newparameter);}
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.postCondition.ToString(),out DataProperty postCondition))
			{
				foreach (var postConditionId in postCondition.Value.ToListBySplit(';'))
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,postConditionId,out DataItem postConditionItem)) {continue;}
					Constraint newpostCondition = CreateConstraint(postConditionItem,false);
					if (IsNotNullNodeElement(newpostCondition)) {node.addPostcondition(newpostCondition);}
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.preCondition.ToString(),out DataProperty preCondition))
			{
				foreach (var preConditionId in preCondition.Value.ToListBySplit(';'))
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,preConditionId,out DataItem preConditionItem)) {continue;}
					Constraint newpreCondition = CreateConstraint(preConditionItem,false);
					if (IsNotNullNodeElement(newpreCondition)) {node.addPrecondition(newpreCondition);}
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.raisedException.ToString(),out DataProperty raisedException))
			{
				foreach (var raisedExceptionId in raisedException.Value.ToListBySplit(';'))
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,raisedExceptionId,out DataItem raisedExceptionItem)) {continue;}
					GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type newraisedException = CreateType(raisedExceptionItem,false);
					if (IsNotNullNodeElement(newraisedException)) {node.addRaisedException(newraisedException);}
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.redefinedOperation.ToString(),out DataProperty redefinedOperation))
			{
				foreach (var redefinedOperationId in redefinedOperation.Value.ToListBySplit(';'))
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,redefinedOperationId,out DataItem redefinedOperationItem)) {continue;}
					// Redefined operations are created simply, so this method does not expand them
					// through their own properties.
					Operation newredefinedOperation = CreateOperation(redefinedOperationItem,true);
					if (IsNotNullNodeElement(newredefinedOperation)) {node.addRedefinedOperation(newredefinedOperation);}
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.templateParameter.ToString(),out DataProperty templateParameter)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,templateParameter.Value,out DataItem templateParameterItem))
			{
				// The template parameter is built with isSimple false, and
				// CreateOperationTemplateParameter builds its parametered element as a full
				// Operation again. This pair can therefore call each other, and the chain stops
				// only where DecideIsFullCreatedData returns true or a lookup fails.
				OperationTemplateParameter newtemplateParameter = CreateOperationTemplateParameter(templateParameterItem,false);
				if (IsNotNullNodeElement(newtemplateParameter)) {node.setTemplateParameter(newtemplateParameter);}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.type.ToString(),out DataProperty type)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,type.Value,out DataItem typeItem))
			{
				GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type newtype = CreateType(typeItem,false);
				if (IsNotNullNodeElement(newtype)) {node.setType(newtype);}
			}
			// The upper property value is taken as an item id, and the resolved item's Value text
			// is what UnlimitedNatural receives.
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.upper.ToString(),out DataProperty upper)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,upper.Value,out DataItem upperItem))
			{
				node.setUpper(new UnlimitedNatural(upperItem.Value));
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.concurrency.ToString(),out DataProperty concurrency))
			{
				// This Enum.TryParse overload matches member names case-sensitively and also
				// accepts numeric text; anything else leaves concurrency unset.
				if (Enum.TryParse(concurrency.Value,out CallConcurrencyKind newconcurrency)) { node.setConcurrency(newconcurrency); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.isAbstract.ToString(),out DataProperty isAbstract))
			{
				if (bool.TryParse(isAbstract.Value, out bool newisAbstract)) { node.setIsAbstract(newisAbstract); }
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.method.ToString(),out DataProperty method))
			{
				foreach (var methodId in method.Value.ToListBySplit(';'))
				{
					if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,methodId,out DataItem methodItem)) {continue;}
					// Methods are behaviors listed by semicolon-separated ids and are built fully.
					GARVELIO.MelveRel.UMLSyntax.CommonBehavior.Behavior newmethod = CreateBehavior(methodItem,false);
					if (IsNotNullNodeElement(newmethod)) {node.addMethod(newmethod);}
				}
			}
			// Owned children are scanned, and only those whose schema generalizes from Constraint
			// become owned rules, built as shells.
			if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork,dataItem.Id,out var constraintList))
			{
				foreach (var constraintItem in constraintList)
				{
					if (!constraintItem.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId(SchemaOrigin.System))) {continue;}
					Constraint newconstraint = CreateConstraint(constraintItem,true);
					if (IsNotNullNodeElement(newconstraint)) { node.addOwnedRule(newconstraint); }
				}
			}
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.ownedTemplateSignature.ToString(),out DataProperty ownedTemplateSignature)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,ownedTemplateSignature.Value,out DataItem ownedTemplateSignatureItem))
			{
				TemplateSignature newownedTemplateSignature = CreateTemplateSignature(ownedTemplateSignatureItem,false);
				if (IsNotNullNodeElement(newownedTemplateSignature)) {node.setOwnedTemplateSignature(newownedTemplateSignature);}
			}
		    // The owned children are fetched again with no schema filter, so each child goes to
		    // CreateTemplateBinding and only results passing IsNotNullNodeElement are added.
		    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork,dataItem.Id,out var templateBindingList))
		    {
				foreach (var templateBindingItem in templateBindingList)
				{
					TemplateBinding newtemplateBinding = CreateTemplateBinding(templateBindingItem,false);
					if (IsNotNullNodeElement(newtemplateBinding)) {node.addTemplateBinding(newtemplateBinding);}
				}
			}
			return node;
		}
		/// <summary>
		/// Unlike CreateClassifierTemplateParameter, the parametered element here is read as a
		/// plain property value holding the item id, and it is built as a full Operation.
		/// </summary>
		private OperationTemplateParameter CreateOperationTemplateParameter
		( DataItem dataItem,bool isSimple=false)
		{
			OperationTemplateParameter node=new OperationTemplateParameter();
			node.setXmiId(dataItem.Id);
			SetStereotypeNodes(dataItem);
			if (isSimple){AddSimpleCreateData(dataItem.Id);}
			if (isSimple) {return node;}
			if (DecideIsFullCreatedData(dataItem.Id)){return node;}
			FillChildItemsForTemplateParameter(node,dataItem);
			if (ExtendMethodService.TryGetDataProperty(dataItem,UMLConstraintProperty.parameteredElement.ToString(),out DataProperty parameteredElement)&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork,parameteredElement.Value,out DataItem parameteredElementItem))
			{
				Operation newparameteredElement = CreateOperation(parameteredElementItem,false);
				if (IsNotNullNodeElement(newparameteredElement)) {node.setParameteredElement(newparameteredElement);}
			}
			return node;
		}
    }
}
