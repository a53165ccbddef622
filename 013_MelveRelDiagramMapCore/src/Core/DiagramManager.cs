/*
 * Keeps a process-wide static list of diagrams, distinguished by DiagramID. Register adds a
 * diagram only if its ID is not already present. UnRegister first detaches overview images and
 * then removes the diagram. OpenDgmNotifyOverview and CloseDgmNotifyOverview scan every registered
 * diagram for ImageSummary elements bound to a given diagram's ID, adding them to or removing them
 * from that diagram's Views. OnLoadDiagram forwards a diagram ID to LoadDiagam subscribers.
 */
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Core
{
    public class DiagramManager
    {
        static List<IDiagram> m_dgms = null;
        public static event Action<string> LoadDiagam;
        static DiagramManager()
        {
            m_dgms = null;
            m_dgms = new List<IDiagram>();
        }

        /// <summary>
        /// Recreates the list if it has become null, so callers never receive null.
        /// </summary>
        public static List<IDiagram> Diagrams
        {
            get
            {
                if (m_dgms == null)
                {
                    m_dgms = new List<IDiagram>();
                }
                return m_dgms;
            }
        }

        /// <summary>
        /// The first diagram registered with a given ID wins; later registrations with the same ID
        /// are ignored silently.
        /// </summary>
        public static void Register(IDiagram dgm)
        {
            if (Diagrams.FirstOrDefault(s => s.DiagramID == dgm.DiagramID) == null)
            {
                Diagrams.Add(dgm);
            }
        }

        /// <summary>
        /// The lookup is by ID, so an instance that is distinct from the one registered but shares
        /// its ID still removes the stored entry.
        /// </summary>
        internal static void UnRegister(IDiagram dgm)
        {
            IDiagram deldgm = Diagrams.FirstOrDefault(s => s.DiagramID == dgm.DiagramID);

            if (deldgm != null)
            {
                // Runs before removal, so ImageSummary views bound to this diagram are taken out
                // of its Views.
                CloseDgmNotifyOverview(dgm);
                Diagrams.Remove(deldgm);
            }
        }

        public static IDiagram GetDiagram(string diagramID)
        {
            return Diagrams.FirstOrDefault(s => s.DiagramID == diagramID);
        }

        public static void OpenDgmNotifyOverview(IDiagram dgm)
        {
            // The scan includes dgm itself, and the Contains check keeps an ImageSummary from
            // being added twice.
            foreach (IDiagram d in Diagrams)
            {
                var imgsums = ((IDiagramFun)d).GetAllElement<ImageSummary>();

                foreach (ImageSummary imgsum in imgsums)
                {
                    if (imgsum.BingdingDgmID == dgm.DiagramID && !dgm.Views.Contains(imgsum))
                    {
                        dgm.Views.Add(imgsum);
                    }
                }
            }
        }

        public static void CloseDgmNotifyOverview(IDiagram dgm)
        {
            foreach (Diagram d in Diagrams)
            {
                // Diagrams being disposed are skipped, so their ImageSummary elements stay in
                // dgm.Views.
                if (!d.IsDisposing)
                {
                    var imgsums = d.GetAllElement<ImageSummary>();

                    foreach (ImageSummary imgsum in imgsums)
                    {
                        if (imgsum.BingdingDgmID == dgm.DiagramID && dgm.Views.Contains(imgsum))
                        {
                            dgm.Views.Remove(imgsum);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when the ID is null or empty, or when no handler is subscribed.
        /// </summary>
        internal static void OnLoadDiagram(string dgmID)
        {
            if (!string.IsNullOrEmpty(dgmID) && LoadDiagam != null)
            {
                LoadDiagam(dgmID);
            }
        }
    }
}
