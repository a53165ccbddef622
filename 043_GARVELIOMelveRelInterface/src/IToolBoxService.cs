/*
 * Contract for the toolbox: continue and cancel creation actions, tools per map set, canvas
 * switching, and resetting read-only state, colours, caption language and level.
 */
using MelveRel.AppFrame.Interface;
using System;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IToolBoxService
    {
        Action ContinueCreate { get; }
        Action CancelContinueCreate { get; }
        void AddTools(MapSetModel node);
        void SwitchCanvas(MapSetModel canvas);
        void RefreshToolState(bool readOnly);
        void ResetItemBackcolor();
        void ResetToolCaption(bool isEnglish = false);
        void ResetToolLevel(bool isHighLevel = true);
    }
}
