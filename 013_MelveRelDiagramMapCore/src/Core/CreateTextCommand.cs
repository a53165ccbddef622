/*
 * Creates one text element attached to a parent element of a diagram, as a command that can be
 * reverted. The constructor only stores the creation arguments. The first Execute asks the diagram
 * to build the text and keeps the result in m_eles. Later Execute calls re-add that same cached
 * instance instead of building a new one, so undo and redo keep one element and one ID.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls.Shapes;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Core
{
    public class CreateTextCommand : CreateCommand
    {
        public IElement Parent => m_owner;
        public string ID => m_id;
        public string Name => this.m_name;
        public string Text => m_text;
        public TextMetaType Type => m_type;
        public StandardPointType PointType => m_pointType;
        public bool IsFormatDescribe => m_isFormatDescribe;
        public bool OperCreatEvent => m_operCreatEvent;
        public Dictionary<string, object> InitProperty => m_initProperty;



        private IElement m_owner;
        private string m_id;
        private string m_name;
        private string m_text;
        private TextMetaType m_type;
        private StandardPointType m_pointType;
        private bool m_operCreatEvent;
        private Dictionary<string, object> m_initProperty = null;
        private bool m_isFormatDescribe = false;

        public CreateTextCommand(IDiagram dgm, IElement parentElem,
            string id, string name, string text, TextMetaType type,
            StandardPointType pointType, bool isFormatDescribe,
             bool operCreated = false, Dictionary<string, object> initProperty = null)
            : base(dgm)
        {
            SetDescription("创建文本");
            m_owner = parentElem;
            this.m_id = id;
            this.m_name = name;
            m_text = text;
            m_type = type;
            m_pointType = pointType;

            m_operCreatEvent = operCreated;
            m_initProperty = initProperty;
            m_isFormatDescribe = isFormatDescribe;
        }

        public override void Execute()
        {
            // Without a diagram the command does nothing, and m_eles keeps whatever it held.
            if (Diagram is null)
                return;

            if (m_eles.IsNotEmpty())//已经创建过一次了  通过缓存恢复地图元素
            {
                // This is the redo path. The cached instance is registered again and given the
                // diagram back, so Revert can still find it by the same ID.
                var text = (ITextMeta)m_eles[0];
                Diagram.AddElementToCache(text);
                ((BaseElement)text).Diagram = Diagram;
            }
            else
            {
                var text = ((Diagram)Diagram).CreateAttachTextInner(this.m_owner, this.m_id,
                    m_name,this.m_text, this.m_type, this.m_pointType, m_isFormatDescribe,
                    this.m_operCreatEvent, this.m_initProperty);
                // A null result leaves m_eles as it was, so a later Execute attempts creation
                // again.
                if (text != null)
                    m_eles = new IElement[] { text };
            }
        }

        public override void Revert()
        {
            if(m_eles != null && Diagram!=null)
            {
                // The element is looked up by ID rather than removed from the cache directly, so
                // nothing happens if the diagram no longer holds it.
                var ele =  Diagram.GetElement(m_eles[0].ID);
                if(ele!=null)
                {
                    ((Diagram)Diagram).RemoveMapElementInner(new IElement[] { ele}, false);
                }
            }
        }
    }
}
