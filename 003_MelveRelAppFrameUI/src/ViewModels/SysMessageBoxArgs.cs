/*
 * Carries the settings for showing a message box: the owner window, body text, caption, the dialog
 * results to offer as buttons, and an optional image. Each value comes from an optional
 * constructor argument that defaults to null. Each of these five can be replaced afterwards
 * through its property.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace MelveRel.AppFrame.UI.ViewModels;

public class SysMessageBoxArgs
{
    private string caption;
    private SysDialogResult[] buttons;
    private int defaultButtonIndex;
    private Bitmap image;
    private string text;

    public string Caption
    {
        get { return this.caption; }
        set { this.caption = value; }
    }

    public SysDialogResult[] Buttons
    {
        get { return this.buttons; }
        set { this.buttons = value; }
    }

    public Bitmap Image
    {
        get { return this.image; }
        set { this.image = value; }
    }

    public string Text
    {
        get { return this.text; }
        set { this.text = value; }
    }
    
    public Window Owner { get; set; }

    public SysMessageBoxArgs(Window owner = null, string text = null, string caption = null,
        SysDialogResult[] buttons = null, Bitmap image = null)
    {
        this.caption = caption;
        this.buttons = buttons;
        Image = image;
        this.text = text;
        Owner = owner;
    }
}
