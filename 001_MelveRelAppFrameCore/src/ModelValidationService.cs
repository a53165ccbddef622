/*
 * Keeps one shared set of validation rules, grouped by constraint element. For each rule it loads
 * an implementation type from a DLL that sits next to the executing assembly, then runs those
 * implementations over changed data items. Init must run before ExcuteValidation or IsCompatible,
 * because ruleDic and implDic are only filled there. ExcuteValidation first widens the given items
 * through CollectValidatedItems to related items, such as owners, relationship ends, children and
 * type sources. It then picks the rules whose key satisfies data.SchemaId.IsGeneralizationFrom and
 * hands the failed and passed results to SingleApp.ValidationResultsAction.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelveRel.AppFrame.Core
{
    internal class ModelValidationService
    {
        /// <summary>
        /// Shared instance, created on the first call to Instance().
        /// </summary>
        static ModelValidationService instance;

        /// <summary>
        /// Caches assemblies loaded from disk, keyed by the implementation string up to its last
        /// dot; it is cleared at the end of Init, so it only lasts for one Init pass.
        /// </summary>
        Dictionary<string, Assembly> assemblyDic = null;
        /// <summary>
        /// A rule is listed under each of its ConstraintElements, so one rule can appear under
        /// several keys.
        /// </summary>
        Dictionary<string, List<ValidationRule>> ruleDic = null;
        /// <summary>
        /// Holds implementation instances keyed by rule id; a rule whose implementation failed to
        /// load has no entry here.
        /// </summary>
        Dictionary<string, IValidationRuleImplementation> implDic = null;
        private ModelValidationService()
        {
            assemblyDic = new();
            ruleDic = new();
            implDic = new();
        }
        public static ModelValidationService Instance()
        {
            if (instance == null)
                instance = new ModelValidationService();
            return instance;
        }

        /// <summary>
        /// 初始化规则校验
        /// </summary>
        public void Init()
        {
            // Reads the rules of SingleApp's current work. ruleDic is not cleared here, so a
            // second Init appends the same rules to the existing lists again.
            foreach (var item in SingleApp.Instance().CurrentWork.ValidationMode.ValidationSuites)
            {
                foreach (var rule in item.ValidationRules)
                {
                    // If ConstraintElements is null, the ?. gives null, and null > 0 is false, so
                    // such rules are skipped just like empty ones.
                    if (rule.ConstraintElements?.Length > 0)
                    {
                        foreach (var iter in rule.ConstraintElements)
                        {
                            if (ruleDic.TryGetValue(iter, out var rules))
                            {
                                rules.Add(rule);
                                // The implementation is parsed once per constraint element. For a
                                // rule with two elements a second instance is created, and it
                                // replaces the first under the same rule id.
                                if (ParseImplementation(rule.Implementation, out var impl))
                                {
                                    implDic[rule.Id] = impl;
                                }
                            }
                            else
                            {
                                ruleDic[iter] = new List<ValidationRule>() { rule };
                                if (ParseImplementation(rule.Implementation, out var impl))
                                {
                                    implDic[rule.Id] = impl;
                                }
                            }
                        }
                    }
                }
            }
            // The assembly cache only serves this pass; a later Init loads the assemblies again
            // through LoadFrom.
            assemblyDic.Clear();
        }
        
        /// <summary>
        /// 执行校验规则
        /// </summary>
        /// <param name="dataItem"></param>
        public async void ExcuteValidation(params DataItem[] dataItem)
        {
            // Does nothing unless SingleApp.IsTrigger is set.
            if (!SingleApp.IsTrigger) return;
            List<ValidationResult> failedRules = new();
            List<ValidationResult> successRules = new();
            var datas = CollectValidatedItems(dataItem);
            foreach (var data in datas)
            {
                List<ValidationRule> rules = new();
                // Every key is tested, so a rule listed under two matching keys is validated and
                // reported twice for the same item.
                foreach (var rule in ruleDic)
                {
                    if (data.SchemaId.IsGeneralizationFrom(rule.Key))
                    {
                        rules.AddRange(rule.Value);
                    }
                }
                foreach (var item in rules)
                {
                    // Rules without a loaded implementation add no entry to either list.
                    if (implDic.TryGetValue(item.Id, out var ruleImpl))
                    {
                        if (!ruleImpl.Validate(data))
                        {
                            failedRules.Add(ConvertToValidationResult(data.Id, item));
                        }
                        else
                        {
                            successRules.Add(ConvertToValidationResult(data.Id, item));
                        }
                    }
                    ruleImpl = null;
                }
            }
            // The callback fires only if at least one rule was evaluated; it receives the failed
            // list first, then the passed list.
            if (failedRules.Count > 0 || successRules.Count > 0)
            {
                SingleApp.ValidationResultsAction?.Invoke(failedRules, successRules);
            }
        }

        /// <summary>
        /// 查询指定的schemaId是否绑定指定规则
        /// </summary>
        /// <param name="schemaId"></param>
        /// <param name="abb"></param>
        /// <param name="ruleId"></param>
        /// <returns></returns>
        public bool IsCompatible(string schemaId, string abb, string ruleId)
        {
            // Returns true at the first matching key whose rules include one with both this id and
            // this abbreviation; before Init it always returns false.
            foreach (var rule in ruleDic)
            { 
                if (schemaId.IsGeneralizationFrom(rule.Key))
                {
                    if (rule.Value.Exists(o => o.Id == ruleId && o.Abbreviation == abb))
                    { 
                        return true;
                    }
                }
            }
            return false; 
        }

        /// <summary>
        /// 配置属性节点关联校验数据
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        List<DataItem> CollectValidatedItems(params DataItem[] datas)
        {
            List<DataItem> validationItems = new();
            // Holds the item and its non-relationship owner, whose incoming relations are searched
            // below for "type" links.
            List<DataItem> dataList = new();
            foreach (var data in datas)
            {
                dataList.Add(data);
                validationItems.Add(data); 

                // For a relationship item, its source and target ends are validated along with it.
                if (SingleApp.Instance().CurrentWork.IsRelationShip(data.SchemaId))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out var source))
                    {
                        validationItems.Add(source); 
                    }
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out var target))
                    {
                        validationItems.Add(target);
                    }
                }
                else
                {
                    // For any other item, the set also takes in its owner, the items that name it
                    // as source or target, and its children.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out var owner))
                    {
                        dataList.Add(owner);
                        validationItems.Add(owner);
                    }
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(data.Id, out var sources))
                    {
                        validationItems.AddRange(sources); 
                    }
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(data.Id, out var targets))
                    {
                        validationItems.AddRange(targets);
                    }
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
                    {
                        validationItems.AddRange(children);
                    }

                    foreach (var dataItem in dataList)
                    {
                        // A relation that targets the item or its owner adds that relation's
                        // source item, but only when the relation's Value names a schema property
                        // called "type".
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(dataItem.Id, out var relations))
                        {
                            foreach (var relation in relations)
                            {
                                // Relations with an empty or null Value are skipped before the
                                // property lookup.
                                if (string.IsNullOrEmpty(relation.Value))
                                {
                                    continue;
                                }    
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(relation.Value, out var propertyItem))
                                {
                                    if (propertyItem.Name == "type")
                                    {
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.SourceId, out var typeItem))
                                        {
                                            validationItems.Add(typeItem);
                                        }
                                    }
                                }
                            }    
                        }
                    }
                }
            }
            // Removes duplicates by Id and keeps the first occurrence in the original order. For
            // example, if A and its owner B are both passed in, B appears once, where it was first
            // added.
            return validationItems.GroupBy(x => x.Id).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// 转换为显示的结果
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        ValidationResult ConvertToValidationResult(string dataId,ValidationRule rule)
        {
            // Element holds the data item's id, and results always start out not ignored.
            return new ValidationResult
            {
                RuleId = rule.Id,
                Element = dataId,
                Severity = rule.Severity,
                Abbreviation = rule.Abbreviation,
                Message = rule.ErrorMessage,
                ChineseMessage = rule.ChineseErrorMessage,
                IsIgnored = false
            };
        }

        /// <summary>
        /// 解析实现
        /// </summary>
        bool ParseImplementation(string impl, out IValidationRuleImplementation ruleImpl)
        {
            try
            {
                ruleImpl = null;
                // For "Foo.Rules.MyRule" the assembly name is "Foo.Rules", loaded from
                // Foo.Rules.dll, and the full string is the type name. A string without a dot
                // makes Substring throw, which is caught and gives false.
                string assemblyName = impl.Substring(0, impl.LastIndexOf('.'));
                Assembly assembly = null;
                if (!assemblyDic.TryGetValue(assemblyName, out assembly))
                {
                    var location = Assembly.GetExecutingAssembly().Location;
                    var path = Path.GetDirectoryName(location);
                    var assemblyPath = Path.Combine(path, assemblyName + ".dll");
                    // If the DLL is missing, assembly stays null and the method returns false.
                    if (File.Exists(assemblyPath))
                    {
                        assembly = Assembly.LoadFrom(assemblyPath);
                        if (assembly != null)
                        {
                            assemblyDic[assemblyName] = assembly;
                        }
                    }
                }
                if (assembly != null)
                {
                    var type = assembly.GetType(impl);
                    if (type != null)
                    {
                        // The type needs a public parameterless constructor; a type that does not
                        // implement the interface yields null through the as cast.
                        ruleImpl = Activator.CreateInstance(type) as IValidationRuleImplementation;
                    }
                }
                return ruleImpl != null;
            }
            catch (Exception ex)
            {
                Log.Error(ex,"");
                ruleImpl = null;
                return false;
            }
        }
    }
}
