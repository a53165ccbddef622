/*
 * Builds one XMI element into a model object, or applies it to its owner pModel, using reflection
 * over the types of the assembly loaded from baseDir. Typed elements (an xmi:type or xsi:type
 * attribute, a slot tag, or a uml: tag) are instantiated and given their attributes. They are
 * attached to the owner through the first compatible accessor and registered in Dic by xmi id.
 * Untyped elements are handled as one of four kinds: references resolved through Dic, other files
 * in files, or lookup tables, with unresolved ones queued in refObjects; extension blocks that add
 * diagrams to xmiData.OwnedDiagrams or copied attachment paths to XmiAttachedFileDic; or plain
 * text handed to an add accessor. Because idref handling reads Dic, a target is linked directly
 * only if its element was processed earlier in the same parse.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;
using Type = System.Type;

namespace GARVELIO.MelveRel.UMLParser
{
	public partial class ParseService
	{
		/// <summary>
		/// Returns the new object on the typed path and the boxed value false when an owner lacks
		/// the accessor a reference or text node needs. It returns null in every other case,
		/// including handled references, diagrams, unmatched types and caught exceptions, so a null
		/// result does not by itself mean the node failed.
		/// </summary>
		private object CreateNodeInstance(XmlNode node, object? pModel)
		{
			try
			{
				// The assembly is loaded and its full type list read on every call. The class-name
				// and TEMP lookups below search this array by simple Name and take the first match
				// regardless of namespace.
				Assembly assembly = Assembly.LoadFrom(baseDir);
				Type[] types = assembly.GetTypes();
				bool isSlot = false;
				// A slot element may carry no type attribute and be typed by its tag alone; isSlot
				// lets it enter the typed path, where the tag "slot" becomes the class name
				// "Slot".
				if (node.Attributes?.Count > 0)
				{
					if (node.Attributes["xmi:type"] == null && node.Attributes["xmi:type"] == null && node.Name == "slot")
					{
						isSlot = true;
					}
				}
				// TryGetPropertyValue is called for xsi:type only when xmi:type is not found, so
				// xmi:type wins when both exist. The slot flag and a uml: tag prefix admit nodes
				// with no type attribute at all.
				if ((TryGetPropertyValue("xmi:type", node, out string strType) || TryGetPropertyValue("xsi:type", node, out strType)) || //情况1
	                        isSlot || node.Name.StartsWith("uml:"))
				{
					// With no type attribute the tag itself names the type. A root tag such as
					// uml:model in any letter case is normalised to uml:Model so that the Model
					// class can be found.
					if (string.IsNullOrEmpty(strType))
					{
						if (node.Name.ToLower() == "uml:model")//与magic draw 保持一致
						{
							strType = "uml:Model";
						}
						else
						{
							strType = node.Name;
						}
					}
					// Worked cases: "uml:Package" gives "Package" by stripping the prefix, "slot"
					// gives "Slot", and an unprefixed "ownedAttribute" gives "OwnedAttribute" by
					// capitalising the first letter.
					string className =
						strType.Contains("uml:") ? strType.Replace("uml:", string.Empty) :
							$"{strType.Substring(0, 1).ToUpper()}{strType.Substring(1)}";
					// The classes standing for the UML metaclasses Class and Interface are named
					// Class_ and Interface_ in the loaded assembly, so those two names get the
					// suffix before the lookup.
					if (className == "Class" || className == "Interface")
					{
						className += "_";
					}
					Type? classType = types.ToList().Find(a => a.Name == className);
					// When no type has that name, nothing is created, linked or registered, and
					// control falls through to the final return null.
					if (classType != null)
					{
						// nonPublic lets a non-public parameterless constructor be used. Each XML
						// attribute, xmi:id included, is then copied onto the object by its
						// attribute name through SetPropertyValue.
						object? classObj = Activator.CreateInstance(classType, nonPublic: true);//反射创建实际类型
						foreach (XmlAttribute item in node.Attributes)
						{
							// For LiteralUnlimitedNatural the value attribute is stored as text in
							// value.naturalValue instead of going through SetPropertyValue.
							if (classObj is LiteralUnlimitedNatural literalUnlimitedNatural && item.Name == "value")
							{
								literalUnlimitedNatural.value.naturalValue = item.Value.ToString();
							}
							else
							{
								SetPropertyValue(item.Name, item.Value.ToString(), classObj);
							}
						}
						string strId = (classObj as UMLObject)?.getXmiId();
						// Linking happens only when there is an owner. A root element without one
						// is still registered in Dic below and returned.
						if (pModel != null)
						{
							//先将xml标签进行处理，当pModel存在addXX方法时才继续
							string methodName = "addRR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
							MethodInfo[] methodInfos = pModel.GetType().GetMethods();
							object nodeObj = classObj;
							List<MethodInfo> methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
							MethodInfo? finalMethodInfo = null;
							foreach (var info in methodInfoList)
							{
								Type type = info.GetParameters()[0].ParameterType;
								// A parameter matches when it equals the object's runtime type or
								// is one of its base classes. IsSubclassOf walks base classes
								// only, so a parameter declared as an interface type never matches
								// here.
								if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
								{
									finalMethodInfo = info;
									break;
								}
							}
							// Each later prefix is searched only while nothing compatible has been
							// found, so an RR accessor always takes precedence over the R and
							// unprefixed accessors of the same tag.
							if (finalMethodInfo == null)
							{
								methodName = "setRR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
								foreach (var info in methodInfoList)
								{
									Type type = info.GetParameters()[0].ParameterType;
									if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
									{
										finalMethodInfo = info;
										break;
									}
								}
							}
							if (finalMethodInfo == null)
							{
								methodName = "addR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
								foreach (var info in methodInfoList)
								{
									Type type = info.GetParameters()[0].ParameterType;
									if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
									{
										finalMethodInfo = info;
										break;
									}
								}
							}
							if (finalMethodInfo == null)
							{
								methodName = "setR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
								foreach (var info in methodInfoList)
								{
									Type type = info.GetParameters()[0].ParameterType;
									if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
									{
										finalMethodInfo = info;
										break;
									}
								}
							}
							if (finalMethodInfo == null)
							{
								methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
								foreach (var info in methodInfoList)
								{
									Type type = info.GetParameters()[0].ParameterType;
									if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
									{
										finalMethodInfo = info;
										break;
									}
								}
							}
							if (finalMethodInfo == null)
							{
								methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								methodInfoList = methodInfos.ToList().FindAll(a => a.Name == methodName);
								foreach (var info in methodInfoList)
								{
									Type type = info.GetParameters()[0].ParameterType;
									if (classObj.GetType().IsSubclassOf(type) || classObj.GetType() == type)
									{
										finalMethodInfo = info;
										break;
									}
								}
							}
							//进行参数类型的兼容转换
							if (finalMethodInfo != null)
							{
								//进行参数类型的兼容转换
								Type parameterType = finalMethodInfo.GetParameters()[0].ParameterType;
								if (classObj.GetType().IsSubclassOf(parameterType) || classObj.GetType() == parameterType)
								{
								}
								else
								{
									List<Type> tempList = types.ToList().FindAll(a => a.Name.StartsWith("TEMP"));
									foreach (Type tempType in tempList)
									{
										if (tempType.IsSubclassOf(parameterType))
										{
											object? tempObj = Activator.CreateInstance(tempType, null);
											SetPropertyValue("DataType", classObj.GetType().Name, tempObj);
											PropertyInfo? propertyInfo = tempType.GetProperty("Tag");
											if (propertyInfo != null)
											{
												propertyInfo.SetValue(tempObj, classObj, null);
											}
											nodeObj = tempObj;
											break;
										}
									}
								}
							}
							//继续处理属性并调用方法
							if (finalMethodInfo != null)
							{
								// An object without its own xmi id takes the id that
								// GetXmiIdByRefOfXml derives from the node before it is handed to
								// the owner.
								string id = (nodeObj as UMLObject)?.getXmiId();
								if (string.IsNullOrEmpty(id))
								{
									string sourceId = GetXmiIdByRefOfXml(node);
									(nodeObj as UMLObject).setXmiId(sourceId);
								}
								object[] parameters = new object[] { nodeObj };
								// The owner's chosen accessor receives the object as its only
								// argument.
								finalMethodInfo.Invoke(pModel, parameters);
							}
							else
							{
								//调用addOwnedMember方法
								string specMethod = "addOwnedMember";
								// This is the fallback when none of the six names fits. The first
								// method named addOwnedMember is invoked without checking its
								// parameter type. If the owner has no such method, the object
								// stays unattached but is still registered and returned.
								MethodInfo? methodInfoList1 = methodInfos.ToList().Find(a => a.Name == specMethod);
								if (methodInfoList1 != null)
								{
									object[] parameters = new object[] { nodeObj };
									methodInfoList1.Invoke(pModel, parameters);
								}
							}
						}
						//最后赋值
						UMLObject? umlObject = classObj as UMLObject;
						if (umlObject != null)
						{
							Dic[umlObject.getXmiId()] = classObj;
						}
						return classObj;
					}
				}
				else
				{
					//处理结点上没有类型标识的结点
					if (node.Attributes?.Count == 1)
					{
						// An idref points at another element by id. Here the accessor is picked by
						// name alone from the same six prefixes, without the parameter check used
						// on the typed path. The boxed false is returned when none of the names
						// exists.
						if (node.Attributes[0].Name == "xmi:idref")//外部依赖引用(假设它不会出现在被引用的文件)
						{
							if (pModel != null)
							{
								string methodName = "addRR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
								MethodInfo? methodInfo = pModel.GetType().GetMethod(methodName);
								//进行兼容处理
								if (methodInfo == null)
								{
									methodName = "setRR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									methodInfo = pModel.GetType().GetMethod(methodName);
								}
								if (methodInfo == null)
								{
									methodName = "addR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									methodInfo = pModel.GetType().GetMethod(methodName);
								}
								if (methodInfo == null)
								{
									methodName = "setR" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									methodInfo = pModel.GetType().GetMethod(methodName);
								}
								if (methodInfo == null)
								{
									methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									methodInfo = pModel.GetType().GetMethod(methodName);
								}
								if (methodInfo == null)
								{
									methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									methodInfo = pModel.GetType().GetMethod(methodName);
								}
								if (methodInfo == null)
								{
									return false;
								}
								// Only single-parameter accessors are used. A string parameter
								// receives the raw id. Otherwise the target must already be in Dic
								// to be passed as an object; a registered Property goes straight
								// to a parameter typed Property or one of its base classes.
								if (methodInfo.GetParameters().Count() == 1)
								{
									//最后处理可能的unit类型，在进行ref赋值
									var paramters = methodInfo.GetParameters();
									if (paramters[0].ParameterType == typeof(string))
									{
										object[] ps = new object[] { node.Attributes[0].Value };
										methodInfo.Invoke(pModel, ps);
									}
									else if (Dic.ContainsKey(node.Attributes[0].Value))
									{
										var aType = methodInfo.GetParameters()[0].ParameterType;
										if (Dic[node.Attributes[0].Value].GetType().IsSubclassOf(aType) || Dic[node.Attributes[0].Value].GetType() == aType)
										{
											methodInfo.Invoke(pModel, new object[] { Dic[node.Attributes[0].Value] });
										}
										else
										{
											// When the registered target does not fit the
											// parameter, a wrapper is used. The first type whose
											// name starts with TEMP and derives from the parameter
											// type is instantiated, with DataType set to the
											// target's type name and Tag, if that property exists,
											// set to the target. The wrapper is passed instead,
											// and with no such type nothing is invoked.
											List<Type> tempList = types.ToList().FindAll(a => a.Name.StartsWith("TEMP"));
											foreach (Type tempType in tempList)
											{
												if (tempType.IsSubclassOf(aType))
												{
													object? tempObj = Activator.CreateInstance(tempType, null);
													SetPropertyValue("DataType", Dic[node.Attributes[0].Value].GetType().Name, tempObj);
													PropertyInfo? propertyInfo = tempType.GetProperty("Tag");
													if (propertyInfo != null)
													{
														propertyInfo.SetValue(tempObj, Dic[node.Attributes[0].Value], null);
													}
													methodInfo.Invoke(pModel, new object[] { tempObj });
													break;
												}
											}
										}
									}
									else
									{
										// The target has not been parsed yet, so owner, tag name
										// and id are stored in refObjects instead of being linked
										// now.
										refObjects.Add(new RefProperty(pModel, node.Name, node.Attributes[0].Value));
									}
								}
							}
						}
						else if (node.Attributes[0].Name == "extender")
						{
							//自定义属性扩展
							if (node.ChildNodes.Count > 0 && node.ChildNodes[0].Name == "modelExtension")
							{
								foreach (XmlAttribute childone in node.ChildNodes[0].Attributes)
								{
									SetPropertyValue(childone.Name, childone.Value.ToString(), pModel);
								}
								if (node.ChildNodes[0].ChildNodes.Count > 0)
								{
									foreach (XmlNode childtwo in node.ChildNodes[0].ChildNodes)
									{
										CreateNodeInstance(childtwo, pModel);
									}
								}
								// Each ownedDiagram child becomes one Diagram appended to
								// xmiData.OwnedDiagrams, whether or not its view data is found.
								XmlNodeList? nodes = node.SelectNodes("modelExtension/ownedDiagram");
								if (nodes != null && nodes.Count > 0)
								{
									//单独处理ownedDiagram,获取图的信息
									foreach (XmlElement childone in nodes)
									{
										Diagram od = new Diagram();
										string BINARY_Id = string.Empty; //two different cases about this Value. 1. 
																			//modelExtension/ownedDiagram/diagram:Diagram标签上自带的属性，指代mdOwnedViews节点
																			//2.链接在diagramContents/binaryObject对象上。
																			//case 1 and 2 appeares simultaneously
										foreach (XmlAttribute dia in childone.Attributes)
										{
											SetPropertyValue(dia.Name, dia.Value.ToString(), od);
										}
										// GetElementsByTagName searches all descendants.
										// Attributes of each representation object except xmi:id
										// are copied onto the same Diagram, so with several
										// objects a later value overwrites an earlier one of the
										// same name.
										XmlNodeList children = childone.GetElementsByTagName("diagram:DiagramRepresentationObject");
										foreach (XmlElement item in children)
										{
											foreach (XmlAttribute child in item.Attributes)
											{
												if (child.Name == "xmi:id")
												{
													continue;
												}
												SetPropertyValue(child.Name, child.Value.ToString(), od);
											}
											// Only a diagramContents element in first child
											// position is read. usedElements texts accumulate,
											// while each binaryObject carrying streamContentID
											// replaces BINARY_Id, so the last such object decides
											// where the views are read from.
											if (item.ChildNodes.Count > 0 && item.ChildNodes[0].Name == "diagramContents")
											{
												foreach (XmlElement child in item.ChildNodes[0].ChildNodes)
												{
													if (child.Name == "usedElements")
													{
														od.usedElements.Add(child.InnerText);
													}
													else if (child.Name == "binaryObject")
													{
														if (child.HasAttribute("streamContentID"))
														{
															BINARY_Id = child.Attributes["streamContentID"].Value.ToString();
														}
													}
												}
											}
										}
										// Where the view data is read from depends on
										// currentFileType. For a file type other than the two
										// cases below, no views are loaded, yet the diagram is
										// still added.
										if (!string.IsNullOrEmpty(BINARY_Id))
										{
											//说明mdOwnedViews在之前的基础上存在额外的文件单独存储
											switch (currentFileType)
											{
												case XMIFileType.Mdzip:
													// For archive input, the first entry of files whose
													// path ends with the stream id is read as the view
													// part. If no entry ends with it, the filePart
													// elements of the loaded document are searched
													// instead.
													string BINARY_Content = files?.FirstOrDefault(a => a.EndsWith(BINARY_Id));
													if (!string.IsNullOrEmpty(BINARY_Content))
													{

														// The part is parsed as a fragment, with the xmi
														// prefix pre-registered in the parser context so
														// that xmi: names resolve without a declaration in
														// the part. Only a root element named mdOwnedViews
														// is passed to GetMdOwnedViews.
														XmlDocument doc = new XmlDocument();
														NameTable nt = new NameTable();
														XmlNamespaceManager nm = new XmlNamespaceManager(nt);
														nm.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
														XmlParserContext cnt = new XmlParserContext(null, nm, null, XmlSpace.None);
														XmlReaderSettings settings = new XmlReaderSettings();
														settings.ConformanceLevel = ConformanceLevel.Fragment;
														XmlReader reader = XmlReader.Create(new StreamReader(BINARY_Content), settings, cnt);
														doc.Load(reader);
														var rootone = doc.DocumentElement;
														if (rootone != null)
														{
															if (rootone.Name == "mdOwnedViews")
															{
																GetMdOwnedViews(rootone, od.mdOwnedViews);
															}
														}
													}
													else
													{
														// The first filePart whose name attribute equals the
														// stream id ends the search. Its views are read only
														// if its first child is mdOwnedViews.
														XmlNodeList bin_xmi = document.SelectNodes("//filePart");
														foreach (XmlElement childtwo in bin_xmi)
														{
															if (childtwo.Attributes["name"].Value.ToString() == BINARY_Id)
															{
																if (childtwo.ChildNodes.Count > 0 && childtwo.ChildNodes[0].Name == "mdOwnedViews")
																{
																	GetMdOwnedViews(childtwo.ChildNodes[0] as XmlElement, od.mdOwnedViews);
																}
																break;
															}
														}
													}
													break;
												case XMIFileType.XmiFile:
													// For a plain XMI file the views can only be
													// embedded, so only the filePart search is done.
													XmlNodeList BINARY_PARTS = document.SelectNodes("//filePart");
													foreach (XmlElement childtwo in BINARY_PARTS)
													{
														if (childtwo.Attributes["name"].Value.ToString() == BINARY_Id)
														{
															if (childtwo.ChildNodes.Count > 0 && childtwo.ChildNodes[0].Name == "mdOwnedViews")
															{
																GetMdOwnedViews(childtwo.ChildNodes[0] as XmlElement, od.mdOwnedViews);
															}
															break;
														}
													}
													break;
											}
										}
										xmiData.OwnedDiagrams.Add(od);
									}

								}
							}
							else if (node.ChildNodes?.Count > 0 && node.ChildNodes[0].Name == "md_extensions.ATTACHED_FILE")
							{
								//文件附件
								XmlNode? md_extensions_ATTACHED_FILE = node.ChildNodes[0];
								// The attachment block gives a comment id and a copied file path.
								// Both start empty and are recorded together only when both are
								// found.
								if (md_extensions_ATTACHED_FILE != null && md_extensions_ATTACHED_FILE.ChildNodes?.Count > 0)
								{
									string comment_id = string.Empty;
									string comment_path = string.Empty;
									var md_extensions_ATTACHED_FILE_childList = md_extensions_ATTACHED_FILE.ChildNodes;
									if (md_extensions_ATTACHED_FILE_childList != null && md_extensions_ATTACHED_FILE_childList.Count > 0)
									{

										//md_extensions_ATTACHED_FILE是typeExtensionFile属性（AbstractExtensionFeatures）类型的扩展
										foreach (XmlElement md_extensions_ATTACHED_FILE_child in md_extensions_ATTACHED_FILE_childList)
										{
											// Only MDFoundation:MDExtension children are read. An
											// element child gives the comment id from href with
											// every '#' removed, e.g. "#_abc" becomes "_abc". A
											// contents child names the stored file by
											// streamContentID.
											if (md_extensions_ATTACHED_FILE_child.Name != "MDFoundation:MDExtension")
											{
												continue;
											}
											//解析文件信息
											foreach (XmlElement md_extensions_ATTACHED_FILE_child_child in md_extensions_ATTACHED_FILE_child.ChildNodes)
											{
												if (md_extensions_ATTACHED_FILE_child_child.Name == "element")//<element xmi:type="uml:Comment" href="#_0_5_1850101_1385387911711_641558_2105" />
												{
													//引用的注释ID
													if (md_extensions_ATTACHED_FILE_child_child.Attributes?.Count > 0)
													{
														foreach (XmlAttribute element_att in md_extensions_ATTACHED_FILE_child_child.Attributes)
														{
															if (element_att.Name != "href")
															{
																continue;
															}
															comment_id = element_att.Value.Replace("#", "");
															break;
														}
													}

												}
												else if (md_extensions_ATTACHED_FILE_child_child.Name == "contents")//<contents details="{ }" streamContentID="umlSysMLWithGeneralDiagram_Custom" />
												{
													//引用的文件地址,一般是一个streamContentId与MagicDraw附件相关联，一个streamContentId与Comment关联
													if (md_extensions_ATTACHED_FILE_child_child.Attributes?.Count > 0)
													{
														//先找到Comment对应的名称
														foreach (XmlAttribute att in md_extensions_ATTACHED_FILE_child_child.Attributes)
														{
															if (att.Name != "streamContentID")
															{
																continue;
															}
															// The attached file is copied only for archive
															// input, only when files has an entry ending with
															// the stream id, and only when the owner is a
															// Comment. Any other case skips this attribute.
															if (currentFileType == XMIFileType.Mdzip)
															{
																string file_path = files?.FirstOrDefault(a => a.EndsWith(att.Value));
																if (string.IsNullOrEmpty(file_path))
																{
																	continue;
																}
																if (pModel == null)
																{
																	continue;
																}
																if (pModel is Comment comment)
																{
																	string comment_body = string.Empty;
																	if (comment.body?.Count > 0)
																	{

																		// The first body entry is taken as the target file
																		// name. Only a bare name is accepted: "notes.txt"
																		// passes, while "dir/notes.txt", ".", ".." or an
																		// empty body are skipped.
																		comment_body = comment.body.First();//注释对象只能放一个值，因为解析出来的文件是基于comment_body命名的
																	}
																	if (string.IsNullOrEmpty(comment_body) || Path.GetFileName(comment_body) != comment_body || comment_body == "." || comment_body == "..")
																	{
																		continue;
																	}
																	//存储到MyDocument文件夹中
																	string comment_operationPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);//操作文档存储路径
																	// The file is copied into the user's Documents
																	// folder under that name through CopyFileWithSuffix,
																	// whose returned path becomes comment_path. break
																	// leaves only the attribute loop, so a later
																	// contents element can replace the path.
																	comment_path = CopyFileWithSuffix(file_path, comment_operationPath, comment_body);
																	break;
																}
															}
														}
													}
												}
											}
										}
									}
									// An existing entry for the same comment id is overwritten.
									// After an attachment block with children the method returns
									// null, whether or not anything was recorded.
									if (!string.IsNullOrEmpty(comment_id) && !string.IsNullOrEmpty(comment_path))
									{
										XmiAttachedFileDic[comment_id] = comment_path;
									}
									return null;
								}
							}
						}
						else if (node.Name == "type" || node.Name == "powertype" || node.Name == "constrainingClassifier" //
									|| node.Name == "instance" || node.Name == "classifier" || node.Name == "unmarshallType" //
									|| node.Name == "oldClassifier" || node.Name == "newClassifier" || node.Name == "exceptionType" //
									|| node.Name == "general" || node.Name == "appliedProfile" || node.Name == "importedPackage" //
									|| node.Name == "appliedStereotype" || node.Name == "definingFeature")
						{
							//兼容处理,可能内部直接引用对象
							//情况1 ：type -> href
							//情况2 : type -> xmi:Extension -> SYSML1.4::DataType
							//情况3 : uml:Property -> appliedProfile -> xmi:Extension -> uml:Profile
							if (node.Attributes[0].Name == "href")
							{
								string refUrl = node.Attributes[0].Value;
								// The file part is the text after the last '/', so
								// "lib/Lib.mdzip#_x1" gives "Lib.mdzip#_x1". GetHrefType picks the
								// type to instantiate from the node and that name, and the id
								// given to the new object depends on which library the name
								// matches, tested in the order below.
								string refUrlFileName = refUrl.Substring(refUrl.LastIndexOf('/') + 1);
								Type? aType = GetHrefType(node, refUrlFileName, types);
								if (aType != null)
								{
									object? aTypeObj = Activator.CreateInstance(aType, true);
									if (refUrlFileName.Contains("UML_Standard_Profile.mdzip"))
									{
										// For the standard profile archive the id is the text
										// after the last '#' of the full reference.
										SetPropertyValue("xmi:id", refUrl.Substring(refUrl.LastIndexOf('#') + 1), aTypeObj);
									}
									else if (refUrlFileName.Contains("UAF Profile.mdzip") || refUrlFileName.Contains("SysML Profile.mdzip"))
									{
										//default xmi Model Magic Draw
										//                     <type xmi:type="uml:Class">
										//                       <xmi:Extension extender="NoMagic">
										//                         <referenceExtension referentPath="SysML Profile::SysML::Requirements::DeriveReqt" referentType="Dependency" />
										//                       </xmi:Extension>
										//                     </type>
										XmlNode? childone = node.ChildNodes[0].ChildNodes[0];
										if (childone != null)
										{
											string referentPath = childone.Attributes["referentPath"].Value.ToString();
											SetPropertyValue("xmi:id", referentPath.Substring(referentPath.LastIndexOf(":") + 1).ToStereotypeId(), aTypeObj);
										}
									}
									else if (refUrlFileName.Contains("SysML.xmi"))
									{
										// For SysML.xmi the name is split at '#', and only a
										// result of exactly two parts is used. A dotted fragment
										// such as "Lib.Value" is looked up in MDElemntTable by its
										// last segment "Value" with the flag false. An undotted
										// fragment is converted with GetKey.
										string[] temparr = refUrlFileName.Split('#');
										if (temparr.Length == 2)
										{
											if (temparr[1].Contains('.'))
											{
												//like SysML.xmi/#_UML_2_5_DataTypes.Value -> Value in UML 2.5 is exitst,this time data get from table
												string typeName = refUrl.Substring(refUrl.LastIndexOf('.') + 1);

												string typeDataValueId = MDElemntTable.GetTypeDataByName(typeName, false);
												Console.WriteLine($"类型名称={typeName}");
												Console.WriteLine($"TypeValueId={typeDataValueId}");
												SetPropertyValue("xmi:id", typeDataValueId, aTypeObj);
											}
											else
											{
												SetPropertyValue("xmi:id", temparr[1].GetKey(), aTypeObj);
											}
										}
									}
									else if (refUrlFileName.Contains("uml.xml") || refUrlFileName.Contains("UML.xmi") || refUrlFileName.Contains("PrimitiveTypes.xmi"))
									{
										// For the UML and primitive-type libraries the text after
										// the last '#' is the type name, e.g.
										// "PrimitiveTypes.xmi#Boolean" gives "Boolean". Without a
										// '#', the whole file name is used. The table is searched
										// with the flag true, and an empty result falls back to
										// ToStereotypeId of the name.
										string[] temparr = refUrlFileName.Split('#');
										if (!string.IsNullOrEmpty(temparr.Last()))
										{
											string typeName = temparr.Last();
											//先找typeDataValue表
											string typeDataValueId = MDElemntTable.GetTypeDataByName(typeName, true);
											if (string.IsNullOrEmpty(typeDataValueId))
											{
												//直接生成guid
												typeDataValueId = typeName.ToStereotypeId();
											}
											if (!string.IsNullOrEmpty(typeDataValueId))
											{
												SetPropertyValue("xmi:id", typeDataValueId, aTypeObj);
											}
										}
									}
									else
									{
										// For any other file the id is the text after the last '#'
										// and then after the last '-', so "#pkg-elem" gives "elem"
										// before GetKey converts it.
										string xmi_id = refUrl.Substring(refUrl.LastIndexOf('#') + 1);
										if (xmi_id.Contains('-'))
										{
											xmi_id = xmi_id.Substring(xmi_id.LastIndexOf('-') + 1);
										}
										SetPropertyValue("xmi:id", xmi_id.GetKey(), aTypeObj);
									}
									// Only the add and set prefixes are tried here, with no
									// parameter check, and the boxed false is returned when
									// neither exists.
									string methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
									MethodInfo? methodInfo = pModel.GetType().GetMethod(methodName);
									if (methodInfo == null)
									{
										methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
										methodInfo = pModel.GetType().GetMethod(methodName);
									}
									if (methodInfo == null)
									{
										return false;
									}
									methodInfo.Invoke(pModel, new object[] { aTypeObj! });
								}
								else
								{
									XmlNodeList list = node.ChildNodes;
									if (list.Count > 0)
									{
										// When no type could be derived, only a reference into an
										// archive (".mdzip#") whose first child is an
										// xmi:Extension is passed on to
										// CreateRefMdzipDataByHrefValue. Anything else is dropped.
										if (list[0].Name == "xmi:Extension" && refUrl.Contains(".mdzip#"))
										{
											//Value_Type.xmi.xml/#AcceptsValueActionPackage-nonLeafNodes_property_value.value_Type
											XmlNode? subChildone = list[0].ChildNodes?[0];
											CreateRefMdzipDataByHrefValue(refUrl, node, subChildone, types, pModel);
										}
									}
								}
							}
						}
						else if (node.Attributes[0].Name == "href")
						{
							//情况1 :type/powertype/instance/elementImport/attachedFile -> href

							//这里可能会是冗余数据：href字段是被引用文件的缓存数据，比如当前文件user.model引用了文件d90b1c6f-3743-472

							//修改状态另存为版本并且没有重启MagicDraw的情况下出现这种情况

							//所以不能轻易的指定href字段引用的文件，因为那个文件已经不存在了，现在需要指向它的修改后的文件，当然，假设ecore进度完美，满足了ownedComment(特殊)属性

							//情况2 :elementImport -> href
							//<someRel: elementImport >
							//  <importedElement href = "#_Rpz3wbPAEeuORLJZiOwQvQ" />
							//</someRel: elementImport >
							string refUrl = node.Attributes[0].Value;
							// For example, "srv?resource=lib_umodel#_id" gives
							// "resource=lib_umodel#_id", which splits into "resource=lib_umodel"
							// and "_id". Remove(0, 9) drops the nine characters of "resource=",
							// and "_umodel" becomes "_model", so "lib_model" is matched against
							// the end of each entry in files.
							if (refUrl.Contains("?resource="))
							{
								//refer technique：webdav
								string subRefUrl = refUrl.Substring(refUrl.LastIndexOf('?') + 1);
								if (subRefUrl.Contains("#"))
								{
									string[] temparr = subRefUrl.Split('#');
									if (temparr.Length > 1)
									{
										if (temparr[0].StartsWith("resource="))
										{
											string file = temparr[0].Remove(0, 9).Replace("_umodel", "_model");
											string filePath = files?.FirstOrDefault(a => a.EndsWith(file));
											// A matching path ending in .model is skipped.
											// Otherwise GetPkgStructure loads the requested
											// element from that file. The owner is linked only
											// when the result is a PackageableElement whose xmi id
											// equals the requested id, and then the file name is
											// added to parsedFiles.
											if (!string.IsNullOrEmpty(filePath) && !filePath.EndsWith(".model"))
											{
												object? data;
												XmiDataView xmiDataView = GetPkgStructure(filePath, temparr[1], XMICategory.MagicDraw, out data);
												if (data != null && data is PackageableElement packageableElement)
												{
													if (packageableElement.getXmiId() == temparr[1])
													{
														string methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
														MethodInfo? methodInfo = pModel.GetType().GetMethod(methodName);
														if (methodInfo == null)
														{
															methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
															methodInfo = pModel.GetType().GetMethod(methodName);
														}
														if (methodInfo == null)
														{
															return false;
														}
														methodInfo.Invoke(pModel, new object[] { data! });
														parsedFiles.Add(file);
													}
												}
												if (xmiDataView != null)
												{
													// Stereotype nodes and diagrams found in the
													// referenced file are merged into xmiData even when
													// the owner was not linked.
													xmiData.AdditionalStereotypeNodes.AddRange(xmiDataView.AdditionalStereotypeNodes);
													xmiData.OwnedDiagrams.AddRange(xmiDataView.OwnedDiagrams);
												}
												// Only a null result is queued in refObjects. A
												// non-null result with a different id or type is
												// neither linked nor queued.
												if (data == null)
												{
													refObjects.Add(new RefProperty(pModel, node.Name, temparr[1]));
												}
											}
										}
									}
								}
							}
							else
							{
								//本地文件在另一个mdzip文件中
								//<featuringType xmi:id="_0_5_8b70229_1189593402140_14995_6165" href="HDDValueTypes.xml.mdzip.xml/#_0_5_871c0b1_1152795647872_89519_6935">
								//<featuringType xmi:id="_0_5_8b70229_1189593402140_14995_6165" href="HDDValueTypes.xml.mdzip.xml/#_0_5_871c0b1_1152795647872_89519_6935">
								XmlNodeList list = node.ChildNodes;
								// A local href is resolved only through an xmi:Extension in first
								// child position. A node without children or with another first
								// child is left as it is.
								if (list.Count > 0)
								{
									XmlNode child_one = list[0];
									if (child_one.Name == "xmi:Extension")
									{
										//Value_Type.xmi.xml/#AcceptsValueActionPackage-nonLeafNodes_property_value.value_Type
										XmlNode? subChildone = child_one.ChildNodes?[0];
										if (subChildone != null)
										{
											// References into another archive are delegated, with
											// the extension's first child, to
											// CreateRefMdzipDataByHrefValue.
											if (refUrl.Contains(".mdzip#"))
											{
												CreateRefMdzipDataByHrefValue(refUrl, node, subChildone, types, pModel);
											}
											else
											{
												//资源文件都在.shared_model中
												if (subChildone.Name == "referenceExtension")
												{
													//                 <nestedClassifier xmi:id="_0_5_b5e023d_1193793335117_527234_4402" isLeaf="false" xmi:type="uml:Class" name="Component" visibility="public" isAbstract="false">
													//   < ownedAttribute xmi:id="_0_5_b5e023d_1194542341024_732540_4410" name="loggingFeatures" type="_0_5_1850101_1385387911711_641558_2105" isLeaf="false" isReadOnly="false" isStatic="false" isOrdered="false" isUnique="true" isDerived="false" isDerivedUnion="false" isID="false" aggregation="composite" isComposite="true">
													//     < type xmi:id="_0_5_1850101_1385362096365_965922_2666">
													//       < xmi:Extension extender="NoMagic">
													//         < referenceExtension referentPath="UML Standard Profile::MagicDraw Profile::Non-UML::ComponentFeature::loggingFeature" referentType="Property" />
													//       </ xmi:Extension>
													//     </ type>


													//  //<type xmi:id="_0_5_b5e023d_1189156479539_900624_4393" href="UML_Standard_Profile.mdzip?_umodel=d90b1c6f-3743-4721-b8c4-30bb9bb7c4ec_umodel&amp;freeze=false#_17_0_1_c41030e_1262684708343_391724_2623" />
													string refType = string.Empty, referentPath = string.Empty, originalID = string.Empty;
													// The referenceExtension describes the target by its
													// type name, qualified path and original id. These
													// three values drive the two resolution paths below.
													TryGetPropertyValue("referentType", subChildone, out refType);
													TryGetPropertyValue("referentPath", subChildone, out referentPath);
													TryGetPropertyValue("originalID", subChildone, out originalID);
													//找到shared_model文件
													List<string>? sharedList = files?.ToList().FindAll(o => Path.GetFileName(o).EndsWith(".shared_model"));
													if (sharedList != null && sharedList.Any())
													{
														XmiDataView xmiDataView = GetRefPackageStructrue(sharedList, originalID, refType, out object? data);
														if (data != null && data is PackageableElement packageableElement)
														{
															string methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
															MethodInfo? methodInfo = pModel.GetType().GetMethod(methodName);
															if (methodInfo == null)
															{
																methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
																methodInfo = pModel.GetType().GetMethod(methodName);
															}
															if (methodInfo == null)
															{
																return false;
															}
															methodInfo.Invoke(pModel, new object[] { data! });
														}
														if (xmiDataView != null)
														{
															xmiData.AdditionalStereotypeNodes.AddRange(xmiDataView.AdditionalStereotypeNodes);
															xmiData.OwnedDiagrams.AddRange(xmiDataView.OwnedDiagrams);
														}
														if (data == null)
														{
															refObjects.Add(new RefProperty(pModel, node.Name, originalID));
														}
													}
													else
													{
														//requirement依赖关系元素
														if (!string.IsNullOrEmpty(referentPath))
														{
															// Without shared model files, an id is derived from
															// the last segment of the qualified path, e.g.
															// "A::B::loggingFeature" gives "loggingFeature"; a
															// path without "::" is used whole. A failing
															// ToStereotypeId is printed and leaves the id empty,
															// which skips the node.
															string tempStr = referentPath;
															int lastIndex = referentPath.LastIndexOf("::");
															if (lastIndex >= 0)
															{
																tempStr = referentPath.Substring(lastIndex + 2);
															}
															string stereoId = string.Empty;
															try
															{
																stereoId = tempStr.ToStereotypeId();
															}
															catch (Exception e)
															{
																Console.WriteLine(e);
															}
															if (!string.IsNullOrEmpty(stereoId))
															{
																// refType is mapped like a typed node's class name,
																// so Class and Interface become Class_ and
																// Interface_. An instance is linked only if the type
																// exists and derives from Element, after it receives
																// the derived id.
																if (refType == "Class" || refType == "Interface")
																{
																	refType += "_";
																}
																Type? classType = types.ToList().Find(a => a.Name == refType);
																//                  <type xmi:id="_0_5_7ca0181_1191241241001_39142_405" visibility="public" name="MinimalMarker" definingFeature="_0_5_7ca0181_1191241241001_912076_447" xmi:type="uml:Class">
																//  <xmi:Extension extender="NoMagic">
																//    <referenceExtension referentType="Requirement" />
																//  </xmi:Extension>
																//</type>
																if (classType != null)
																{
																	object? classObj = Activator.CreateInstance(classType, true);
																	if (classObj != null)
																	{
																		if (classObj is Element element)
																		{
																			element.setXmiId(stereoId);
																			string methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
																			MethodInfo? methodInfo = pModel.GetType().GetMethod(methodName);
																			if (methodInfo == null)
																			{
																				methodName = "set" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
																				methodInfo = pModel.GetType().GetMethod(methodName);
																			}
																			if (methodInfo == null)
																			{
																				return false;
																			}
																			methodInfo.Invoke(pModel, new object[] { element });
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else
					{
						// An attribute-less or multi-attribute xmi:Extension whose first child is
						// modelExtension gets the same diagram extraction as the extender branch.
						// Here the modelExtension attributes are not copied onto the owner, and
						// its children are not processed recursively.
						if (node.Name == "xmi:Extension" && node.ChildNodes.Count > 0)
						{
							if (node.ChildNodes[0].Name == "modelExtension")
							{
								XmlNodeList? nodes = node.SelectNodes("modelExtension/ownedDiagram");
								if (nodes != null && nodes.Count > 0)
								{
									//单独处理ownedDiagram,获取图的信息
									foreach (XmlElement childone in nodes)
									{
										Diagram od = new Diagram();
										string BINARY_Id = string.Empty; //two different cases about this Value. 1. 
																			//modelExtension/ownedDiagram/diagram:Diagram标签上自带的属性，指代mdOwnedViews节点
																			//2.链接在diagramContents/binaryObject对象上。
																			//case 1 and 2 appeares simultaneously
										foreach (XmlAttribute dia in childone.Attributes)
										{
											SetPropertyValue(dia.Name, dia.Value.ToString(), od);
										}
										XmlNodeList children = childone.GetElementsByTagName("diagram:DiagramRepresentationObject");
										foreach (XmlElement item in children)
										{
											foreach (XmlAttribute child in item.Attributes)
											{
												if (child.Name == "xmi:id")
												{
													continue;
												}
												SetPropertyValue(child.Name, child.Value.ToString(), od);
											}
											if (item.ChildNodes.Count > 0 && item.ChildNodes[0].Name == "diagramContents")
											{
												foreach (XmlElement child in item.ChildNodes[0].ChildNodes)
												{
													if (child.Name == "usedElements")
													{
														od.usedElements.Add(child.InnerText);
													}
													else if (child.Name == "binaryObject")
													{
														if (child.HasAttribute("streamContentID"))
														{
															BINARY_Id = child.Attributes["streamContentID"].Value.ToString();
														}
													}
												}
											}
										}
										if (!string.IsNullOrEmpty(BINARY_Id))
										{
											//说明mdOwnedViews在之前的基础上存在额外的文件单独存储
											switch (currentFileType)
											{
												case XMIFileType.Mdzip:
													string BINARY_Content = files?.FirstOrDefault(a => a.EndsWith(BINARY_Id));
													if (!string.IsNullOrEmpty(BINARY_Content))
													{

														XmlDocument doc = new XmlDocument();
														NameTable nt = new NameTable();
														XmlNamespaceManager nm = new XmlNamespaceManager(nt);
														nm.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
														XmlParserContext cnt = new XmlParserContext(null, nm, null, XmlSpace.None);
														XmlReaderSettings settings = new XmlReaderSettings();
														settings.ConformanceLevel = ConformanceLevel.Fragment;
														XmlReader reader = XmlReader.Create(new StreamReader(BINARY_Content), settings, cnt);
														doc.Load(reader);
														var rootone = doc.DocumentElement;
														if (rootone != null)
														{
															if (rootone.Name == "mdOwnedViews")
															{
																GetMdOwnedViews(rootone, od.mdOwnedViews);
															}
														}
													}
													else
													{
														XmlNodeList bin_xmi = document.SelectNodes("//filePart");
														foreach (XmlElement childtwo in bin_xmi)
														{
															if (childtwo.Attributes["name"].Value.ToString() == BINARY_Id)
															{
																if (childtwo.ChildNodes.Count > 0 && childtwo.ChildNodes[0].Name == "mdOwnedViews")
																{
																	GetMdOwnedViews(childtwo.ChildNodes[0] as XmlElement, od.mdOwnedViews);
																}
																break;
															}
														}
													}
													break;
												case XMIFileType.XmiFile:
													XmlNodeList BINARY_PARTS = document.SelectNodes("//filePart");
													foreach (XmlElement childtwo in BINARY_PARTS)
													{
														if (childtwo.Attributes["name"].Value.ToString() == BINARY_Id)
														{
															if (childtwo.ChildNodes.Count > 0 && childtwo.ChildNodes[0].Name == "mdOwnedViews")
															{
																GetMdOwnedViews(childtwo.ChildNodes[0] as XmlElement, od.mdOwnedViews);
															}
															break;
														}
													}
													break;
											}
										}
										xmiData.OwnedDiagrams.Add(od);
									}
								}
							}
						}
						else
						{
							// Any other such node is taken as a text value: its InnerText goes to
							// add plus the capitalised tag, so <body>Note</body> calls
							// addBody("Note"). There is no set fallback, and the boxed false is
							// returned when there is no owner or no such method.
							string methodName = "add" + node.Name.Substring(0, 1).ToUpper() + node.Name.Substring(1);
							MethodInfo? methodInfo = pModel?.GetType().GetMethod(methodName);
							if (methodInfo == null)
							{
								return false;
							}
							methodInfo.Invoke(pModel, new object[] { node.InnerText! });
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception in this call is logged with its message and stack trace, and the
				// method returns null. A recursive call catches its own exceptions, so a failing
				// child does not stop its siblings.
				Console.WriteLine($"CreateNodeInstance异常:{ex.Message}");
				Console.WriteLine($"CreateNodeInstance异常:{ex.StackTrace}");
			}
			// This line is reached by every path that does not return earlier, including
			// successful idref, href, extension and diagram handling.
			return null;
		}
	}
}
