/*
 * Backs the edit-compartments window, where elements are shown or hidden per compartment. It holds
 * sixteen UCCompartmentsModel instances, one for each compartment kind such as properties, ports,
 * receptions, operations, constraints, slots and tagged values. Each instance is exposed through a
 * notifying property so a view can bind one compartment control to each. The title is built in a
 * property initializer, so its Bitmap is loaded during construction from a path relative to the
 * process working directory; if that file cannot be opened, the Bitmap constructor throws and no
 * view model is created. The constructor creates every compartment model and wires CancelCommand
 * to close the window.
 */
using ReactiveUI;
using System.Reactive;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Avalonia.Media.Imaging;


namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class EditCompartmentsViewModel : SysWindow
    {
        #region 属性
        /// <summary>
        /// The setter allows the command to be replaced. The one created in the constructor runs
        /// Cancel synchronously when executed.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }

        /// <summary>
        /// 顶部
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "编辑区段",
            Description = "在选择的区段中显示或隐藏元素。",
            Image = new Bitmap(@"Images/Assets/L_编辑区段Title.png")
        };

        /// <summary>
        /// Each field and property pair below follows one pattern: the setter raises
        /// PropertyChanged only when a different instance is assigned, so the view can rebind that
        /// compartment.
        /// </summary>
        private UCCompartmentsModel ucCompartmentsPropertyModel;
        public UCCompartmentsModel UcCompartmentsPropertyModel { get => ucCompartmentsPropertyModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsPropertyModel, value); } }

        private UCCompartmentsModel ucCompartmentsPortModel;
        public UCCompartmentsModel UcCompartmentsPortModel { get => ucCompartmentsPortModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsPortModel, value); } }

        private UCCompartmentsModel ucCompartmentsReceptionModel;
        public UCCompartmentsModel UcCompartmentsReceptionModel { get => ucCompartmentsReceptionModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsReceptionModel, value); } }

        private UCCompartmentsModel ucCompartmentsOperationModel;
        public UCCompartmentsModel UcCompartmentsOperationModel { get => ucCompartmentsOperationModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsOperationModel, value); } }

        private UCCompartmentsModel ucCompartmentConstraintModel;
        public UCCompartmentsModel UcCompartmentConstraintModel { get => ucCompartmentConstraintModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentConstraintModel, value); } }

        private UCCompartmentsModel ucCompartmentsMeasurementModel;
        public UCCompartmentsModel UcCompartmentsMeasurementModel { get => ucCompartmentsMeasurementModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsMeasurementModel, value); } }

        private UCCompartmentsModel ucCompartmentsFullModel;
        public UCCompartmentsModel UcCompartmentsFullModel { get => ucCompartmentsFullModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsFullModel, value); } }

        private UCCompartmentsModel ucCompartmentsProxyModel;
        public UCCompartmentsModel UcCompartmentsProxyModel { get => ucCompartmentsProxyModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsProxyModel, value); } }

        private UCCompartmentsModel ucCompartmentsPartModel;
        public UCCompartmentsModel UcCompartmentsPartModel { get => ucCompartmentsPartModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsPartModel, value); } }

        private UCCompartmentsModel ucCompartmentsRefModel;
        public UCCompartmentsModel UcCompartmentsRefModel { get => ucCompartmentsRefModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsRefModel, value); } }

        private UCCompartmentsModel ucCompartmentsFlowModel;
        public UCCompartmentsModel UcCompartmentsFlowModel { get => ucCompartmentsFlowModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsFlowModel, value); } }

        private UCCompartmentsModel ucCompartmentsValueModel;
        public UCCompartmentsModel UcCompartmentsValueModel { get => ucCompartmentsValueModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsValueModel, value); } }

        private UCCompartmentsModel ucCompartmentsConstraintProModel;
        public UCCompartmentsModel UcCompartmentsConstraintProModel { get => ucCompartmentsConstraintProModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsConstraintProModel, value); } }

        private UCCompartmentsModel ucCompartmentsConsParamModel;
        public UCCompartmentsModel UcCompartmentsConsParamModel { get => ucCompartmentsConsParamModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsConsParamModel, value); } }

        private UCCompartmentsModel ucCompartmentsSlotModel;
        public UCCompartmentsModel UcCompartmentsSlotModel { get => ucCompartmentsSlotModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsSlotModel, value); } }

        private UCCompartmentsModel ucCompartmentsTaggedValueModel;
        public UCCompartmentsModel UcCompartmentsTaggedValueModel { get => ucCompartmentsTaggedValueModel; set { this.RaiseAndSetIfChanged(ref ucCompartmentsTaggedValueModel, value); } }

        #endregion
        #region 构造方法
        public EditCompartmentsViewModel()
        {
            CancelCommand = ReactiveCommand.Create(() =>
            {
                Cancel();
            });

            // These fields are assigned directly, without the notifying setters, because this runs
            // before any binding can observe the object. All sixteen start as newly constructed
            // instances.
            ucCompartmentConstraintModel = new UCCompartmentsModel();
            ucCompartmentsConsParamModel = new UCCompartmentsModel();
            ucCompartmentsConstraintProModel = new UCCompartmentsModel();
            ucCompartmentsFlowModel = new UCCompartmentsModel();
            ucCompartmentsFullModel = new UCCompartmentsModel();
            ucCompartmentsMeasurementModel = new UCCompartmentsModel();
            ucCompartmentsOperationModel = new UCCompartmentsModel();
            ucCompartmentsPartModel = new UCCompartmentsModel();
            ucCompartmentsPortModel = new UCCompartmentsModel();
            ucCompartmentsPropertyModel = new UCCompartmentsModel();
            ucCompartmentsProxyModel = new UCCompartmentsModel();
            ucCompartmentsReceptionModel = new UCCompartmentsModel();
            ucCompartmentsRefModel = new UCCompartmentsModel();
            ucCompartmentsSlotModel = new UCCompartmentsModel();
            ucCompartmentsTaggedValueModel = new UCCompartmentsModel();
            ucCompartmentsValueModel = new UCCompartmentsModel();
        }
        #endregion
        /// <summary>
        /// Passes false to the inherited CloseWindow; the cancel path never passes true.
        /// </summary>
        private void Cancel()
        {
            CloseWindow(false);
        }
    }
}
