/*
 * Base for diagram commands that can be undone: subclasses implement Execute and Revert and set
 * their text through SetDescription, which ToString returns. They may override GetOperElement to
 * list the elements they touch. Diagram is excluded from JSON serialization.
 */
using MelveRel.DiagramMap.Core.Interface;
using System;
using System.Text.Json.Serialization;

namespace MelveRel.DiagramMap.Core.Core;

public abstract class Command : ICommand
{
    [JsonIgnore]
    public IDiagram Diagram { get; set; }
    private string m_description = string.Empty;
    public string Description => m_description;

    public string CmdID
    {
        get
        {
            // The GUID is created on the first read and then stored, so later reads on the same
            // instance return the same string.
            if (m_cmdID == string.Empty) m_cmdID = Guid.NewGuid().ToString();
            return m_cmdID;
        }
    }

    private string m_cmdID = string.Empty;

    public override string ToString()
    {
        return Description;
    }

    protected void SetDescription(string desc)
    {
        m_description = desc;
    }

    public abstract void Execute();

    public abstract void Revert();

    /// <summary>
    /// 命令涉及的操作对象，暂时用于克隆后更新到外部的消息集合中
    /// </summary>
    public virtual IElement[] GetOperElement()
    {
        return new IElement[0];
    }
}
