namespace InfoBox
{
    /// <summary>The buttons a message box offers.</summary>
    public enum InformationBoxButtons
    {
        OK, Ok = OK,
        OKCancel, OkCancel = OKCancel,
        YesNo,
        YesNoCancel,
        OKOpenInLicenseCenter,
        User1
    }

    /// <summary>The icon of a message box.</summary>
    public enum InformationBoxIcon
    {
        None,
        Information, Asterisk = Information,
        Question,
        Warning, Exclamation = Warning,
        Error,
        CriticalError
    }

    /// <summary>The button the user pressed.</summary>
    public enum InformationBoxResult
    {
        None,
        OK, Ok = OK,
        Cancel,
        Yes,
        No,
        OpenInLicenseCenter,
        User1
    }

    /// <summary>Which button has the focus when the box opens.</summary>
    public enum InformationBoxDefaultButton
    {
        Button1,
        Button2,
        Button3
    }

    /// <summary>Whether the box shows a "don't ask again" check box.</summary>
    public enum InformationBoxCheckBox
    {
        None,
        Show
    }
}
