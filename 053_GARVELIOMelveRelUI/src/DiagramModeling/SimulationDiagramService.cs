/*
 * Central lazily created singleton through which the simulation UI hooks delegates for
 * initialization, quick-simulation checks and animation creation or removal. It keeps two lists:
 * map sets registered for animation, and the ids of views opened from them. InitAnimationView
 * opens every registered map set and records its id, so IsAllowClose returns false for it.
 * ClearAnimationView releases those ids again. OpenSimulationDiagram reopens a registered map set
 * by its owner.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.UI.DiagramModeling;

public class SimulationDiagramService
{
    private SimulationDiagramService() { }
    public static SimulationDiagramService Instance
    {
        get
        {
            _instance ??= new SimulationDiagramService();
            return _instance;
        }
    }
    private static SimulationDiagramService _instance;
    public Func<DataItem, DataItem, Task> SimulationInitHandel;
    public Func<DataItem, bool> IsAllowQuickSimulationHandel;
    /// <summary>带参数仿真的初始化(由仿真界面挂接)。</summary>
    public Func<DataItem, Task> SimulationInitWithParamHandel;
    public System.Action<MapSetModel, Diagram> CreateAnimationHandel;
    public System.Action<MapSetModel> RemoveAnimationHandel;
    public System.Action ClearSimulationInfo;

    /// <summary>
    /// Ids recorded by InitAnimationView; each id appears once.
    /// </summary>
    List<string> cache = new List<string>();
    List<MapSetModel> animationViews = new List<MapSetModel>();

    internal void CreateAnimation(MapSetModel mapSet, Diagram diagram)
    {
        CreateAnimationHandel?.Invoke(mapSet, diagram);
    }

    internal void RemoveAnimation(MapSetModel mapSet)
    {
        RemoveAnimationHandel?.Invoke(mapSet);
    }

    public void AddAnimationCache(MapSetModel model)
    {
        // An entry with the same Id is replaced, so the new model moves to the end of the list.
        var cacheModel = animationViews.Find(o => o.Id == model.Id);
        if (cacheModel != null)
        {
            animationViews.Remove(cacheModel);
        }
        animationViews.Add(model);
    }

    public void ClearAnimationCache()
    {
        animationViews.Clear();
    }

    /// <summary>
    /// 初始化仿真视图容器
    /// </summary>
    public void InitAnimationView()
    {
        foreach (var item in animationViews)
        {
            // Repeated calls to InitAnimationView add no duplicate ids.
            if (!cache.Exists(o => o == item.Id))
            {
                cache.Add(item.Id);
            }
            GlobalInterfaceController.Instance().MainViewOperate.SetViewsState(false, item.Id);
            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(item, false);
        }
        if (animationViews.Count > 0)
        {
            // The first entry is opened again after the loop, so the last OpenForm call is on it.
            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(animationViews[0], false);
        }
    }

    public bool IsAllowClose(string id)
    {
        return !cache.Exists(o => o == id);
    }

    public void ClearAnimationView()
    {
        // All recorded ids are passed in one call with true; emptying the list afterwards makes
        // IsAllowClose return true for them.
        GlobalInterfaceController.Instance().MainViewOperate.SetViewsState(true, [.. cache]);
        cache.Clear();
    }

    /// <summary>
    /// 打开仿真图形
    /// </summary>
    public void OpenSimulationDiagram(string contextId)
    {
        foreach (var item in animationViews)
        {
            // Only the first map set in list order with this owner is opened; with no match
            // nothing happens.
            if (item.OwnerId == contextId)
            {
                GlobalInterfaceController.Instance().MainViewOperate.OpenForm(item, true);
                return;
            }
        }
    }
}
