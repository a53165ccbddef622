using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// How the next diagram is opened, as far as tab history is concerned. Only InCurTab (also
    /// named Operate) makes a newly created diagram record a back step from the current one.
    /// </summary>
    public enum OpenTabType
    {
        Normal,
        /// <summary>
        /// History recording off, e.g. while a diagram is being created from a menu.
        /// </summary>
        None,
        /// <summary>
        /// The next diagram opens in the current tab, so the current one becomes its back step.
        /// </summary>
        InCurTab,
        Diagram = Normal,
        CommonTab = Normal,
        Operate = InCurTab
    }

    /// <summary>
    /// Back/forward history of the diagram tabs. Each chain is the list of diagram ids that one
    /// tab has shown, with the position of the diagram it shows now; a tab is found by that
    /// diagram id.
    /// </summary>
    public class TabBackForwardService
    {
        private static readonly TabBackForwardService _instance = new TabBackForwardService();

        private readonly List<History> _histories = new List<History>();

        public static TabBackForwardService Instance()
        {
            return _instance;
        }

        public OpenTabType OpenTabType { get; set; }

        /// <summary>
        /// Records the navigation from diagramIds[0] (empty when no diagram was shown) to
        /// diagramIds[1]. Steps forward of the current position are dropped, as in a browser.
        /// </summary>
        public void AddDiagramId(params string[] diagramIds)
        {
            if (diagramIds == null || diagramIds.Length < 2 || string.IsNullOrEmpty(diagramIds[1]))
            {
                return;
            }
            string fromId = diagramIds[0];
            string toId = diagramIds[1];
            lock (_histories)
            {
                History history = string.IsNullOrEmpty(fromId) ? null : Find(fromId);
                if (history == null)
                {
                    history = new History();
                    if (!string.IsNullOrEmpty(fromId))
                    {
                        history.Ids.Add(fromId);
                    }
                    _histories.Add(history);
                }
                else
                {
                    history.Ids.RemoveRange(history.Index + 1, history.Ids.Count - history.Index - 1);
                }
                history.Ids.Add(toId);
                history.Index = history.Ids.Count - 1;
            }
        }

        /// <summary>
        /// Forgets the history of the tab that shows diagramId (the tab was closed).
        /// </summary>
        public void RemoveDiagramId(string diagramId)
        {
            lock (_histories)
            {
                _histories.RemoveAll(o => o.Current == diagramId);
            }
        }

        public bool CanGoBack(string diagramId)
        {
            lock (_histories)
            {
                var history = Find(diagramId);
                return history != null && history.Index > 0;
            }
        }

        public bool CanGoForward(string diagramId)
        {
            lock (_histories)
            {
                var history = Find(diagramId);
                return history != null && history.Index < history.Ids.Count - 1;
            }
        }

        private History Find(string diagramId)
        {
            // The latest chain wins when two tabs came to show the same diagram.
            return _histories.FindLast(o => o.Current == diagramId);
        }

        private class History
        {
            public List<string> Ids { get; } = new List<string>();

            public int Index { get; set; } = -1;

            public string Current => Index >= 0 && Index < Ids.Count ? Ids[Index] : null;
        }
    }
}
