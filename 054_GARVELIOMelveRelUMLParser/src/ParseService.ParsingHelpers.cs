/*
 * Maps XML/XMI nodes onto model objects by reflection. SetPropertyValue turns an attribute name
 * into a set<Name> call, a field write or a property write, converting the text to the target's
 * type. References whose target is not yet in Dic are queued in refObjects as RefProperty entries.
 * SetRefObject later resolves them through Dic or the diagrams in xmiData, wrapping mismatched
 * targets in a TEMP-prefixed subclass loaded from baseDir. Href helpers reduce links to ids,
 * referenced-project elements or model types, GetMdOwnedViews recursively builds view elements and
 * styles, and two file-copy helpers log failures instead of throwing.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        /// <summary>
        /// Copies sourcePath into targetDir under the given name, overwriting any existing file
        /// there. The combined target path is returned whether or not the copy succeeded, so the
        /// return value alone does not show failure.
        /// </summary>
        private string CopyFileWithSuffix(string sourcePath, string targetDir, string targetFileNameWithExtension)
        {
            // The path is built before the try block so the return statement can still use it when
            // the copy throws.
            string targetPath = Path.Combine(targetDir, targetFileNameWithExtension);
            try
            {
                // Creating the directory first matters because File.Copy throws when the target
                // folder is missing.
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }

                // 获取文件名和扩展名
                string fileName = Path.GetFileNameWithoutExtension(sourcePath);
                string extension = Path.GetExtension(sourcePath);

                // 使用File.Copy方法拷贝文件
                File.Copy(sourcePath, targetPath, true); // true表示覆盖已存在的文件

                Console.WriteLine($"文件已成功拷贝到: {targetPath}");
            }
            catch (Exception ex)
            {
                // Any IO or access error is only written to the console, and execution falls
                // through to the return.
                Console.WriteLine($"错误: {ex.Message}");
            }
            return targetPath;
        }
        /// <summary>
        /// Stream-based copy that inserts suffix between the name and the extension, for example
        /// "a.xml" with "_bak" becomes "a_bak.xml" in targetDir.
        /// </summary>
        private void CopyFileWithSuffixUsingStream(string sourcePath, string targetDir, string suffix)
        {
            try
            {
                // 检查源文件是否存在
                if (!File.Exists(sourcePath))
                {
                    // This exception is caught by the method's own handler below, so a missing
                    // source only produces a console message.
                    throw new FileNotFoundException("源文件不存在");
                }

                // 确保目标目录存在
                if (!Directory.Exists(targetDir))
                {
                    // The directory must exist before FileMode.Create can open the target.
                    Directory.CreateDirectory(targetDir);
                }

                // 获取文件名和扩展名
                string fileName = Path.GetFileNameWithoutExtension(sourcePath);
                string extension = Path.GetExtension(sourcePath);

                // 构造目标文件名（拷贝后缀）
                string targetFileName = fileName + suffix + extension;

                // 构造目标文件路径
                string targetPath = Path.Combine(targetDir, targetFileName);

                // 使用文件流进行文件拷贝
                using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                using (FileStream targetStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                {
                    // Copies in 4096-byte chunks until Read returns 0 at end of stream.
                    // FileMode.Create truncates an existing target, so no stale tail bytes remain.
                    byte[] buffer = new byte[4096]; // 缓冲区大小可以根据需要调整
                    int bytesRead;

                    // 循环读取源文件流并写入目标文件流
                    while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Only bytesRead bytes are written, so a short final chunk does not write
                        // leftover buffer contents.
                        targetStream.Write(buffer, 0, bytesRead);
                    }
                }
                Console.WriteLine($"文件已成功拷贝到: {targetPath}");
            }
            catch (Exception ex)
            {
                // The using blocks have already disposed both streams by the time control reaches
                // here.
                Console.WriteLine($"错误: {ex.Message}");
            }
        }

        // 通过ref引用的对象的xmiId匹配
        private string GetXmiIdByRefOfXml(XmlNode childNode)
        {
            // Stays empty when there is no href, no '#', an empty fragment, or when the conversion
            // throws.
            string xmiRefStr = string.Empty;
            if (childNode.Attributes?["href"] != null)
            {
                string t = childNode.Attributes?["href"]?.Value;
                if (!string.IsNullOrEmpty(t))
                {
                    if (t.Contains('#'))
                    {
                        // Takes the text after the last '#'. For example, "lib.xml#X1" yields
                        // "X1".
                        string touse = t.Split('#').Last();
                        if (!string.IsNullOrEmpty(touse))
                        {
                            try
                            {
                                // The fragment is passed through ToStereotypeId with
                                // SchemaOrigin.None, and only a non-empty result replaces the
                                // empty default.
                                string UsedStr = touse.ToStereotypeId(SchemaOrigin.None);
                                if (!string.IsNullOrEmpty(UsedStr))
                                {
                                    xmiRefStr = UsedStr;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
            return xmiRefStr;
        }

        /// <summary>
        /// Builds a placeholder model for an element that lives in another project and attaches it
        /// to pModel through add&lt;NodeName&gt; or set&lt;NodeName&gt;. XmiNodeDic must already
        /// hold the referenced node, otherwise nothing is attached.
        /// </summary>
        private void CreateRefMdzipDataByHrefValue(string hrefValue, XmlNode currentNode, XmlNode firestExtensionNode, System.Type[] types, object pModel)
        {
            try
            {
                // Drops everything up to the last '/'. For example, "models/Lib.mdzip#ID7" becomes
                // "Lib.mdzip#ID7", giving refProject "Lib.mdzip" and UsedStr "ID7".
                string xmiUMLIdString = hrefValue.Substring(hrefValue.LastIndexOf('/') + 1);
                string[] splitStr = xmiUMLIdString.Split('#');
                // A value without '#' yields a single segment and is ignored.
                if (splitStr.Length > 1)
                {
                    string refProject = splitStr[0];
                    string UsedStr = splitStr[1];
                    string refDataType = string.Empty;
                    string refXmiName = string.Empty;
                    // The referentType comes from the extension node rather than the href.
                    TryGetPropertyValue("referentType", firestExtensionNode, out refDataType);
                    // Also matches the name with a trailing underscore, so a referentType "Class"
                    // finds a type named "Class_".
                    Type type = types.ToList().Find(o => o.Name == refDataType || o.Name == refDataType + "_");
                    if (type != null)
                    {
                        //穿件具体的类型
                        object newModel = Activator.CreateInstance(type, true);
                        if (XmiNodeDic.ContainsKey(UsedStr))
                        {
                            XmlNode refXmlNode = XmiNodeDic[UsedStr];
                            refXmiName = refXmlNode.Attributes?["name"]?.Value;
                            //如果能从文件中找到相应的元素
                            if (!string.IsNullOrEmpty(refXmiName))
                            {
                                //引用的id
                                string id = refProject + "#" + refXmiName;
                                // The id is project plus element name, for example
                                // "Lib.mdzip#Block1". Each project is recorded only once in
                                // UsedOtherProject.
                                SetPropertyValue("xmi:id", id, newModel);
                                //因为这个文件的id是绝对的，所以这样传值会使得关联友元使用那边工程中的元素
                                if (!xmiData.UsedOtherProject.Exists(m => m == refProject))
                                    xmiData.UsedOtherProject.Add(refProject);
                            }

                            // Attaching happens even when no name was found, in which case the new
                            // model carries no id from here. Node "type" tries "addType" first,
                            // then "setType".
                            string m = "add" + currentNode.Name.Substring(0, 1).ToUpper() + currentNode.Name.Substring(1);
                            // GetMethod by name alone throws on overloaded names. The outer catch
                            // logs that and nothing is attached.
                            var method = pModel.GetType().GetMethod(m);
                            if (method == null)
                            {
                                m = "set" + currentNode.Name.Substring(0, 1).ToUpper() + currentNode.Name.Substring(1);
                                method = pModel.GetType().GetMethod(m);
                            }                                
                            if (method != null)
                            {
                                method.Invoke(pModel, new object[] { newModel });
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Chooses a model type from substrings of the href ss and, for some libraries, from the
        /// referentType text in the node's inner XML. The first matching branch wins, so order
        /// matters: an href containing both "Class" and "UML.xmi" takes the "Class" branch. Returns
        /// null when nothing matches or when types lacks the named type.
        /// </summary>
        private Type GetHrefType(XmlNode node, string ss, System.Type[] types)
        {
            Type type = null;
            if (ss.Contains("SysML_dataType"))
            {
                type = types.ToList().Find(a => a.Name == "DataType");
            }
            else if (ss.Contains("PrimitiveTypes"))
            {
                type = types.ToList().Find(a => a.Name == "PrimitiveType");
            }
            else if (ss.Contains("Class"))
            {
                type = types.ToList().Find(a => a.Name == "Class_");
            }
            else if (ss.Contains("UML.xmi"))
            {
                if (node.InnerXml.Contains("referentType=\"Enumeration\""))
                {
                    type = types.ToList().Find(a => a.Name == "Enumeration");
                }
                else if (node.InnerXml.Contains("referentType=\"EnumerationLiteral\""))
                {
                    type = types.ToList().Find(a => a.Name == "EnumerationLiteral");
                }
                else
                {
                    type = types.ToList().Find(a => a.Name == "Class_");
                }
            }
            else if (ss.Contains("UML_Standard_Profile.mdzip"))
            {
                // Every other UML_Standard_Profile reference is treated as Class_.
                type = types.ToList().Find(a => a.Name == "Class_");
            }
            else if (ss.Contains("UAF Profile.mdzip") || ss.Contains("SysML Profile.mdzip"))
            {
                // For the UAF and SysML profile libraries, any referent other than Stereotype also
                // falls back to DataType.
                if (node.InnerXml.Contains("referentType=\"Stereotype\""))
                {
                    type = types.ToList().Find(a => a.Name == "Stereotype");
                }
                else if (node.InnerXml.Contains("referentType=\"DataType\""))
                {
                    type = types.ToList().Find(a => a.Name == "DataType");
                }
                else
                {
                    type = types.ToList().Find(a => a.Name == "DataType");
                }
            }
            else if (node.InnerXml.Contains("referentType=\"Profile\""))
            {
                type = types.ToList().Find(a => a.Name == "Profile");
            }
            else if (ss.Contains("SysML.xmi"))
            {
                if (node.InnerXml.Contains("referentType=\"Stereotype\""))
                {
                    type = types.ToList().Find(a => a.Name == "Stereotype");
                }
                else if (node.InnerXml.Contains("referentType=\"DataType\""))
                {
                    type = types.ToList().Find(a => a.Name == "DataType");
                }
                else
                {
                    type = types.ToList().Find(a => a.Name == "DataType");
                }
            }
            return type;
        }

        /// <summary>
        /// Writes one textual attribute onto obj. It tries a set&lt;Name&gt; method first, then a
        /// field of that exact name (public or not), then a public property. Reference values are
        /// resolved through Dic or deferred to refObjects. It returns true when a target member was
        /// found and handled, and false for type attributes, unknown names or any exception.
        /// </summary>
        private bool SetPropertyValue(string fieldName, string value, object obj)
        {
            try
            {
                // Type discriminator attributes are not stored as values, and false tells the
                // caller nothing was set.
                if (fieldName == "xmi:type" || fieldName == "xsi:type")
                {
                    return false;
                }
                // "xmi:id" is renamed so the setter looked up is "setXmiId".
                if (fieldName == "xmi:id")
                {
                    fieldName = "xmiId";
                }
                // The first letter is upper-cased. For example, "visibility" becomes
                // "setVisibility".
                string m = "set" + fieldName.Substring(0, 1).ToUpper() + fieldName.Substring(1);
                // With overloads, the string value's type selects the set<Name>(string) overload.
                // A single method is taken whatever its parameter type.
                var method = GetMethod(obj, m, value);
                if (method == null)
                {

                    // Without a setter, a field whose name exactly matches the attribute is
                    // written directly.
                    var properties = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();
                    var property = properties.Find(a => a.Name == fieldName);
                    if (property != null)
                    {
                        if (property.FieldType == typeof(System.Boolean))
                        {
                            // Boolean.Parse and int.Parse throw on malformed text. The outer catch
                            // then logs the error and the method returns false.
                            property.SetValue(obj, Boolean.Parse(value));
                        }
                        else if (property.FieldType == typeof(System.Int32))
                        {
                            property.SetValue(obj, int.Parse(value));
                        }
                        else if (property.FieldType == typeof(System.String))
                        {
                            property.SetValue(obj, value);
                        }
                        else if (property.FieldType.IsClass)
                        {
                            // For class-typed fields, the setter is chosen by the field's type
                            // rather than by the string value.
                            method = GetMethod(obj, m, property.FieldType);
                            if (method != null)
                            {
                                if (Dic.ContainsKey(value))
                                    method.Invoke(obj, new object[] { Dic[value] });
                                else
                                    //不完善:如果有分包实现包不知道是不是他本身，利用这个不能，因为这些关联关系是可能用在分包的。在项目文件中只能用包的引用（按命名或id），这个处理应该放在PackageReferenceService中
                                    refObjects.Add(new RefProperty(obj, fieldName, value));
                            }
                        }
                        // Returns true once a matching field exists, even if the class branch
                        // found no setter or the field type is none of those handled here.
                        return true;
                    }
                 
                    var list = obj.GetType().GetProperties().ToList();
                    var propertyInfo = list.Find(a => a.Name == fieldName);
                    if (propertyInfo != null)
                    {
                        // The raw string is assigned. A non-string property throws here, and the
                        // method then returns false.
                        propertyInfo.SetValue(obj, value, null);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Default argument is the raw string. The branches below replace it for
                // convertible parameter types.
                object[] objs = new object[] { value };

                var prarameters = method.GetParameters();
                // String and bool go through the TypeDescriptor converter, so "true" and "True"
                // both parse.
                if (prarameters[0].ParameterType == typeof(System.String) || prarameters[0].ParameterType == typeof(System.Boolean))
                {
                    object o = Converter(value, prarameters[0].ParameterType);
                    objs = new object[] { o };
                }
                else if (prarameters[0].ParameterType.IsClass == false && prarameters[0].ParameterType.IsInterface == false)
                {
                    if (prarameters != null && prarameters[0].ParameterType.IsEnum)
                    {
                        // Enum members cannot be named with C# keywords, so the value gets a
                        // trailing underscore first. For example, "public" becomes "public_"
                        // before the converter looks up the member by name.
                        if (value == "private" || value == "public" || value == "protected" ||
                            value == "package" || value == "in" || value == "out" || value == "return" || value == "break" || value == "internal")
                            value = value + "_";
                        object o = Converter(value, prarameters[0].ParameterType);
                        objs = new object[] { o };
                    }
                    else if (prarameters[0].ParameterType == typeof(System.Int32))
                    {
                        objs = new object[] { int.Parse(value) };
                    }
                    else if (prarameters[0].ParameterType == typeof(System.Single))
                    {
                        objs = new object[] { float.Parse(value) };
                    }
                }
                else
                {
                    // A List<string> parameter receives one entry per line. For example, "a\nb"
                    // becomes ["a", "b"].
                    if (prarameters[0].ParameterType == typeof(System.Collections.Generic.List<System.String>))
                        objs = new object[] { value.Split('\n').ToList() };
                    else
                    {
                        // For reference or interface parameters, the value is treated as a key of
                        // already-built objects in Dic.
                        if (Dic.ContainsKey(value))
                        {
                            var properties = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();
                            var property = properties.Find(a => a.Name == fieldName);
                            // The setter is looked up again by name only, falling back to an
                            // underscore-prefixed "_set" variant.
                            var methodTry = obj.GetType().GetMethod("set" + fieldName.Substring(0, 1).ToUpper() + fieldName.Substring(1));
                            if (methodTry == null)
                                methodTry = obj.GetType().GetMethod("_set" + fieldName.Substring(0, 1).ToUpper() + fieldName.Substring(1));
                            if (methodTry != null)
                            {
                                // The registered object is passed directly when it is of the
                                // parameter type, derives from it or implements it as an
                                // interface.
                                if (Dic[value].GetType().IsSubclassOf(methodTry.GetParameters()[0].ParameterType) || Dic[value].GetType() == methodTry.GetParameters()[0].ParameterType || Dic[value].GetType().GetInterfaces().Contains(methodTry.GetParameters()[0].ParameterType))
                                    methodTry.Invoke(obj, [Dic[value]]);
                                else
                                {
                                    Type type = methodTry.GetParameters()[0].ParameterType;
                                    // When obj itself has the parameter's type, the assignment is
                                    // deferred to SetRefObject instead of being resolved now.
                                    if (obj.GetType().IsSubclassOf(type) || obj.GetType() == type)
                                    {
                                        refObjects.Add(new RefProperty(obj, fieldName, value));
                                    }
                                    else
                                    {

                                        // Otherwise a matching add<Name> method is tried,
                                        // accepting an exact type or a subclass of its parameter.
                                        var methodTemp = obj.GetType().GetMethod("add" + fieldName.Substring(0, 1).ToUpper() + fieldName.Substring(1));
                                        if (methodTemp != null)
                                        {
                                            if (Dic[value].GetType() == methodTemp.GetParameters()[0].ParameterType || Dic[value].GetType().IsSubclassOf(methodTemp.GetParameters()[0].ParameterType))
                                            {
                                                methodTemp.Invoke(obj, [Dic[value]]);
                                                return true;
                                            }
                                        }

                                        // As a last resort, the first TEMP-prefixed subclass of
                                        // the parameter type in the assembly at baseDir wraps the
                                        // object. Its DataType is set to the object's class name
                                        // and its Tag holds the object. If no such subclass
                                        // exists, nothing is assigned.
                                        Assembly a = Assembly.LoadFrom(baseDir);
                                        Type[] types = a.GetTypes();
                                        List<Type> tempTypes = types.ToList().FindAll(a => a.Name.StartsWith("TEMP"));
                                        foreach (var temp in tempTypes)
                                        {
                                            if (temp.IsSubclassOf(type))
                                            {
                                                object tempObj = Activator.CreateInstance(temp, null);
                                                SetPropertyValue("DataType", Dic[value].GetType().Name, tempObj);
                                                PropertyInfo tempType = temp.GetProperty("Tag");
                                                if (tempType != null)
                                                {
                                                    tempType.SetValue(tempObj, Dic[value], null);
                                                }
                                                methodTry.Invoke(obj, [tempObj]);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An unregistered value is split on spaces and each id is queued
                            // separately. For example, "id1 id2" creates two RefProperty entries
                            // for the same field.
                            List<string> vs = value.Split(' ').ToList();
                            foreach (string s in vs)
                            {
                                refObjects.Add(new RefProperty(obj, fieldName, s));
                            }
                        }
                        // The reference branch reports true even when no assignment happened.
                        return true;
                    }
                }
                // Reached only by the string, bool, enum, int, float and fallback value-type
                // paths, and by the List<string> case.
                method.Invoke(obj, objs);
                return true;
            }
            catch (Exception ex)
            {
                // Parse, reflection and invocation errors all end here and produce false.
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Uses the component-model converter registered for the type. Invalid text for that type
        /// throws, and callers handle that.
        /// </summary>
        public object Converter(string str, System.Type type)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(type);
            return tc.ConvertFromString(str);
        }

        /// <summary>
        /// Resolves the references queued in refObjects. A target is found only if Dic or
        /// xmiData.OwnedDiagrams holds it when this runs, so it belongs after all elements are
        /// parsed and registered. A failure on one entry is logged and the loop continues with the
        /// next.
        /// </summary>
        private void SetRefObject()
        {
            foreach (RefProperty item in refObjects)
            {
                try
                {
                    object model = null;

                    // 检查Dic是否有该Value，有则取模型
                    if (Dic.ContainsKey(item.Value))
                        model = Dic[item.Value];
                    else
                    {
                        // 如果Dic中没有，检查xmiData.OwnedDiagrams是否有该Value
                        Diagram diagram = xmiData.OwnedDiagrams.Find(a => a.getXmiId() == item.Value);
                        // The diagram list is searched only when Dic has no entry for the value.
                        if (diagram != null)
                            model = diagram;
                    }

                    // 如果找到了模型对象（无论来自Dic还是xmiData.OwnedDiagrams）
                    if (model != null)
                    {
                        // The field's current value is read so that an association already present
                        // is not added twice.
                        var properties = item.ObjectModel.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).ToList();
                        var property = properties.Find(a => a.Name == item.FieldName);
                        object modle = property?.GetValue(item.ObjectModel);
                        if (modle != null)
                        {
                            // 如果该对象已经有这个关联，则不需要重复赋值
                            if (modle == model || Equals(modle, model))
                                continue;

                            // 检查是否已经存在于集合中
                            if (modle is System.Collections.IEnumerable modleCollection && !(modle is string))
                            {
                                bool alreadyExists = false;
                                foreach (var existingItem in modleCollection)
                                {
                                    if (existingItem == model || Equals(existingItem, model))
                                    {
                                        alreadyExists = true;
                                        break;
                                    }
                                }
                                if (alreadyExists)
                                    continue;
                            }
                        }

                        // The method is tried as add<Field>, then set<Field>, then _set<Field>.
                        // For example, field "client" yields addClient, setClient and _setClient.
                        // Each lookup is typed by the resolved model's class.
                        string m = "add" + item.FieldName.Substring(0, 1).ToUpper() + item.FieldName.Substring(1);
                        MethodInfo method = GetMethod(item.ObjectModel, m, model.GetType());
                        if (method == null)
                        {
                            m = "set" + item.FieldName.Substring(0, 1).ToUpper() + item.FieldName.Substring(1);
                            method = GetMethod(item.ObjectModel, m, model.GetType());
                            if(method == null)
                            {
                                m = "_set" + item.FieldName.Substring(0, 1).ToUpper() + item.FieldName.Substring(1);
                                method = GetMethod(item.ObjectModel, m, model.GetType());
                            }
                        }
                        if (method != null)
                        {
                            // 如果 Tag 是 Stereotype 类型的派生类型，就需要产生一个 TEMP 类型的 Stereotype
                            object temp = model;
                            // If the model already fits the parameter type, it is passed
                            // unchanged.
                            Type type = method.GetParameters()[0].ParameterType;
                            if (model.GetType().IsSubclassOf(type) || model.GetType() == type)
                            {

                            }
                            else
                            {
                                // Otherwise the model is wrapped in the first TEMP-prefixed
                                // subclass of the parameter type in the assembly at baseDir. The
                                // wrapper gets DataType set to the model's class name and Tag set
                                // to the model. Without such a subclass, temp stays the model
                                // itself.
                                Assembly a = Assembly.LoadFrom(baseDir);
                                Type[] types = a.GetTypes();
                                List<Type> tempTypes = types.ToList().FindAll(a => a.Name.StartsWith("TEMP"));
                                foreach (var t in tempTypes)
                                {
                                    if (t.IsSubclassOf(type))
                                    {
                                        object tempObj = Activator.CreateInstance(t, null);
                                        SetPropertyValue("DataType", model.GetType().Name, tempObj);
                                        PropertyInfo tempType = t.GetProperty("Tag");
                                        if (tempType != null)
                                        {
                                            tempType.SetValue(tempObj, model, null);
                                        }
                                        temp = tempObj;
                                        break;
                                    }
                                }
                            }
                            Console.WriteLine($"SetRefObject方法:Method={method.Name}");
                            // The collection-expression argument passes the model or its wrapper
                            // as the single parameter.
                            method.Invoke(item.ObjectModel, [temp]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the field, value and owner of the failing entry along with the stack
                    // trace, then moves on.
                    Console.WriteLine($"SetRefObject异常:{ex.Message}，异常数据:FieldName={item.FieldName},Value={item.Value},ObjectModel={item.ObjectModel.ToString()}");
                    Console.WriteLine($"SetRefObject异常:" + ex.StackTrace);
                }

            }
        }
        /// <summary>
        /// Overload resolution by the runtime type of a value. When several methods share the name,
        /// the one whose parameter matches that exact type is returned, or null. With one or none,
        /// Type.GetMethod by name is used, because that call throws on ambiguity.
        /// </summary>
        private MethodInfo GetMethod(object obj, string methodName, object parameter)
        {
            MethodInfo[] methodInfos = obj.GetType().GetMethods();
            List<MethodInfo> methods = methodInfos.ToList().FindAll(a => a.Name == methodName);
            MethodInfo method = null;
            if (methods.Count > 1)
            {
                method = obj.GetType().GetMethod(methodName, [parameter.GetType()]);
            }
            else
            {
                method = obj.GetType().GetMethod(methodName);
            }
            return method;
        }
        /// <summary>
        /// Overload resolution by a type. The first same-named method whose first parameter equals
        /// paramType or is a base class of it is returned. Interface parameters are not matched by
        /// IsSubclassOf. If no overload fits, null is returned.
        /// </summary>
        private MethodInfo GetMethod(object obj, string methodName, Type paramType)
        {
            MethodInfo[] methodInfos = obj.GetType().GetMethods();
            List<MethodInfo> methods = methodInfos.ToList().FindAll(a => a.Name == methodName);
            MethodInfo method = null;
            if (methods.Count > 1)
            {
                foreach (MethodInfo m in methods)
                {
                    if (paramType.IsSubclassOf(m.GetParameters()[0].ParameterType) || paramType == m.GetParameters()[0].ParameterType)
                    {
                        return m;
                    }
                }
            }
            else
            {
                // A single method is returned whatever its parameter type, so callers that need a
                // type check make their own.
                method = obj.GetType().GetMethod(methodName);
            }
            return method;
        }

        /// <summary>
        /// 获取MdOwnedViews
        /// </summary>
        /// <param name="xmlMdOwnedViews"></param>
        private void GetMdOwnedViews(XmlElement xmlMdOwnedViews, MDOwnedViews view)
        {
            // Recursively fills view from an mdOwnedViews-style element. Nested compartments such
            // as operands, regions and parts recurse into the matching member of the new element.
            if (xmlMdOwnedViews.ChildNodes.Count > 0)
            {
                foreach (XmlElement xmlElement in xmlMdOwnedViews.ChildNodes)
                {
                    if (xmlElement.Name == "symbolStyles")
                    {
                        // Each symbolStyles child replaces view.symbolStyles. The new container is
                        // attached first and then filled in place.
                        var symbolStyles = new SymbolStyleDatas();
                        view.symbolStyles = symbolStyles;
                        GetMdOwnedViewsSymbolStyles(xmlElement, symbolStyles);
                    }
                    else
                    {
                        MDElement.MDElement mdElement = null;
                        // Element kind is decided by content: a linkFirstEndID child makes a line,
                        // an elementClass of TextBox or MessageSignature makes a text element, and
                        // anything else is a shape.
                        if (xmlElement.SelectSingleNode("linkFirstEndID") != null)
                        {
                            mdElement = new MDLineElement();
                        }
                        else if (xmlElement.Attributes.Count > 0 && xmlElement.HasAttribute("elementClass") && (xmlElement.Attributes["elementClass"].Value == "TextBox" || xmlElement.Attributes["elementClass"].Value == "MessageSignature"))
                        {
                            mdElement = new MDTextElement();
                        }
                        else
                        {
                            mdElement = new MDShapeElement();
                        }
                        foreach (System.Xml.XmlAttribute att in xmlElement.Attributes)
                        {
                            var attname = att.Name;
                            if (attname == "xmi:id")
                            {
                                // The id is written directly, so it does not go through the
                                // setXmiId mapping of SetPropertyValue.
                                mdElement.id = att.Value.ToString();
                            }
                            else
                            {
                                // Every other attribute goes through SetPropertyValue, whose
                                // failures only log.
                                SetPropertyValue(att.Name, att.Value.ToString(), mdElement);
                            }
                        }
                        foreach (XmlElement childElement in xmlElement.ChildNodes)
                        {
                            if (childElement.Name == "elementID")
                            {
                                if (childElement.HasAttribute("href"))
                                {
                                    var originStr = childElement.GetAttribute("href");
                                    // Keeps the text after the last '#'. For example,
                                    // "file.mdzip#E1" gives "E1", and an href without '#' is kept
                                    // whole because LastIndexOf returns -1.
                                    mdElement.elementID = originStr.Substring((originStr.LastIndexOf('#') + 1));
                                }
                                else
                                {
                                    // Without an href, the idref attribute in the XMI namespace is
                                    // used. The null-conditional leaves elementID null when that
                                    // attribute is missing.
                                    mdElement.elementID = childElement.Attributes[("idref"), "http://www.omg.org/spec/XMI/20131001"]?.Value.ToString();
                                }
                            }
                            else if (childElement.Name == "geometry")
                            {
                                mdElement.geometry = childElement.InnerText;
                            }
                            else if (childElement.Name == "symbolStyleID")
                            {
                                mdElement.symbolStyleID = childElement.InnerText;
                            }
                            else if (childElement.Name == "linkFirstEndID")
                            {
                                ((MDLineElement)mdElement).linkFirstEndID = childElement.Attributes[("idref"), "http://www.omg.org/spec/XMI/20131001"].Value.ToString();
                            }
                            else if (childElement.Name == "linkSecondEndID")
                            {
                                ((MDLineElement)mdElement).linkSecondEndID = childElement.Attributes[("idref"), "http://www.omg.org/spec/XMI/20131001"].Value.ToString();
                            }
                            else if (childElement.Name == "nameVisible")
                            {
                                ((MDLineElement)mdElement).nameVisible = Boolean.Parse(childElement.Attributes[("value"), "http://www.omg.org/spec/XMI/20131001"].Value.ToString());
                            }
                            else if (childElement.Name == "lifeLineHidden" || childElement.Name == "lifeLineConcurrent" || childElement.Name == "resizedByUser")
                            {
                                // These three flags are stored as strings keyed by the element
                                // name rather than as typed members.
                                mdElement.extProperties[childElement.Name] = childElement.Attributes[("value"), "http://www.omg.org/spec/XMI/20131001"].Value.ToString();
                            }
                            else if (childElement.Name == "text" && mdElement is MDTextElement)
                            {
                                ((MDTextElement)mdElement).text = childElement.InnerText;
                            }
                            else if (childElement.Name == "mdOwnedViews")
                            {
                                // Child views are added to the element's own container, so nesting
                                // depth follows the XML.
                                GetMdOwnedViews(childElement, mdElement.mdOwnedViews);
                            }
                            else if (childElement.Name == "operands")
                            {
                                GetMdOwnedViews(childElement, mdElement.operands);
                            }
                            else if (childElement.Name == "regions")
                            {
                                GetMdOwnedViews(childElement, mdElement.regions);
                            }
                            else if (childElement.Name == "clauseCompartment")
                            {
                                GetMdOwnedViews(childElement, mdElement.clauseCompartment);
                            }
                            else if (childElement.Name == "testBodyCompartment")
                            {
                                GetMdOwnedViews(childElement, mdElement.testBodyCompartment);
                            }
                            else if (childElement.Name == "setupTestBodyCompartment")
                            {
                                GetMdOwnedViews(childElement, mdElement.setupTestBodyCompartment);
                            }
                            else if (childElement.Name == "properties")
                            {
                                GetMdOwnedViews(childElement, mdElement.properties);
                            }
                            else if (childElement.Name == "parts")
                            {
                                GetMdOwnedViews(childElement, mdElement.parts);
                            }
                            else if (childElement.Attributes.Count > 0)
                            {
                                // Unrecognised children with attributes keep their XMI idref, or
                                // otherwise their XMI value, in extProperties.
                                if (childElement.HasAttribute("idref", "http://www.omg.org/spec/XMI/20131001"))
                                {
                                    mdElement.extProperties[childElement.Name] = childElement.Attributes["idref", "http://www.omg.org/spec/XMI/20131001"].Value.ToString();
                                }
                                else if (childElement.HasAttribute("value", "http://www.omg.org/spec/XMI/20131001"))
                                {
                                    mdElement.extProperties[childElement.Name] = childElement.Attributes["value", "http://www.omg.org/spec/XMI/20131001"].Value.ToString();
                                }
                            }
                            else
                            {
                                // Attribute-less children are kept only when they have non-empty
                                // text.
                                if (!string.IsNullOrEmpty(childElement.InnerText))
                                {
                                    mdElement.extProperties[childElement.Name] = childElement.InnerText;
                                }
                            }
                        }
                        // Each non-style child is added to the view after its whole subtree has
                        // been read.
                        view.mdElement.Add(mdElement);
                    }
                }
            }
        }
        /// <summary>
        /// Builds one StyleElement per child of the symbolStyles node. Attributes are set through
        /// SetPropertyValue and nested elements through CreateStyleElementByXml, and each element
        /// is appended to StyleGroup.
        /// </summary>
        private void GetMdOwnedViewsSymbolStyles(XmlElement xEle, SymbolStyleDatas StyleDatas)
        {
            try
            {
                foreach (XmlNode diagramNode in xEle.ChildNodes)
                {
                    StyleElement ele = new StyleElement();
                    // Attribute names go to SetPropertyValue unchanged, so a style attribute named
                    // "xmi:id" maps to setXmiId.
                    if (diagramNode.Attributes.Count > 0)
                    {
                        foreach (System.Xml.XmlAttribute att in diagramNode.Attributes)
                        {
                            string name = att.Name;
                            string value = att.Value;

                            SetPropertyValue(name, value, ele);
                        }
                    }
                    if (diagramNode.ChildNodes.Count > 0)
                    {
                        foreach (XmlElement styleChild in diagramNode.ChildNodes)
                        {
                            CreateStyleElementByXml(styleChild, ele);
                        }
                    }
                    // An element is added only after its attributes and children were processed.
                    StyleDatas.StyleGroup.Add(ele);
                }
            }
            catch (Exception ex)
            {
                // The catch is outside the loop, so an exception stops the remaining children
                // while those already added stay in StyleGroup.
                Console.WriteLine("GetMdOwnedViewsSymbolStyles异常:" + ex.Message);
            }
        }
    }
}
