/*
 * An internal class with no members beyond an empty parameterless constructor, so it holds no
 * state and does no work.
 */
using MelveRel.DiagramMap.Algorithm;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using SystemIO = System.IO;

namespace MelveRel.DiagramMap.Core.Common
{
    class HelpClass
    {
        public HelpClass()
        {

        }


    }
}
