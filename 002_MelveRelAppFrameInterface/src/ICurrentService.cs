/*
 * Holds the modes the application is currently working in: schema, perspective, customization,
 * diagram, validation, order and project. Each is readable as a property and replaced through its
 * matching Change method.
 */
using MelveRel.AppFrame.Interface.IDAL;

namespace MelveRel.AppFrame.Interface
{
    public interface ICurrentService
    {
        SchemaModelItem SchemaMode { get; }
        PerspectiveMode PerspectiveMode { get; }
        CustomizationMode CustomizationMode { get; }
        DiagramMode DiagramMode { get; }
        ValidationMode ValidationMode { get; }
        OrderMode OrderMode { get; }
        ProjectInstance ProjectMode { get; }

        /// <summary>
        /// Every Change method except ChangeOrder defaults its argument to null, so it may be
        /// called with no mode; ChangeOrder must always be given one.
        /// </summary>
        void ChangeSchema(SchemaModelItem mode = null);
        void ChangePerspective(PerspectiveMode mode = null);
        void ChangeCustomization(CustomizationMode mode = null);
        void ChangeDiagram(DiagramMode mode = null);
        void ChangeValidationMode(ValidationMode mode = null);
        void ChangeProject(ProjectInstance mode = null);
        void ChangeOrder(OrderMode mode);
    }
}
