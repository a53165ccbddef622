namespace License.ViewModels;

/// <summary>
/// The operation chosen on the first page of the licence tool.
/// </summary>
public enum OperateType
{
    /// <summary>没有license文件，获取本机MAC地址</summary>
    GetMac,

    /// <summary>导入license文件</summary>
    ImportLic,

    /// <summary>配置license服务器</summary>
    ConfigServer,
}
