/*
 * Fills the Combox_BaseDiagramType combo box with the names of all UMLDiagramType enum values when
 * the control is built, and preselects the first one.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class UcNameIconView : UserControl
    {
        public UcNameIconView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the combo box field is only set once the
            // markup is loaded.
            InitBaseDiagramType();
        }

        private void InitBaseDiagramType()
        {

            List<string> listType = new List<string>();
            foreach (object enumValue in Enum.GetValues(typeof(UMLDiagramType)))
            {
                if (enumValue != null)
                {
                    listType.Add(enumValue.ToString());
                }
            }
            // With no enum values, the combo box is left empty and nothing is selected.
            if(listType.Count > 0)
            {
                Combox_BaseDiagramType.ItemsSource = listType;
                Combox_BaseDiagramType.SelectedIndex = 0;
            }
        }
    }
}
