namespace CldStn
{
    /// <summary>The icon of a MessageWnd.</summary>
    public enum IconType { INFO, WARNING, ERR }

    /// <summary>The buttons of a MessageWnd: OK, or OK and Cancel.</summary>
    public enum BtnType { BTN_OK, BTN_OK_CANCEL }
}
