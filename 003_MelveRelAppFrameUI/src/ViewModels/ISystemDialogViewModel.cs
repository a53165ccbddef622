/*
 * Enums for a system message dialog: the buttons to offer, the icon to show and the result chosen.
 * Several members are aliases that share another member's value.
 */
namespace MelveRel.AppFrame.UI.ViewModels
{
    public enum SysDialogResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Rertry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        Compare = 8,
        Cover = 9,
        Save = 10,
        GiveUp = 11,
        Before = 12,
        After = 13,
        NotInsert = 14,
        Continue = 15,
        YesToAll = 16,
        NoToAll = 17,
        SaveAll = 18,
        GiveUpAll = 19,
        AboveChildNode = 20,
        BelowChildNode = 21,
        AtChildNode = 22,
        /// <summary>
        /// Alias of OK with value 1, so the two compare equal.
        /// </summary>
        确定 = OK,
    }

    public enum SysMessageBoxButtons
    {
        /// <summary>
        /// OK is 0 here but 1 in SysDialogResult, so casting between the two enums does not keep
        /// names.
        /// </summary>
        OK = 0,
        OkCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
        CompareCoverCanel = 6,
        GiveUpSaveCancel = 7,
        BeforAfterNot = 8,
        ContinueCancel = 9,
        YesYestoallNoNotoallCancel=10,
        YesNoCancelAllGiveUp = 11,
        AtChildNode = 12,
        Ok = OK,
        Confirm = OK,
        OKCancel = OkCancel,

    }

    public enum SysMessageBoxIcon
    { 
        None = 0,
        Question = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Query = Question,
    }
 

}
