namespace fmWPFApp
{
    /// <summary>How the main window was started: as the full application or as a dialog of another one.</summary>
    public enum StartupMode
    {
        HD,
        HDLG,
    }
}
