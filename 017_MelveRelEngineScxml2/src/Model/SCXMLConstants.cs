using System;

namespace MelveRel.Engine.Scxml2.Model
{
    /// <summary>
    ///     SCXML解析器中使用的常见SCXML元素、属性和方便字符串常量的定义。
    /// </summary>
    [Serializable]
    public class SCXMLConstants
    {
        /// <summary>
        ///     scxml命名空间
        /// </summary>
        public const string XMLNS_SCXML = "http://www.w3.org/2005/07/scxml";

        /// <summary>
        ///     <p>
        ///         scxml扩展命名空间
        ///     </p>
        /// </summary>
        public const string XMLNS_COMMONS_SCXML = "https://commons.apache.org/scxml";

        /// <summary>
        ///     <p>
        ///         The Commons SCXML namespace prefix.
        ///     </p>
        /// </summary>
        public const string XMLNS_COMMONS_SCXML_PREFIX = "cs";

        /// <summary>
        ///     assign
        /// </summary>
        public const string ELEM_ASSIGN = "assign";

        /// <summary>
        ///     cancel
        /// </summary>
        public const string ELEM_CANCEL = "cancel";

        /// <summary>
        ///     content
        /// </summary>
        public const string ELEM_CONTENT = "content";

        /// <summary>
        ///     data
        /// </summary>
        public const string ELEM_DATA = "data";

        /// <summary>
        ///     datamodel
        /// </summary>
        public const string ELEM_DATAMODEL = "datamodel";

        /// <summary>
        ///     donedata
        /// </summary>
        public const string ELEM_DONEDATA = "donedata";

        /// <summary>
        ///     else
        /// </summary>
        public const string ELEM_ELSE = "else";

        /// <summary>
        ///     elseif
        /// </summary>
        public const string ELEM_ELSEIF = "elseif";

        /// <summary>
        ///     final
        /// </summary>
        public const string ELEM_FINAL = "final";

        /// <summary>
        ///     finalize
        /// </summary>
        public const string ELEM_FINALIZE = "finalize";

        /// <summary>
        ///     history
        /// </summary>
        public const string ELEM_HISTORY = "history";

        /// <summary>
        ///     if
        /// </summary>
        public const string ELEM_IF = "if";

        /// <summary>
        ///     initial
        /// </summary>
        public const string ELEM_INITIAL = "initial";

        /// <summary>
        ///     invoke
        /// </summary>
        public const string ELEM_INVOKE = "invoke";

        /// <summary>
        ///     foreach
        /// </summary>
        public const string ELEM_FOREACH = "foreach";

        /// <summary>
        ///     log
        /// </summary>
        public const string ELEM_LOG = "log";

        /// <summary>
        ///     onentry
        /// </summary>
        public const string ELEM_ONENTRY = "onentry";

        /// <summary>
        ///     ondo
        /// </summary>
        public const string ELEM_ONDO = "ondo";

        /// <summary>
        ///     onexit
        /// </summary>
        public const string ELEM_ONEXIT = "onexit";

        /// <summary>
        ///     parallel
        /// </summary>
        public const string ELEM_PARALLEL = "parallel";

        /// <summary>
        ///     param
        /// </summary>
        public const string ELEM_PARAM = "param";

        /// <summary>
        ///     raise
        /// </summary>
        public const string ELEM_RAISE = "raise";

        /// <summary>
        ///     script
        /// </summary>
        public const string ELEM_SCRIPT = "script";

        /// <summary>
        ///     scxml
        /// </summary>
        public const string ELEM_SCXML = "scxml";

        /// <summary>
        ///     send
        /// </summary>
        public const string ELEM_SEND = "send";

        /// <summary>
        ///     sendasyn
        /// </summary>
        public const string ELEM_SENDASYN = "sendasyn";

        /// <summary>
        ///     state
        /// </summary>
        public const string ELEM_STATE = "state";

        /// <summary>
        ///     transition
        /// </summary>
        public const string ELEM_TRANSITION = "transition";

        /// <summary>
        ///     var
        /// </summary>
        public const string ELEM_VAR = "var";

        /// <summary>
        ///     array
        /// </summary>
        public const string ATTR_ARRAY = "array";

        /// <summary>
        ///     autoforward
        /// </summary>
        public const string ATTR_AUTOFORWARD = "autoforward";

        /// <summary>
        ///     binding
        /// </summary>
        public const string ATTR_BINDING = "binding";

        /// <summary>
        ///     early
        /// </summary>
        public const string ATTR_BINDING_EARLY = "early";

        /// <summary>
        ///     late
        /// </summary>
        public const string ATTR_BINDING_LATE = "late";

        /// <summary>
        ///     cond
        /// </summary>
        public const string ATTR_COND = "cond";

        /// <summary>
        ///     port
        /// </summary>
        public const string ATTR_PORT = "port";

        /// <summary>
        ///     datamodel
        /// </summary>
        public const string ATTR_DATAMODEL = "datamodel";

        /// <summary>
        ///     delay
        /// </summary>
        public const string ATTR_DELAY = "delay";

        /// <summary>
        ///     delayexpr
        /// </summary>
        public const string ATTR_DELAYEXPR = "delayexpr";

        /// <summary>
        ///     event
        /// </summary>
        public const string ATTR_EVENT = "event";

        /// <summary>
        ///     eventexpr
        /// </summary>
        public const string ATTR_EVENTEXPR = "eventexpr";

        /// <summary>
        ///     expr
        /// </summary>
        public const string ATTR_EXPR = "expr";

        /// <summary>
        ///     id
        /// </summary>
        public const string ATTR_ID = "id";

        /// <summary>
        ///     idlocation
        /// </summary>
        public const string ATTR_IDLOCATION = "idlocation";

        /// <summary>
        ///     index
        /// </summary>
        public const string ATTR_INDEX = "index";

        /// <summary>
        ///     initial
        /// </summary>
        public const string ATTR_INITIAL = "initial";

        /// <summary>
        ///     item
        /// </summary>
        public const string ATTR_ITEM = "item";

        /// <summary>
        ///     label
        /// </summary>
        public const string ATTR_LABEL = "label";

        /// <summary>
        ///     location
        /// </summary>
        public const string ATTR_LOCATION = "location";

        /// <summary>
        ///     name
        /// </summary>
        public const string ATTR_NAME = "name";

        /// <summary>
        ///     namelist
        /// </summary>
        public const string ATTR_NAMELIST = "namelist";

        /// <summary>
        ///     profile
        /// </summary>
        public const string ATTR_PROFILE = "profile";

        /// <summary>
        ///     sendid
        /// </summary>
        public const string ATTR_SENDID = "sendid";

        /// <summary>
        ///     sendidexpr
        /// </summary>
        public const string ATTR_SENDIDEXPR = "sendidexpr";

        /// <summary>
        ///     src
        /// </summary>
        public const string ATTR_SRC = "src";

        /// <summary>
        ///     srcexpr
        /// </summary>
        public const string ATTR_SRCEXPR = "srcexpr";

        /// <summary>
        ///     target
        /// </summary>
        public const string ATTR_TARGET = "target";

        /// <summary>
        ///     targetexpr
        /// </summary>
        public const string ATTR_TARGETEXPR = "targetexpr";

        /// <summary>
        ///     type
        /// </summary>
        public const string ATTR_TYPE = "type";

        /// <summary>
        ///     typeexpr
        /// </summary>
        public const string ATTR_TYPEEXPR = "typeexpr";

        /// <summary>
        ///     version
        /// </summary>
        public const string ATTR_VERSION = "version";

        /// <summary>
        /// 执行模式
        /// </summary>
        public const string ATTR_EXMODE = "exmode";

        /// <summary>
        ///  消息体内容
        /// </summary>
        public const string ATTR_HINTS = "hints";

        /// <summary>
        /// 是否派生
        /// </summary>
        public const string ATTR_ISDERIVE = "isderive";
    }
}
