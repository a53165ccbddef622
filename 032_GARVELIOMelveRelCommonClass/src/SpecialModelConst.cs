/*
 * Maps UML fragment operators, message kinds, and state and pseudostate kinds to fixed name
 * strings. Unlike the diagram classes, the values are readable words rather than GUID ids. Most
 * values repeat the member name exactly, but Parallel and Internal are stored in lowercase. A
 * comparison with == is ordinal and case-sensitive, so any text matched against these must use the
 * same letter case. As consts, the values are copied into callers at compile time.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class SpecialModelConst
    {
        #region 特定框符号

        public const string Alternatives = "Alternatives";
        public const string Loop = "Loop";
        public const string Option = "Option";
        /// <summary>
        /// The value is lowercase "parallel", not "Parallel". A case-sensitive match against
        /// "Parallel" will not equal this constant.
        /// </summary>
        public const string Parallel = "parallel";
        public const string Break = "Break";
        public const string Negative = "Negative";
        public const string CriticalRegion = "CriticalRegion";
        public const string Consider = "Consider";
        public const string Ignore = "Ignore";
        public const string WeakSequencing = "WeakSequencing";
        public const string StrictSequencing = "StrictSequencing";
        public const string Assertion = "Assertion";

        #endregion

        #region UML-消息

        /// <summary>
        /// Message is the generic entry; the constants after it name specific message kinds, each
        /// with its own string.
        /// </summary>
        public const string Message = "Message";
        public const string CallMessage = "CallMessage";
        public const string SendMessage = "SendMessage";
        public const string MessageToSelf = "MessageToSelf";
        public const string RecursiveMessage = "RecursiveMessage";
        public const string SynchCall = "SynchCall";
        public const string AsynchCall = "AsynchCall";
        public const string AsynchSignal = "AsynchSignal";
        public const string ReplyMessage = "ReplyMessage";
        public const string CreateMessage = "CreateMessage";
        public const string DeleteMessage = "DeleteMessage";
        public const string DiagonalMessage = "DiagonalMessage";
        public const string LostMessage = "LostMessage";
        public const string FoundMessage = "FoundMessage";
        public const string UnknownMessage = "UnknownMessage";

        #endregion

        #region 伪状态

        /// <summary>
        /// State and its four subkinds are listed first, and Pseudostate with its kinds follows,
        /// all in one region.
        /// </summary>
        public const string State = "State";
        public const string SimpleState = "SimpleState";
        public const string CompositeState = "CompositeState";
        public const string SubmachineState = "SubmachineState";
        public const string OrthogonalState = "OrthogonalState";

        public const string Pseudostate = "Pseudostate";
        public const string Initial = "Initial";
        public const string Terminate = "Terminate";
        public const string EntryPoint = "EntryPoint";
        public const string ExitPoint = "ExitPoint";
        public const string DeepHistory = "DeepHistory";
        public const string ShallowHistory = "ShallowHistory";
        public const string Junction = "Junction";
        public const string Choice = "Choice";
        public const string Fork = "Fork";
        public const string Join = "Join";
        public const string Link = "Link";

        #endregion

        /// <summary>
        /// Sits outside every region, and its value is the lowercase word "internal".
        /// </summary>
        public const string Internal = "internal";
    }
}
