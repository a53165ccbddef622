/*
 * Builds, through reflection, a map from each UAF domain name to the view package names declared
 * as public string constants on UAFStereotypeConst. Every domain has a prefix, and a constant
 * belongs to that domain when it starts with the prefix plus a space and ends with " Package". The
 * map is rebuilt on every call, so each caller gets its own new dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.UI.Models;

/// <summary>
/// UAF架构视图定义：各领域（视点）及其下的视图包。名称取自 UAFStereotypeConst，领域的视图包为
/// 以“领域前缀 + 空格”开头、以“ Package”结尾的常量，按声明顺序排列。
/// (The first commit ships no UAF view structure data; written from SelectFrameViewModel, its
/// only caller.)
/// </summary>
public class UAFFrameViewDefinition
{
    private static UAFFrameViewDefinition _instance;

    /// <summary>
    /// 领域名称与其视图包名称的前缀（Strategy 领域的包以 Strategic 开头）；Summary &amp; Overview 没有视图包
    /// </summary>
    private static readonly (string Domain, string Prefix)[] domains =
    {
        (UAFStereotypeConst.ArchitectureManagement, UAFStereotypeConst.ArchitectureManagement),
        (UAFStereotypeConst.SummaryAndOverview, UAFStereotypeConst.SummaryAndOverview),
        (UAFStereotypeConst.Strategy, "Strategic"),
        (UAFStereotypeConst.Operational, UAFStereotypeConst.Operational),
        (UAFStereotypeConst.Services, UAFStereotypeConst.Services),
        (UAFStereotypeConst.Personnel, UAFStereotypeConst.Personnel),
        (UAFStereotypeConst.Resources, UAFStereotypeConst.Resources),
        (UAFStereotypeConst.Security, UAFStereotypeConst.Security),
        (UAFStereotypeConst.Projects, UAFStereotypeConst.Projects),
        (UAFStereotypeConst.Standards, UAFStereotypeConst.Standards),
        (UAFStereotypeConst.ActualResources, UAFStereotypeConst.ActualResources),
    };

    /// <summary>
    /// Created on the first call and shared afterwards; the instance holds no state of its own.
    /// </summary>
    public static UAFFrameViewDefinition Instance()
    {
        if (_instance == null)
        {
            _instance = new UAFFrameViewDefinition();
        }
        return _instance;
    }

    /// <summary>
    /// 架构视图结构：key = 领域（视点）名称，value = 其视图包名称
    /// </summary>
    public Dictionary<string, List<string>> GetViewStructure()
    {
        // IsLiteral keeps only const fields, which GetRawConstantValue requires, so static
        // readonly strings are left out.
        List<string> names = typeof(UAFStereotypeConst).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(o => o.IsLiteral && o.FieldType == typeof(string))
            .Select(o => (string)o.GetRawConstantValue())
            .ToList();
        Dictionary<string, List<string>> structure = new Dictionary<string, List<string>>();
        foreach (var (domain, prefix) in domains)
        {
            // Example: with prefix "Strategic", a constant "Strategic X Package" qualifies, while
            // "Strategy X Package" does not. A constant that is exactly "Strategic Package" also
            // qualifies, because the single space satisfies both checks.
            structure[domain] = names.FindAll(o => o.StartsWith(prefix + " ") && o.EndsWith(" Package"));
        }
        return structure;
    }
}
