namespace Rainbow
{
    /// <summary>
    /// Values kept in the local save file.
    /// </summary>
    public enum Tag
    {
        OpenLevel,
        Coin,
        SingleBooster,
        HorizontalBooster,
        VerticalBooster,
        ShowAd,
        SessionID,
        Star,
        Score
    }
}
