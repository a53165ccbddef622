/*
 * Ways of loading: always, automatically with or without a prompt, or manually, numbered 0 to 3.
 */
namespace MelveRel.AppFrame.Interface
{
    public enum LoadMode
    {
        AlwaysLoad,
        AutoLoad,
        AutoLoadWithPrompt,
        ManualLoad,
    }
}
