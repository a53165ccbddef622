/*
 * Holds four GUID-form id strings for UML state machine, protocol state machine, activity and
 * sequence diagrams. As consts, the values are compiled into their callers.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class UMLDiagramingConst
    {
        #region UML-元素Id

        public const string ProtocolStateMachineDiagram = "5a6459cb-07a7-4172-8180-b76e32976d2c";
        public const string StateMachineDiagram = "b6a0d1aa-b727-432d-8621-3da17f0a5c8d";
        public const string ActivityDiagram = "40bd1234-59b7-4501-a08e-efa66ba3d16b";
        public const string SequenceDiagram = "539fcac6-4a6d-4a3d-aa99-22ef0d0a0e52";

        #endregion
    }
}
