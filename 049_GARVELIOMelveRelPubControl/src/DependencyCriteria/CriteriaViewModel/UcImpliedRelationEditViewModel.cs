/*
 * Backs an editor for one implied relation rule held as a callExpressionSpecification. InitData
 * keeps the caller's object by reference, reads the search direction, target name and rule name
 * back out of it, and makes sure it has a line style. GetCriteriaDataOfComboBox fills
 * LineSchemaDatas and returns the target names. It must run before a target is chosen, because the
 * selection handler looks names up there. Choosing a target rebuilds the whole expression tree
 * from SelectedDirectData and the chosen schema item, raises CriteriaSelectedChanged, then renames
 * the rule, which rewrites the "name" tag and raises ImpliedRelationNameChanged.
 * SetLineStyleCommand opens a dialog and copies the chosen line style into the object's DataStyle.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using static System.Console;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using System.Reactive;
using Avalonia.Controls;
using Ursa.Controls;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    public class UcImpliedRelationEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked by txt_OperName_EditValueChanged with the new rule name, after the "name" tagged
        /// value has already been written into the expression data.
        /// </summary>
        public Action<string> ImpliedRelationNameChanged;

        /// <summary>
        /// Invoked from the target selection handler with the freshly rebuilt expression data. At
        /// that moment the top-level "name" tag still holds the previous name, because the rename
        /// happens after this call.
        /// </summary>
        public Action<callExpressionSpecification> CriteriaSelectedChanged;

        #region 属性

        private string _OperationName;

        private string _LineStyleName;

        /// <summary>
        /// Display name of the chosen detailed target. It is also the key used to look up the
        /// schema item in LineSchemaDatas.
        /// </summary>
        private string _SelectedCriteriaData;
        /// <summary>
        /// One of the three direction display labels (source-to-target, target-to-source, both).
        /// GetDirectionByValue reads it when the name lambda is built.
        /// </summary>
        private string _SelectedDirectData;
        /// <summary>
        /// 关系约束表达式数据
        /// </summary>
        private callExpressionSpecification _ImpliedRelationData;

        /// <summary>
        /// 约束Id
        /// </summary>
        private string _CriteriaData;

        #endregion

        #region 命令

        /// <summary>
        /// Opens the line style dialog through SetLineStyleData.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SetLineStyleCommand { get; set; }

        #endregion
        /// <summary>
        /// 用于获取详细约束目标的数据
        /// </summary>
        private List<SchemaDataItem> LineSchemaDatas = new List<SchemaDataItem>();

        /// <summary>
        /// The only wiring is the command; no data is loaded until InitData is called.
        /// </summary>
        public UcImpliedRelationEditViewModel()
        {
            SetLineStyleCommand = ReactiveCommand.Create(SetLineStyleData);
        }

        #region 属性

        /// <summary>
        /// 约束名
        /// </summary>
        public string OperationName
        {
            get => _OperationName;
            set
            {
                this.RaiseAndSetIfChanged(ref _OperationName, value);
                // Runs on every assignment, not only when the value changes, so the "name" tag is
                // rewritten and the change event fires even for an unchanged name.
                txt_OperName_EditValueChanged(value);
            }
        }

        /// <summary>
        /// 用于显示的线条样式名
        /// </summary>
        public string LineStyleName
        {
            get => _LineStyleName;
            set
            {
                this.RaiseAndSetIfChanged(ref _LineStyleName, value);
            }
        }

        /// <summary>
        /// 关联的对象的名字
        /// </summary>
        public string SelectedCriteriaData
        {
            get => _SelectedCriteriaData;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedCriteriaData, value);
                // The handler runs on every assignment, including a repeat of the same name, and
                // each run rebuilds the expression arguments from scratch.
                combox_Criteria_SelectedIndexChanged(value);
            }
        }

        public string SelectedDirectData
        {
            get => _SelectedDirectData;
            set
            {
                // Only stores the label. The existing expression is not updated; the new direction
                // takes effect the next time a target is selected and the tree is rebuilt.
                this.RaiseAndSetIfChanged(ref _SelectedDirectData, value);
               
            }
        }

        /// <summary>
        /// Plain property with no change notification; it returns the same object InitData
        /// received, with all edits made by this view model.
        /// </summary>
        public callExpressionSpecification ImpliedRelationData { get => _ImpliedRelationData; set => _ImpliedRelationData = value; }

        /// <summary>
        /// Holds the Id of the customization whose first target matches the selected schema item.
        /// It keeps its previous value when no such customization is found.
        /// </summary>
        public string CriteriaData { get => _CriteriaData; set => _CriteriaData = value; }

        #endregion

        #region 私有方法

        public void InitData(callExpressionSpecification callData)
        {
            // The reference is stored, so every later edit (name, arguments, style) mutates the
            // caller's object directly.
            _ImpliedRelationData = callData;
            if (_ImpliedRelationData == null)
            {
                // A null input gets an empty specification, so the value-change handlers and the
                // style code always have an object to write into.
                _ImpliedRelationData = new callExpressionSpecification();
            }

            //存在表达式，则显示详细约束目标和检索方向
            if (callData?.expression != null)
            {
                // The check uses callData rather than the field, so a freshly created empty object
                // skips the read-back step.
                InitCriteriaDataByCallExpressionData(callData);//初始化约束目标&检索方向&约束名
            }

            // Runs even when there was no expression, so a new rule still gets a default
            // DataStyle.
            InitStyleData();//初始化线样式数据
        }

        /// <summary>
        /// 获取详细约束目标的数据
        /// </summary>
        /// <returns></returns>
        public List<string> GetCriteriaDataOfComboBox()
        {
            List<string> comboBoxData = new List<string>();
            // Keeps customizations whose Id is classed as SchemaData, then takes the first target
            // of each as a schema item Id.
            var customizations = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Where(o => SingleApp.Instance().CurrentWork.GetDataItemCategory(o.Id) == DataCategory.SchemaData).ToList();
            var schemaIds = customizations.Select(o => o.CustomizationTarget[0]).ToList();
            // Replaces LineSchemaDatas, which the selection handler later searches, so calling
            // this again refreshes the lookup list as well as the returned names.
            LineSchemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Where(o => schemaIds.Contains(o.Id)).ToList();
            //排序
            LineSchemaDatas.Sort((a, b) => a.Name.CompareTo(b.Name));
            if (LineSchemaDatas.Count > 0)
            {
                foreach (var item in LineSchemaDatas)
                {
                    comboBoxData.Add(item.Name);
                }
            }
            return comboBoxData;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="callData"></param>
        private void InitCriteriaDataByCallExpressionData(callExpressionSpecification callData)
        {
            try
            {
                // Captured before anything else, because assigning SelectedCriteriaData below can
                // trigger a rebuild that overwrites the "name" tag with "<target>(Implied)". This
                // copy is used to restore the stored name afterwards.
                var originalName = callData.taggedValues?.entry?.Find(o => o.key == "name")?.value;
                //初始化详细约束目标
                if (callData.argument?.Count > 0)
                {
                    var argumentList = callData.argument;
                    var parameterArgumentList = argumentList.FindAll(o => o.xsitype == ArgumentType.Lambda);
                    if (parameterArgumentList?.Count > 0)
                    {
                        // In trees built by SetCallExpressionData, only the name lambda has
                        // exactly one body value; the two generalization lambdas each have two
                        // (Generalization and Part). This Find therefore picks the name lambda.
                        var lamdaParameterArgument = parameterArgumentList.Find(o => o.body.value?.Count == 1);
                        if (lamdaParameterArgument != null)
                        {
                            var bodyValue = lamdaParameterArgument.body.value[0];
                            // The body value's "name" tag holds the target name as it was written
                            // at build time, and serves as the fallback when the expression
                            // carries an Id instead.
                            var taggedValue = bodyValue.taggedValues.entry.Find(o => o.key == "name");
                            //设置检索方向
                            var directionStr = "源到目标";
                            // bodyValue.expression is read here unguarded, so a lambda body
                            // without an expression throws here and the surrounding catch ends
                            // initialisation before the rule name is loaded.
                            switch (bodyValue.expression.direction)
                            {
                                case DirectionType.source:
                                    directionStr = "源到目标";
                                    break;
                                case DirectionType.target:
                                    directionStr = "目标到源";
                                    break;
                                case DirectionType.both:
                                    directionStr = "双向";
                                    break;
                            }
                            // Set before SelectedCriteriaData on purpose. The selection handler
                            // rebuilds the tree and reads SelectedDirectData, so this order makes
                            // the loaded direction survive the rebuild.
                            SelectedDirectData = directionStr;//显示对应检索方向
                            if (bodyValue.expression != null)
                            {
                                var expression = bodyValue.expression;
                                // Prefers metaclass and falls back to stereotype. When the rule
                                // was built, schema items with Origin 0 got metaclass set to their
                                // name, and all others got stereotype set to their Id.
                                string? schemaName = string.IsNullOrEmpty(expression.metaclass) ? expression.stereotype : expression.metaclass;
                                if (string.IsNullOrEmpty(schemaName))
                                {
                                    if (taggedValue != null)
                                    {
                                        schemaName = taggedValue.value.Replace(" ", "");
                                    }
                                }
                                else if (schemaName.IsGuid())
                                {
                                    if (taggedValue != null)
                                    {
                                        schemaName = taggedValue.value.Replace(" ", "");
                                    }
                                }
                                // If the name matches an item in LineSchemaDatas, this assignment
                                // triggers the selection handler, which rebuilds the arguments and
                                // renames the rule.
                                SelectedCriteriaData = schemaName;//显示对应详细约束目标值
                            }
                        }
                    }
                }

                //初始化约束名
                if (callData.taggedValues?.entry?.Count > 0)
                {
                    var mainEntrys = callData.taggedValues?.entry;

                    var taggedValue = mainEntrys.Find(o => o.key == "name");
                    var styleValue = mainEntrys.Find(x => x.key == "color");
                    if (taggedValue != null)
                    {
                        // originalName was read from the same "name" key before any rebuild, so it
                        // restores the stored name over the "(Implied)" name the selection handler
                        // may have just set.
                        OperationName = originalName ?? taggedValue.value;//约束名
                    }
                }
            }
            catch (Exception ex) { WriteLine("InitCriteriaDataByCallExpressionData异常:" + ex.Message); }
        }

        /// <summary>
        /// 初始化样式值
        /// </summary>
        private void InitStyleData()
        {
            // InitData always assigns a non-null object first, so this guard only matters if the
            // method is called some other way.
            if (_ImpliedRelationData == null)
            {
                return;
            }

            if (_ImpliedRelationData.DataStyle == null)//为空时新生成一个默认的
            {
                _ImpliedRelationData.DataStyle = new DataStyleEntity();
            }

            // A fixed solid-line label is shown; the stored DataStyle.LineStyleName is not read
            // here.
            LineStyleName = "实线";
        }


        /// <summary>
        /// async void because ReactiveCommand.Create takes a synchronous action. Exceptions after
        /// the await are not observed by the command.
        /// </summary>
        private async void SetLineStyleData()
        {
            DataStyleEntity lineStyle = new DataStyleEntity();
            if (_ImpliedRelationData != null)
            {
                // The existing style object, not a copy, is handed to the dialog's view model.
                lineStyle = _ImpliedRelationData.DataStyle;
            }

            LineStyleEditViewModel lineVM = new(lineStyle);
            LineStyleEditView lineSWin = new(lineVM);
            // The dialog is owned by the main window under a classic desktop lifetime, and has no
            // owner otherwise.
            var result = await lineSWin.ShowDialog<DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
            // Only an OK result copies values back; any other result leaves LineStyleName and
            // DataStyle unchanged by this method.
            if (result == DialogResult.OK)
            {
                LineStyleName = lineVM.LineStyleName;
                if (_ImpliedRelationData != null)
                {
                    if (_ImpliedRelationData.DataStyle == null)
                    {
                        // Recreates the style if it was cleared since InitData, so the four
                        // assignments below have a target.
                        ImpliedRelationData.DataStyle = new DataStyleEntity();
                    }
                    _ImpliedRelationData.DataStyle.LineColor = lineVM.LineColor;
                    _ImpliedRelationData.DataStyle.LineWidth = lineVM.CurrentLineWidth;
                    _ImpliedRelationData.DataStyle.LineStyleName = lineVM.LineStyleName;
                    _ImpliedRelationData.DataStyle.LineDashStyle = lineVM.LineDashStyle;
                }
            }
        }
        #endregion

        #region 值改变事件

        /// <summary>
        /// Writes the rule name into the top-level "name" tagged value, creating the tag list if
        /// needed.
        /// </summary>
        private void txt_OperName_EditValueChanged(string newValue)
        {
            if (ImpliedRelationData == null)
            {
                return;
            }
            //表达式的值为null时创建
            if (_ImpliedRelationData.taggedValues == null)
            {
                _ImpliedRelationData.taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>()
                };
            }
            // Only the first "name" entry is updated when several exist.
            var taggedValue = _ImpliedRelationData.taggedValues.entry.Find(o => o.key == "name");
            if (taggedValue != null)
            {
                taggedValue.value = newValue;//设置约束名value
            }
            else
            {
                //不存在Name的值时，创建该值，便于取值
                _ImpliedRelationData.taggedValues.entry.Add(new Entry()
                {
                    key = "name",
                    value = newValue
                });
                // A missing name means the tag list was never initialised for display, so an empty
                // "pathIcon" entry is added alongside it. It is added only together with a new
                // "name" entry.
                _ImpliedRelationData.taggedValues.entry.Add(new Entry()
                {
                    key = "pathIcon",
                    value = string.Empty
                });
            }
            if (ImpliedRelationNameChanged != null)
            {
                ImpliedRelationNameChanged(newValue);
            }
        }

        private void combox_Criteria_SelectedIndexChanged(string newValue)
        {

            var selectItem = newValue;
            // A null selection is ignored, as is a name that LineSchemaDatas does not contain. In
            // both cases no rebuild happens and no event fires.
            if (selectItem != null)
            {
                var schemaData = LineSchemaDatas.Find(o => o.Name == selectItem.ToString());//获取选中详细约束目标添加的名字
                if (schemaData != null)
                {
                    // Takes the first customization whose first target is this schema item's Id.
                    var schemaCustomization = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(c => c.CustomizationTarget[0] == schemaData.Id);
                    if (schemaCustomization != null)
                    {
                        _CriteriaData = schemaCustomization.Id;//详细约束目标的值(特殊自定义类型Id/DataType Id),拿前者赋值
                    }
                    // Replaces the expression and arguments. The top-level tags, and so the name,
                    // are still the old ones here.
                    SetCallExpressionData(schemaData.Name);//根据详细约束目标设置约束名Name

                    if (CriteriaSelectedChanged != null)
                    {
                        // Listeners see the rebuilt tree before the rename below.
                        CriteriaSelectedChanged?.Invoke(_ImpliedRelationData);
                    }
                    // Selecting "Block" renames the rule to "Block(Implied)". Through the
                    // OperationName setter this rewrites the "name" tag and raises
                    // ImpliedRelationNameChanged.
                    OperationName = selectItem + "(Implied)";//设置约束名
                }
            }

        }

        #endregion

        #region 构造表达式数据
        /// <summary>
        /// 组装关系表达式
        /// </summary>
        /// <param name="schemaName">详细约束目标的Name值</param>
        private void SetCallExpressionData(string schemaName)
        {
            try
            {
                // All parts are built before anything is assigned, so an exception while building
                // leaves the previous expression and arguments intact.
                var impliedExpression = CreateCallDataExpression();//callExpression对象
                var impliedTopArgument = CreateLookBoolArgumentData(ArgumentType.Look);//param1  THIS
                var impliedTopArgument1 = CreateLookBoolArgumentData(ArgumentType.ValueBool);//param2  False
                var impliedTopLambdaArgument = CreateLambdaArgumentData(CreateArgumentKind.NameDescription, schemaName);//arg->NAME==详细约束目标

                var impliedTopLambdaArgument1 = CreateLambdaArgumentData(CreateArgumentKind.GeneralizationDirection, schemaName);//arg->EType==generalization
                var impliedTopLambdaArgument2 = CreateLambdaArgumentData(CreateArgumentKind.GeneralizationOpposite, schemaName);//arg->general==arg
                _ImpliedRelationData.expression = impliedExpression;//第一层Callxslt
                _ImpliedRelationData.argument = new List<Argument>();
                // Argument order is the THIS look, then the name lambda, the lambda for
                // generalization in the source direction, the lambda for the target direction, and
                // finally the false boolean. The top-level tags and DataStyle are not touched.
                _ImpliedRelationData.argument.AddRange(new List<Argument>() { impliedTopArgument, impliedTopLambdaArgument, impliedTopLambdaArgument1, impliedTopLambdaArgument2, impliedTopArgument1 });
            }
            catch (Exception ex)
            {
                WriteLine(ex.Message);
                WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// 构造当前约束表达式中左侧的操作符
        /// </summary>
        /// <param name="lookOrbool"></param>
        /// <returns></returns>
        private Argument CreateLookBoolArgumentData(ArgumentType lookOrbool)
        {
            Argument impliedLookArgument = new Argument();
            impliedLookArgument.xsitype = lookOrbool;
            impliedLookArgument.xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance";
            if (lookOrbool == ArgumentType.Look)//官方默认的都加上
            {
                impliedLookArgument.symbol = "THIS";
            }
            if (lookOrbool == ArgumentType.ValueBool)
            {
                impliedLookArgument.value = false;
            }
            return impliedLookArgument;
        }

        /// <summary>
        /// 构造中间的lambda表达式
        /// </summary>
        /// <param name="argumentKind"></param>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        private Argument CreateLambdaArgumentData(CreateArgumentKind argumentKind, string schemaName)
        {
            Argument impliedCallXsltArgument = new Argument();
            impliedCallXsltArgument.xsitype = ArgumentType.Lambda;
            impliedCallXsltArgument.xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance";
            impliedCallXsltArgument.parameter = CreateParameterData("arg");
            impliedCallXsltArgument.body = new unionExpressionSpecification()
            {
                xsitype = "unionExpressionSpecification",
                ordered = true,
                unique = true,
                taggedValues = new TaggedValues()
                {
                    entry = new List<Entry>() {
                                    new Entry()
                                    {
                                        key = "SIMPLE_UNION",
                                        value = "true",
                                    }
                                }
                },
                value = new List<callExpressionSpecification>()
            };//body
            switch (argumentKind)
            {

                case CreateArgumentKind.NameDescription:
                    var bodyExpressionName = new callExpressionSpecification()
                    {
                        xsitype = "callExpressionSpecification",
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        taggedValues = new TaggedValues()
                        {
                            entry = new List<Entry>() { }
                        },
                        argument = new List<Argument>()
                        {
                            new Argument()
                            {
                                xsitype = ArgumentType.Look,
                                symbol="arg"
                            }
                        }
                    };
                    bodyExpressionName.taggedValues.entry.Add(new Entry() { key = "name", value = schemaName });

                    // Takes the first schema item with this name. If none exists, the body value
                    // carries only its "name" tag and no expression.
                    var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(x => x.Name == schemaName);//查找表达式内容需要的名字对应的schema的id
                    if (schemaData != null)
                    {
                        var expressionName = new Expression_
                        {
                            includeCustomTypes = false,
                            includeSubtypes = true,
                        };
                        // An unrecognised or null label maps to source, so the default direction
                        // is source-to-target.
                        expressionName.direction = GetDirectionByValue(SelectedDirectData);
                        var idName = schemaData;
                        if (idName != null)
                        {
                            // Origin 0 is written as an explicit metaclass setting by name; any
                            // other origin is written as a binding whose stereotype holds the
                            // schema Id. InitCriteriaDataByCallExpressionData reverses this.
                            if (idName.Origin == 0)
                            {
                                expressionName.xsitype = ExpressionType.explicit_setting;
                                expressionName.metaclass = schemaName;
                            }
                            else
                            {
                                expressionName.xsitype = ExpressionType.binding;
                                expressionName.stereotype = schemaData.Id;//要写的内容
                            }

                        }
                        bodyExpressionName.expression = expressionName;
                    }
                    impliedCallXsltArgument.body.value.Add(bodyExpressionName);
                    break;

                // Adds two body values, Generalization and the StructuredClassifier "part"
                // property, both in the source direction. Two values keep this lambda from being
                // mistaken for the name lambda on load.
                case CreateArgumentKind.GeneralizationDirection:
                    var bodyExpressionEtype = new callExpressionSpecification()
                    {
                        xsitype = "callExpressionSpecification",
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        taggedValues = new TaggedValues()
                        {
                            entry = new List<Entry>() { }
                        },
                        argument = new List<Argument>()
                        {
                            new Argument()
                            {
                                xsitype = ArgumentType.Look,
                                symbol="arg"
                            }
                        }
                    };
                    bodyExpressionEtype.taggedValues.entry.Add(new Entry() { key = "name", value = "Generalization" });
                    var expressionEtype = new Expression_
                    {
                        xsitype = ExpressionType.explicit_setting,
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        metaclass = "Generalization",
                        direction = DirectionType.source
                    };
                    bodyExpressionEtype.expression = expressionEtype;

                    impliedCallXsltArgument.body.value.Add(bodyExpressionEtype);

                    var bodyExpressionPart = new callExpressionSpecification()
                    {
                        xsitype = "callExpressionSpecification",
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        taggedValues = new TaggedValues()
                        {
                            entry = new List<Entry>() { }
                        },
                        argument = new List<Argument>()
                        {
                            new Argument()
                            {
                                xsitype = ArgumentType.Look,
                                symbol="arg"
                            }
                        }
                    };
                    bodyExpressionPart.taggedValues.entry.Add(new Entry() { key = "name", value = "Part" });
                    var expressionPart = new Expression_
                    {
                        xsitype = ExpressionType.property,
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        direction = DirectionType.source,
                        property = new Property_()
                        {
                            xsitype = PropertyType.element,
                            metaclass = "StructuredClassifier",
                            property = "part"
                        }
                    };
                    bodyExpressionPart.expression = expressionPart;

                    impliedCallXsltArgument.body.value.Add(bodyExpressionPart);
                    break;
                // Same two body values as the source-direction case, but both use the target
                // direction.
                case CreateArgumentKind.GeneralizationOpposite:
                    var bodyExpressionEtype1 = new callExpressionSpecification()
                    {
                        xsitype = "callExpressionSpecification",
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        taggedValues = new TaggedValues()
                        {
                            entry = new List<Entry>() { }
                        },
                        argument = new List<Argument>()
                        {
                            new Argument()
                            {
                                xsitype = ArgumentType.Look,
                                symbol="arg"
                            }
                        }
                    };
                    bodyExpressionEtype1.taggedValues.entry.Add(new Entry() { key = "name", value = "Generalization" });
                    var expressionEtype1 = new Expression_
                    {
                        xsitype = ExpressionType.explicit_setting,
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        metaclass = "Generalization",
                        direction = DirectionType.target
                    };
                    bodyExpressionEtype1.expression = expressionEtype1;

                    impliedCallXsltArgument.body.value.Add(bodyExpressionEtype1);

                    var bodyExpressionPart1 = new callExpressionSpecification()
                    {
                        xsitype = "callExpressionSpecification",
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        taggedValues = new TaggedValues()
                        {
                            entry = new List<Entry>() { }
                        },
                        argument = new List<Argument>()
                        {
                            new Argument()
                            {
                                xsitype = ArgumentType.Look,
                                symbol="arg"
                            }
                        }
                    };
                    bodyExpressionPart1.taggedValues.entry.Add(new Entry() { key = "name", value = "Part" });
                    var expressionPart1 = new Expression_
                    {
                        xsitype = ExpressionType.property,
                        includeCustomTypes = false,
                        includeSubtypes = true,
                        direction = DirectionType.target,
                        property = new Property_()
                        {
                            xsitype = PropertyType.element,
                            metaclass = "StructuredClassifier",
                            property = "part"
                        }
                    };
                    bodyExpressionPart1.expression = expressionPart1;

                    impliedCallXsltArgument.body.value.Add(bodyExpressionPart1);
                    break;
            }
            return impliedCallXsltArgument;
        }

        /// <summary>
        /// 创建对应的表达式(callxslt1)
        /// </summary>
        /// <returns></returns>
        private Expression_ CreateCallDataExpression()
        {
            // The top-level call expression refers to a fixed element Id and carries no arguments
            // of its own; SetCallExpressionData attaches those separately.
            return new Expression_()
            {
                xsitype = ExpressionType.call,
                xmlnsxsi = "http://www.w3.org/2001/XMLSchema-instance",
                element = new Element_()
                {
                    xsitype = "elementExpressionSpecification",
                    element = "_18_4beta_936029d_1455261988908_585055_4182"//关系基类Id
                },
            };
        }

        /// <summary>
        /// 构造父表达式中的参数值(paramName1)
        /// </summary>
        /// <param name="parmName"></param>
        /// <returns></returns>
        private Parameter_ CreateParameterData(string parmName)
        {
            // The flags are strings "false", not booleans, as the Parameter_ type takes them.
            return new Parameter_
            {
                name = parmName,//arg
                type = "java.lang.Object",
                ordered = "false",
                unique = "false",
                multiple = "false",
            };
        }
        /// <summary>
        /// 根据显示名获取枚举值(检索方向)
        /// </summary>
        /// <param name="directionName"></param>
        /// <returns></returns>
        private DirectionType GetDirectionByValue(string directionName)
        {
            // Inverse of the switch in InitCriteriaDataByCallExpressionData. For example the
            // both-directions label gives DirectionType.both, and anything unmatched stays source.
            var directionValue = DirectionType.source;
            switch (directionName)
            {
                case "源到目标":
                    directionValue = DirectionType.source;
                    break;
                case "目标到源":
                    directionValue = DirectionType.target;
                    break;
                case "双向":
                    directionValue = DirectionType.both;
                    break;
            }
            return directionValue;
        }
        #endregion
    }
}
