/*
 * Holds the shared current service through which the caption builders resolve referenced items by
 * id.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.CommonInterface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend;

public static partial class ExtendMethodService
{
    internal static ICurrentService currentService = null;
}
