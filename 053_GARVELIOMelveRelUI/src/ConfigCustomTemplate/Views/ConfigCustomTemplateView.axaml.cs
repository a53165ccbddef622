/*
 * Lets the user pick a .docx template, preview its plain text, and close the window with a
 * template configuration built from the view model. The browse handler fills txt_DocPath from a
 * file dialog. Preview reads that path through ReadWordDocument into DocumentContent. OK copies
 * view-model fields into a TemplateDocConfig and returns it as the window result, while cancel
 * returns none.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System;
using System.Linq;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;



namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;

public partial class ConfigCustomTemplateView : ReactiveWindow<ConfigCustomTemplateViewModel>
{
    public ConfigCustomTemplateView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Assigns the supplied view model, which the OK handler later reads for every configuration
    /// field.
    /// </summary>
    public ConfigCustomTemplateView(ConfigCustomTemplateViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }
    
    async void Button_Click(object sender, RoutedEventArgs e)
    { 
        var d = new OpenFileDialog();
        d.Title = "选择模板文件";
        d.Filters!.Add(new FileDialogFilter() { Name = "Word Files", Extensions = { "docx" } });
        d.AllowMultiple = false;
        var result = await d.ShowAsync(this);
        // A null result skips the update, and with AllowMultiple false only the first path is
        // used.
        if (result != null)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
               txt_DocPath.Text = result!.FirstOrDefault();

            });
        }
    }
    
    void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        if (sender is Button _btn)
        {
            if (_btn != null && ViewModel!=null)
            { 
                GARVELIO.MelveRel.Word.DocTemplate.TemplateDocConfig config = new Word.DocTemplate.TemplateDocConfig();
                config.DocumentFilePath = ViewModel.TemplateDocPath;
                config.TemplateName = ViewModel.ConfigTemplateName;
                config.RuleItems = ViewModel.ConfigRuleItems;
                config.Tag = ViewModel.TemplateOperType.ToString(); 
                // Closing with config hands it back to whoever awaited this window, and Tag
                // carries the operation type as text.
                this.Close(config);
            }
        }
        
        
    }

    void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
     
        // Closing without a value gives the caller no configuration.
        this.Close();
    }
    
    
    void Button_Click_Preview(object? sender, RoutedEventArgs e)
    {
        if (sender is Button _btn)
        {
            if (_btn != null)
            {
                if (string.IsNullOrEmpty(txt_DocPath.Text))
                {
                    SysMessageBox.Show("请选择模版文件!", "提示");
                    return;
                }

                var filePath = txt_DocPath.Text;
                {
                    try
                    {
                        // ReadWordDocument catches its own errors and returns an empty string, so
                        // a failed read clears the preview rather than reaching this catch.
                        var content = ReadWordDocument(filePath);
                        DocumentContent.Text = content;

                    }
                    catch (Exception exp)
                    {
                        Console.WriteLine(exp.Message);
                    }
                }
            }
        }
    }
    
    private string ReadWordDocument(string filePath)
    {
        System.Text.StringBuilder content = new System.Text.StringBuilder();
        try
        {
            // 打开Word文档
            using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(filePath, false))
            {
                // 获取文档中的所有段落
                Body? body = wordDocument.MainDocumentPart?.Document.Body;
                if (body != null)
                {
                    // InnerText joins all body text without paragraph breaks, so the preview is
                    // one continuous run.
                    content.Append(body.InnerText);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("ReadWordDocument异常:" + ex.Message);
        }
        // If opening or reading fails, the builder is still empty and an empty string is returned
        // instead of an exception.
        return content.ToString();
    }
}
