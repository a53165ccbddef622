/*
 * Labels a write as insert, update or delete, numbered 0–2.
 */
namespace MelveRel.Collaboration.Model
{
    public enum OperateType
    {
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}
