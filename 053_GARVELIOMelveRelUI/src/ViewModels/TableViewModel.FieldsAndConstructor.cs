/*
 * Holds the table view model's lookup tables, pending-edit lists, display flags and fixed ID
 * lists, and binds its shortcut commands to instance methods. The dictionaries and the add,
 * remove, move and column lists start empty, and nothing here fills them. The ID lists and the
 * schema ID list are rebuilt for every new instance when its field initializers run. The
 * constructor only creates the ReactiveCommand objects, so no command body runs until the view
 * executes one. Only RangeCommand carries a can-execute condition.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 数据集视图模型
    /// </summary>
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        //元素类型名字和ID
        private Dictionary<string, string> ElementTypeDic = new Dictionary<string, string>();
        //分类名字和ID
        private Dictionary<string, string> ClassifierDic = new Dictionary<string, string>();
        //范围名字和ID
        private Dictionary<string, string> RangeDic = new Dictionary<string, string>();
        //需要删除的数据
        private List<string> removeItems = new List<string>();
        //需要新增的数据
        private List<string> addItems = new List<string>();
        //移动的数据
        private List<string> sortItems = new List<string>();
        /// <summary>
        /// Starts empty. Unlike the dictionaries above, a List keeps insertion order and can hold
        /// the same DataItem more than once.
        /// </summary>
        private List<DataItem> ListDataItemByClassifier = new List<DataItem>();
        //当前过程组下的全部阶段
        public List<string> SelectActualPhases = new List<string>();
        // 列名
        private List<string> colums = new List<string>();
        /// <summary>
        /// Kept separate from colums, so one column name can sit in both lists. Both start empty
        /// and neither is filled during construction.
        /// </summary>
        private List<string> hideCols = new List<string>();

        #region 变量
        /// <summary>
        /// Initial text for the element type label, trailing colon included. It is a plain string
        /// field, so it keeps this value until something assigns a new one.
        /// </summary>
        private string _ElementTypeName = "元素类型:";
        /// <summary>
        /// Initial text for the range label. Like the element type text, it ends with a colon and
        /// stays as written until reassigned.
        /// </summary>
        private string _RangeName = "范围:";
        /// <summary>
        /// Starts true, as do the menu and set-area flags below, so all three begin in the visible
        /// or shown state on every new instance.
        /// </summary>
        private bool _isVisibleHead = true;
        /// <summary>
        /// Unlike its neighbours, this is a public field rather than a private one. Assigning a
        /// plain field raises no property-change notification, so a bound view won't see a change
        /// unless a notification is raised separately.
        /// </summary>
        public bool IsPresentationVisibleHead = true;
        /// <summary>
        /// Starts true, matching the head flag, so a fresh instance begins with the menu flag set.
        /// </summary>
        private bool _IsVisibleMenu = true;
        /// <summary>
        /// Starts true, and the DisplaySetArea and HideSetArea commands below are bound next to it.
        /// </summary>
        private bool _isShowSet = true;
        //统一项目集
        private List<string> DefaultOwnerSetDataList = new List<string> { "1ed87876-80a0-4231-ab98-ad91b214e81d", "7c389a57-d3aa-4ff7-aedf-af3cb4a96a91", "a4450175-b2d5-44b7-99a4-5c811342fe43", "4d792ca9-2edb-437f-8cbf-baa687419346", "ff3026b9-6e2d-4dbf-b231-2bd888cc6bb1", "3a065137-e45f-4485-b4f9-5d2546b7edfe", "92d5534b-e453-41f0-9d3d-4b1b661580bf", "3965f553-c0e5-4bdc-a659-8cdb97a4f4b5", "360b7337-9f4b-4147-9add-b7ddd49e20d2", "afb65964-aede-fe33-cd50-25e7b9303264", "827c8784-5610-4004-a984-a08fe4708b25", "bfa092f2-2f0d-48de-8a70-9ffb3815dd7f", "87e45725-c918-421b-85f3-923c9ff00184", "19df7057-b092-f0ca-1d7a-386248cfa993", "3cd87663-214d-4c41-9b00-e38490705d96", "c55ed66e-95b6-4acc-a0fd-eef85af1a4e4", "3c219b4f-99cf-4486-b34d-23ee06ee7ae0", "39ecd321-2d0f-4179-b5fa-cb9bf6decc43", "176acd3f-e6c8-4582-943c-8571e02afa6b", "e76602ab-2b7b-f70f-ccb5-8d32ca5543ae", "e4d260f6-9066-4a1f-96fa-f2a57b2b39cf", "eb1605be-eb8a-6cc7-e6f0-c2fedb2f1468", "6ae447ad-00f9-4b14-8861-396ca97b9a1e", "ab8d5314-488a-4f5e-8795-e19376ef0386", "3c9561cb-4639-4c70-8f9e-6f2a5851eea8", "491fa08d-4f84-410c-a35e-b0c035b85f12", "681cb4cb-cef6-4ea3-9ea4-4ea27ffc898e", "fb336b91-d52e-4cd1-b129-60713f0820d6" };
        //相同的类型集
        private List<string> SameAsSchemaIds = new List<string> { "Concern".ToSchemaId(),"View".ToSchemaId(),"Viewpoint".ToSchemaId(),"EnterpriseGoal".ToSchemaId(),"Challenge".ToSchemaId(),"Capability".ToSchemaId(),"EnterpriseObjective".ToSchemaId(),"Driver".ToSchemaId(),"EnterpriseVision".ToSchemaId(),"StrategicPhase".ToSchemaId(),"Opportunity".ToSchemaId(),"StrategicInformation".ToSchemaId(),"Effect".ToSchemaId(),"ValueItem".ToSchemaId(),"StrategicConstraint".ToSchemaId(),"ActualEnterprisePhase".ToSchemaId(),"ActualOutcome".ToSchemaId(),"ActualEffect".ToSchemaId(),"ValueStream".ToSchemaId(),"WholeLifeEnterprise".ToSchemaId(),"ActualEnduringTask".ToSchemaId(),"EnterpriseMission".ToSchemaId(),"VisionStatement".ToSchemaId(),"Protocol".ToSchemaId(),"ProtocolStack".ToSchemaId(),"Standard".ToSchemaId(),"Service".ToSchemaId(),"ServiceInterface".ToSchemaId(),"ServiceArchitecture".ToSchemaId(),"ServiceSignal".ToSchemaId(),"ServicePolicy".ToSchemaId(),"ServiceContract".ToSchemaId(),"ServiceFunction".ToSchemaId(),"SecurityEnclave".ToSchemaId(),"SecurityRisk".ToSchemaId(),"Risk".ToSchemaId(),"SecurityControlFamily".ToSchemaId(),"SecurityControl".ToSchemaId(),"ResourceMitigation".ToSchemaId(),"SecurityConstraint".ToSchemaId(),"ActualRisk".ToSchemaId(),"SecurityProcess".ToSchemaId(),"CapabilityConfiguration".ToSchemaId(),"Technology".ToSchemaId(),"ResourceInformation".ToSchemaId(),"ResourceServiceInterface".ToSchemaId(),"WholeLifeConfiguration".ToSchemaId(),"ResourceInterface".ToSchemaId(),"System".ToSchemaId(),"ResourceService".ToSchemaId(),"Software".ToSchemaId(),"NaturalResource".ToSchemaId(),"ResourceSignal".ToSchemaId(),"ResourceArchitecture".ToSchemaId(),"ResourceConstraint".ToSchemaId(),"Function".ToSchemaId(),"ProjectMilestone".ToSchemaId(),"StatusIndicators".ToSchemaId(),"ActualProject".ToSchemaId(),"ActualProjectMilestone".ToSchemaId(),"ProjectActivity".ToSchemaId(),"Person".ToSchemaId(),"Post".ToSchemaId(),"Competence".ToSchemaId(),"Organization".ToSchemaId(),"Responsibility".ToSchemaId(),"Condition".ToSchemaId(),"Location".ToSchemaId(),"Environment".ToSchemaId(),"GeoPoliticalExtentType".ToSchemaId(),"MeasurementSet".ToSchemaId(),"ActualCondition".ToSchemaId(),"ActualLocation".ToSchemaId(),"ActualMeasurementSet".ToSchemaId(),"ActualPropertySet".ToSchemaId(),"ActualEnvironment".ToSchemaId(),"OperationalPerformer".ToSchemaId(),"OperationalInterface".ToSchemaId(),"OperationalInformation".ToSchemaId(),"OperationalArchitecture".ToSchemaId(),"HighLevelOperationalConcept".ToSchemaId(),"KnownResource".ToSchemaId(),"OperationalSignal".ToSchemaId(),"OperationalConstraint".ToSchemaId(),"OperationalActivity".ToSchemaId(),"StandardOperationalActivity".ToSchemaId(),"InformationModel".ToSchemaId(),"Information".ToSchemaId(),"ArchitectureMetadata".ToSchemaId(),"Metadata".ToSchemaId(),"FieldedCapability".ToSchemaId(),"ActualOrganization".ToSchemaId(),"RequiredServiceLevel".ToSchemaId(),"ActualPerson".ToSchemaId(),"ActualResource".ToSchemaId(),"ActualPost".ToSchemaId(),"ActualResponsibility".ToSchemaId(),"ProvidedServiceLevel".ToSchemaId(),"ActualService".ToSchemaId(),"ISO8601DateTime".ToSchemaId() };
        /// <summary>
        /// Fixed list of ID strings built anew for each instance. Any Contains check against a List
        /// is a linear scan over all its entries.
        /// </summary>
        private List<string> ActualMeasureTableIds = new List<string> { "07c44393-e3e7-4495-8d0a-4b18f0cdd620", "31d545ff-0d9c-4e97-8601-8a1dbc80d36c", "5bf62acd-b475-42e6-a2ce-0b69438c8c68", "7684a7ee-602d-d044-a220-1fdf11d91119", "fc9430f7-b9d8-4ad0-be14-c41c1ab209a0", "0ea6b673-02e9-4fe9-a9b5-7311db735ab1", "31da6897-719b-c7c0-bcee-2be2871ccabb", "9d99635d-65fb-4e7d-b2fc-4a3c50b6d35d", "48a31def-43a0-43c6-a27b-00fbde6fb1a1", "db20c80b-93aa-414f-bf41-d9db3a99a40d", "e664f7b1-3e11-4ce6-9698-63d4205d910e", "f7f17bd6-0a50-49a2-a956-554304eaae15", "b4c2fbc4-a8f0-4c68-9091-295bbf524113", "36ffc6d0-b969-4e4e-852f-e89805370cb3", "1b545230-8529-4659-aaea-6adbf1fb196e", "8234e98e-2c73-46a5-be1d-e5a61b062dd9", "14c62b26-3553-4f07-87de-16137a9bbec5", "9117d797-a88a-c3df-9a45-2940f6839260", "33a09f2d-f7e8-48cf-af4a-ce7754c23857", "e27cb57b-a227-4154-830a-93ed4f9faeb2", "ca062278-43f3-244d-ff3f-e870f98bbc37", "16edcd24-8cb9-4908-8e7b-d514b20a09be", "a6bea837-9925-4fd5-83ce-ba98e72c09ea", "e352ef85-b6f6-4797-825e-eee1e26295d1", "fbf63d79-db24-42cc-8666-40e683b13896", "b5d11f62-25e7-444d-a1fa-ea157b073b3f", "0e412347-8bb8-4b44-b80e-945facf61b8d" };

        /// <summary>
        /// Holds the same kind of ID strings as DefaultOwnerSetDataList, and entries such as
        /// 3c9561cb-… and a4450175-… appear in both lists in different positions. Order within
        /// these lists has no effect on a membership check.
        /// </summary>
        private List<string> TypicalMeasureTableIds = new List<string> { "3c9561cb-4639-4c70-8f9e-6f2a5851eea8", "a4450175-b2d5-44b7-99a4-5c811342fe43", "176acd3f-e6c8-4582-943c-8571e02afa6b", "e76602ab-2b7b-f70f-ccb5-8d32ca5543ae", "ff3026b9-6e2d-4dbf-b231-2bd888cc6bb1", "360b7337-9f4b-4147-9add-b7ddd49e20d2", "afb65964-aede-fe33-cd50-25e7b9303264", "827c8784-5610-4004-a984-a08fe4708b25", "bfa092f2-2f0d-48de-8a70-9ffb3815dd7f", "3c219b4f-99cf-4486-b34d-23ee06ee7ae0", "681cb4cb-cef6-4ea3-9ea4-4ea27ffc898e", "92d5534b-e453-41f0-9d3d-4b1b661580bf", "6ae447ad-00f9-4b14-8861-396ca97b9a1e", "1ed87876-80a0-4231-ab98-ad91b214e81d", "491fa08d-4f84-410c-a35e-b0c035b85f12", "4d792ca9-2edb-437f-8cbf-baa687419346", "e4d260f6-9066-4a1f-96fa-f2a57b2b39cf", "eb1605be-eb8a-6cc7-e6f0-c2fedb2f1468", "3a065137-e45f-4485-b4f9-5d2546b7edfe", "87e45725-c918-421b-85f3-923c9ff00184", "19df7057-b092-f0ca-1d7a-386248cfa993", "3cd87663-214d-4c41-9b00-e38490705d96", "c55ed66e-95b6-4acc-a0fd-eef85af1a4e4", "39ecd321-2d0f-4179-b5fa-cb9bf6decc43", "fb336b91-d52e-4cd1-b129-60713f0820d6", "3965f553-c0e5-4bdc-a659-8cdb97a4f4b5", "ab8d5314-488a-4f5e-8795-e19376ef0386", "7c389a57-d3aa-4ff7-aedf-af3cb4a96a91" };
        //无需选择列的表
        private List<string> WithoutSelectColumnTableIds = new List<string> { "08d914e5-1bd4-4fe7-8849-bbdd91c6b700", "445bb3cd-9363-4c71-b01c-fe7467baebb5", "c39bd91e-e5af-48bf-808a-56ed528ede6e" };

        /// <summary>
        /// Its last two IDs, 9a77043a-… and 33bdf8c5-…, also appear in NoAddOperateTables. A single
        /// table ID can therefore match more than one of these lists at the same time.
        /// </summary>
        private List<string> RoleBaseConnectivityTableIds = new List<string> { "ad058222-ef1f-4377-9bd2-0324117fa3cd", "6a355bfb-5c3b-416c-a0e9-04e4fa771802", "bb472126-6148-ad5e-d545-19b5e5d77ab7", "63acafd8-2202-4d2b-a628-69c715d324b2", "50e42604-a73c-4e4d-a192-ee69452e42da", "b7892a7d-a18c-35d8-6659-8af422c38585", "46975c65-7f52-4efc-9ab9-99b065551240", "5a897897-0691-4efc-bea7-92d9dde217db", "4f2a7b91-8ca8-c46b-c24d-1b62aec6c237", "ccdf1ec6-7561-46c9-ad9c-be0fca126e1d", "289bd302-f71e-438e-bce3-992ed15aa937", "4ab485eb-62b7-4132-afdb-e70d66660409" ,"9a77043a-1e14-4435-80c5-e829dfc4c136", "33bdf8c5-fe12-4352-8082-0c1f7f6b719f"};
        //无添加操作的表
        private List<string> NoAddOperateTables = new List<string> { "08d914e5-1bd4-4fe7-8849-bbdd91c6b700", "49fc7e35-5c88-498e-9617-91e038c1e644", "6a287abd-89cb-0ff0-2900-d9482418ffdd", "ffd70590-a0ec-4dc1-909c-5345ba72a9e8", "9a77043a-1e14-4435-80c5-e829dfc4c136", "33bdf8c5-fe12-4352-8082-0c1f7f6b719f" };
        /// <summary>
        /// Its only entry, 08d914e5-…, is also the first entry of WithoutSelectColumnTableIds and
        /// of NoAddOperateTables.
        /// </summary>
        private List<string> GeneralInstanceTableIds = new List<string> { "08d914e5-1bd4-4fe7-8849-bbdd91c6b700" };
        #endregion

        #region 构造函数
        /// <summary>
        /// By the time this body runs, all the field initializers above have already run,
        /// SameAsSchemaIds included. The body only creates the commands.
        /// </summary>
        public TableViewModel()
        {
            #region 快捷键执行的命令
            //快捷键对应的方法
            ElementTypeCommand = ReactiveCommand.Create(SelectElementType);
            // The can-execute stream negates IsReadOnly, so the command is disabled while
            // IsReadOnly is true. WhenAnyValue emits the current value as soon as it is
            // subscribed, so the starting state follows IsReadOnly at that moment rather than
            // waiting for the first change.
            RangeCommand = ReactiveCommand.Create(SelectRange, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            // Without a can-execute argument, this command and the other commands below stay
            // executable whatever state the view model is in.
            RefreshCommand = ReactiveCommand.Create(ReLoadTableDataAsync);
            // Together with DisplaySetCommand, gives one command per direction instead of a single
            // toggle, so each command always drives toward a fixed state.
            HideSetCommand = ReactiveCommand.Create(HideSetArea);
            // Counterpart of HideSetCommand.
            DisplaySetCommand = ReactiveCommand.Create(DisplaySetArea);
            // Created with no guard, so an export can be requested at any time, including when
            // IsReadOnly is true.
            ExportDataCommand = ReactiveCommand.Create(ExportTableData);//导出数据
            // A lambda is used because MoveData takes a bool argument and the method can't be
            // passed directly as a parameterless action.
            UpDataCommand = ReactiveCommand.Create(() =>
            {
                // true is the argument that the Up command passes.
                MoveData(true);
            });
            // Mirrors UpDataCommand. The only difference is the bool passed to MoveData.
            DownDataCommand = ReactiveCommand.Create(() =>
            {
                // false is the argument that the Down command passes, so MoveData's flag is the
                // only thing that separates the two move commands.
                MoveData(false);
            });
            // Binds the back command to a click-handler-style method. This command has no
            // can-execute guard either.
            DoBackCommand = ReactiveCommand.Create(btnDoBack_ItemClick);
            // Counterpart of DoBackCommand, bound to the forward handler.
            DoForwardCommand = ReactiveCommand.Create(btnDoForward_ItemClick);
            // Bound to OnFixTreePosition, with no guard.
            FixDataCommand = ReactiveCommand.Create(OnFixTreePosition);
            // Unlike RangeCommand, this delete command isn't gated on IsReadOnly.
            DeleteDataCommand = ReactiveCommand.Create(DeleteData);//删除数据
            // Kept as a separate command from DeleteDataCommand, with RemoveData as its own
            // handler.
            RemoveFromViewCommand = ReactiveCommand.Create(RemoveData);//从视图上移除
            // Like the delete and remove commands, this add command isn't gated on IsReadOnly or
            // on NoAddOperateTables.
            AddDataCommand = ReactiveCommand.Create(AddData);//新增数据
            #endregion
        }
        #endregion
    }
}
