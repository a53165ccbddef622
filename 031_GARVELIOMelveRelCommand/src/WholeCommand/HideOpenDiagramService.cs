/*
 * Keeps a list of SimpleCanvas objects for each project key from SwitchProjectsService, built for
 * diagrams that the main view has no canvas form for. OpenDiagram creates and stores one,
 * CloseHideDiagram disposes one by diagram ID, and both RemoveProjectCanvas overloads dispose a
 * whole project's list and drop its key. Lookups read the project key current at call time, so
 * switching projects changes which list is touched.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Command.WholeCommand;

public class HideOpenDiagramService
{
    /// <summary>
    /// Created lazily by Instance on first call; the private constructor leaves Instance as the
    /// only way to obtain it.
    /// </summary>
    private static HideOpenDiagramService _instance;

    /// <summary>
    /// OpenDiagram skips a diagram ID already present in the current project's list.
    /// </summary>
    private Dictionary<string, List<SimpleCanvas>> _openCanvasDic;

    private HideOpenDiagramService()
    {
        _openCanvasDic = new Dictionary<string, List<SimpleCanvas>>();
    }

    public static HideOpenDiagramService Instance()
    {
        if (_instance == null)
        {
            _instance = new HideOpenDiagramService();
        }

        return _instance;
    }

    public bool IsOpening { get; set; }


    public void OpenDiagram(string id)
    {
        // Returns without change while IsOpening is set, or when the main view already holds a
        // form for this diagram.
        if (IsOpening) return;
        if (GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(id) != null) return;
        if (!_openCanvasDic.ContainsKey(SwitchProjectsService.Instance().ProjectKey))
        {
            _openCanvasDic.Add(SwitchProjectsService.Instance().ProjectKey, new List<SimpleCanvas>());
        }

        if (_openCanvasDic[SwitchProjectsService.Instance().ProjectKey].Exists(o => o.CurrentCanvas?.DiagramID == id)) return;

        // InitData loads the diagram by ID before the canvas is stored under the current project
        // key.
        SimpleCanvas diagramCanvas = new SimpleCanvas();
        diagramCanvas.InitData(id);
        _openCanvasDic[SwitchProjectsService.Instance().ProjectKey].Add(diagramCanvas);
    }

    /// <summary>
    /// Reads the current project key; the overload below takes the key explicitly.
    /// </summary>
    public void RemoveProjectCanvas()
    {
        if (_openCanvasDic == null) return;
        var prKey = SwitchProjectsService.Instance().ProjectKey;
        if (_openCanvasDic.ContainsKey(prKey))
        {
            foreach (SimpleCanvas sc in _openCanvasDic[prKey])
            {
                // Each CurrentCanvas is disposed before the project's whole entry is removed.
                sc.CurrentCanvas?.Dispose();
            }

            _openCanvasDic.Remove(prKey);
        }
    }

    public void RemoveProjectCanvas(string key)
    {
        if (_openCanvasDic == null) return;
        if (_openCanvasDic.ContainsKey(key))
        {
            foreach (SimpleCanvas sc in _openCanvasDic[key])
            {
                sc.CurrentCanvas?.Dispose();
            }

            _openCanvasDic.Remove(key);
        }
    }

    public void CloseHideDiagram(string id)
    {
        if (_openCanvasDic == null) return;
        if (_openCanvasDic.ContainsKey(SwitchProjectsService.Instance().ProjectKey))
        {
            SimpleCanvas? canvas = _openCanvasDic[SwitchProjectsService.Instance().ProjectKey].Find(o => o.CurrentCanvas?.DiagramID == id);
            if (canvas != null)
            {
                // Taken out of the list first, then disposed.
                _openCanvasDic[SwitchProjectsService.Instance().ProjectKey].Remove(canvas);
                canvas.CurrentCanvas.Dispose();
            }
        }
    }
}
