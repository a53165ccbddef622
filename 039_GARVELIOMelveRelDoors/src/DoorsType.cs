namespace GARVELIO.MelveRel.Doors
{
    /// <summary>
    /// Doors需求对象的类型（DoorsRequirement.Type）；调用方尚未用到任何具体取值
    /// </summary>
    public enum DoorsType
    {
    }
}
