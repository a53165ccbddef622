/*
 * Holds the edit state for one element ID: InitData takes the full ID, the numbering rule and the
 * sibling items, and removes the rule's prefix so ElementID shows only the editable tail. The
 * removed part is kept in NoCustomModelPrefix. RegexId and VerificationValueIsSuccess let the
 * caller check a new value for characters and sibling uniqueness. InitData must run first, because
 * the uniqueness check reads the stored siblings and property name.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using System.Text.RegularExpressions;
using ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

public class FormEditNumberViewModel : ViewModelBase
{
    public FormEditNumberViewModel()
    {
    }
    /// <summary>
    /// When true, the ID is shown whole, with no prefix split off.
    /// </summary>
    public bool IsCustomID;
    private List<DataItem> _DataItemsOfLevel;//与当前元素相同级别的元素
    public string ElementID
    {
        get { return _ElementID; }
        set
        {
            this.RaiseAndSetIfChanged(ref _ElementID, value);
        }
    }
    private string _PropertyName;
    private NumberingRule _CurrentNumberRule;
    public string NoCustomModelPrefix;
    private string _ElementID;

    #region Method

    /// <summary>
    /// NoCustomModelPrefix is cleared and the rule is stored before GetEditValue runs, because
    /// GetEditValue reads the rule and may set the prefix. Assigning ElementID through the setter
    /// raises a change notice with the split value.
    /// </summary>
    public void InitData(string strId, List<DataItem> dataItems, NumberingRule numberRule, string propertyName, bool isCustom = false)
    {
        _ElementID = strId;
        _CurrentNumberRule = numberRule;
        NoCustomModelPrefix = string.Empty;
        ElementID = GetEditValue(strId, isCustom);
        _DataItemsOfLevel = dataItems;
        _PropertyName = propertyName;
        IsCustomID = isCustom;
    }

    public bool RegexId(string elementId)
    {
        // Accepts one or more ASCII letters or digits only, so an empty string or one with
        // separators or spaces fails.
        return Regex.IsMatch(elementId, "^[a-zA-Z0-9]+$");
    }

    /// <summary>
    /// 验证当前编辑的元素ID是否合法
    /// </summary>
    public bool VerificationValueIsSuccess(string modifyValue)
    {
        // Returns false at the first sibling whose named property equals the value exactly, with
        // case counting. Items without that property are skipped, and an empty list gives true. If
        // the list holds the edited element itself, keeping its current value also fails.
        bool isSuccess = true;
        foreach (var item in _DataItemsOfLevel)
        {
            DataProperty property;
            if (item.TryGetDataProperty(_PropertyName, out property) && property.Value == modifyValue)
            {
                isSuccess = false;
                break;
            }
        }
        return isSuccess;
    }
    private string GetEditValue(string strId, bool isCustom)
    {
        string strEditId = strId;
        if (!isCustom)
        {
            if (_CurrentNumberRule != null)
            {
                // Schemes other than Prefix and PrefixSeparator leave the ID whole.
                switch (_CurrentNumberRule.NumberingScheme)
                {
                    case NumberingScheme.Prefix:
                        if (string.IsNullOrEmpty(_CurrentNumberRule.Prefix))
                        {
                            return strEditId;
                        }
                        NoCustomModelPrefix = _CurrentNumberRule.Prefix;
                        // Replace removes every occurrence of the prefix, not only a leading one:
                        // with prefix "REQ", "REQ12" becomes "12" and the kept prefix is "REQ".
                        strEditId = strId.Replace(_CurrentNumberRule.Prefix, "");
                        break;
                    case NumberingScheme.PrefixSeparator:

                        if (string.IsNullOrEmpty(_CurrentNumberRule.Separator))
                        {
                            // With no separator, the split falls after the last dot: "REQ.1.5"
                            // gives edit value "5" and prefix "REQ.1.".
                            if (strId.Contains("."))
                            {
                                string s = ".";
                                int nIndex = strId.LastIndexOf(s);
                                strEditId = strId.Substring(nIndex + s.Length);
                                NoCustomModelPrefix = strId.Substring(0, nIndex + s.Length);
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(_CurrentNumberRule.Prefix))
                                {
                                    return strEditId;
                                }
                                // The split falls after the last occurrence of the prefix: with
                                // prefix "REQ", "REQ7" gives index 0, edit value "7" and prefix
                                // "REQ".
                                int nIndex = strId.LastIndexOf(_CurrentNumberRule.Prefix);
                                strEditId = strId.Substring(nIndex + _CurrentNumberRule.Prefix.Length);
                                NoCustomModelPrefix = strId.Substring(0, nIndex + _CurrentNumberRule.Prefix.Length);
                            }
                        }
                        else
                        {
                            // Example: separator "-" and "SYS-REQ-3" give index 7, edit value "3"
                            // and prefix "SYS-REQ-".
                            int nIndex = strId.LastIndexOf(_CurrentNumberRule.Separator);
                            strEditId = strId.Substring(nIndex + _CurrentNumberRule.Separator.Length);
                            NoCustomModelPrefix = strId.Substring(0, nIndex + _CurrentNumberRule.Separator.Length);
                        }
                        break;
                }
            }
        }
        return strEditId;
    }

    #endregion
}
