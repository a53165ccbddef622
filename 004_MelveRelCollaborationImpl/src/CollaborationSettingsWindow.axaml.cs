/*
 * Collaboration settings window that hosts the branch and revision setting views and fills its
 * controls from a JSON file. The static constructor resolves the file path once per process as
 * Collaboration/Collaboration.json, next to the application's configuration file. It creates that
 * folder and an empty file when they are missing, and any failure there is only logged. Each
 * instance then shows the branch view, hides the revision view, and deserializes the file into
 * CollaborationConfig to set captions, combo selections and check boxes.
 */
using MelveRel.Collaboration.Impl.RevisionSettingViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CompiledAvaloniaXaml;
using Serilog;
using System;
using System.IO;
using System.Text.Json;

namespace MelveRel.Collaboration.Impl
{
    public partial class CollaborationSettingsWindow : Window
    {
        private static String _sDefaultConfigFilePath;

        static CollaborationSettingsWindow()
        {
            try
            {
                String currentFileFolderPath = AppDomain.CurrentDomain.BaseDirectory;
                var configurationFilePath = GARVELIO.MelveRel.GARVELIOStatic.GetConfigurationFilePath(currentFileFolderPath);
                var configurationFolderPath = System.IO.Path.GetDirectoryName(configurationFilePath);
                _sDefaultConfigFilePath = Path.Combine(configurationFolderPath, "Collaboration/Collaboration.json");
                var folder = Path.GetDirectoryName(_sDefaultConfigFilePath);
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                if (!File.Exists(_sDefaultConfigFilePath))
                {
                    // The using disposes the returned stream at once, so the new empty file is not
                    // left open.
                    using (File.Create(_sDefaultConfigFilePath)) { }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "");
            }
        }

        public CollaborationSettingsWindow()
        {
            InitializeComponent();
            this.GridBranchSet.Children.Add(new BranchSetView());
            this.GridBranchSet.IsVisible = true;
            this.GridRevisionSet.Children.Add(new RevisionSetView());
            this.GridRevisionSet.IsVisible = false;
            try
            {
                if (File.Exists(_sDefaultConfigFilePath))
                {
                    String jsonString = File.ReadAllText(_sDefaultConfigFilePath);
                    // A freshly created empty file makes Deserialize throw. A missing config
                    // section makes the property access below throw. Either way control lands in
                    // the catch, and the controls not yet assigned keep their defaults.
                    CollaborationConfig config = JsonSerializer.Deserialize<CollaborationConfig>(jsonString);

                    CAEditBar.Caption = config.AutoRemindComment.Caption;
                    DeletedEditBar.Caption = config.DeletedDays.Caption;
                    RDCBox.SelectedValue = config.RDCCondition.Acceptance;
                    RDEBox.SelectedValue = config.RDEvaluationThreshold.Acceptance;
                    RNECheckBox.IsChecked = config.ReviewDeleteElementCompress.CompressOnSubmit;
                    RAECheckBox.IsChecked = config.RevisedApresElementCompress.CompressOnSubmit;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "");
            }
        }
    }
}
