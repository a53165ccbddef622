using System;

namespace GARVELIO.MelveRel.Tree;

public static class TreeIdExtends
{
    /// <summary>
    /// 为复制的数据生成新的 Id（字符串不可变，原 Id 不变）
    /// </summary>
    public static string GetNewId(this string id)
    {
        return Guid.NewGuid().ToString();
    }
}
