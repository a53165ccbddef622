/*
 * Code-behind for an Avalonia user control that fills two combo boxes after loading its XAML: the
 * criteria box from the view model's list and the direction box from three fixed labels.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

public partial class UcImpliedRelationEditView  : UserControl
{
    public UcImpliedRelationEditView()
    {
        this.InitializeComponent();
        this.InitCriteriaBoxDatas();
        this.InitDirectorBoxDatas();
    }
    public UcImpliedRelationEditView(UcImpliedRelationEditViewModel vm)
    {
        this.InitializeComponent();
        // The view model is assigned before the boxes are filled because the criteria box reads it
        // through its inherited DataContext; without one, as in the parameterless constructor,
        // that box gets no items.
        this.DataContext = vm;
        this.InitCriteriaBoxDatas();
        this.InitDirectorBoxDatas();
    }

    void InitCriteriaBoxDatas()
    {
        // Any exception is only written to the console, leaving the criteria box unfilled.
        try
        {
            if (this.comBox_Criteria.DataContext is UcImpliedRelationEditViewModel vm)
            {
                if (vm != null)
                {
                    List<string> lstData = vm.GetCriteriaDataOfComboBox();
                    this.comBox_Criteria.ItemsSource = lstData;
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("InitCriteriaBoxDatas()异常:" + e.Message);
        }
      
    }

    void InitDirectorBoxDatas()
    {
        List<string> lstData = new List<string>() { "源到目标", "目标到源", "双向" };
        this.comBox_Direct.ItemsSource = lstData;
        // Preselects the first label.
        this.comBox_Direct.SelectedIndex = 0;
    }
}
