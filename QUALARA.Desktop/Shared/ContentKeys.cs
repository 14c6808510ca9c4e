namespace QUALARA.Desktop.Shared
{
    /// <summary>
    /// Names of the popup bodies that Popup looks up by ShowPopupMessage.ContentKey.
    /// </summary>
    public enum ContentKeys
    {
        IncomingAlertsHelp,
        OutgoingAlertsHelp
    }
}
