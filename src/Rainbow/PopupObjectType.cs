/*
 * Members take the implicit values 0 to 22 in declared order; Unity stores enum fields by that
 * number, so inserting or reordering entries here makes any already-serialized field name a
 * different popup.
 */
namespace Rainbow
{
    /// <summary>
    /// Which popup an entry of GameManager.PopupObjects is; one value per popup.
    /// </summary>
    public enum PopupObjectType
    {
        AskForLifePopup,
        ConnectingFacebookPopup,
        ConnectSuccessPopup,
        ConnectionFailedPopup,
        ConnectingStorePopup,
        DisconnectedPopup,
        FirebaseSnapshotUiWarningPopup,
        LevelTargetPopup,
        LosePopup,
        MenuBarGroup,
        NoMatchesPopup,
        OutOfMovePopup,
        PurchaseFailedPopup,
        PurchaseSuccessPopup,
        RatePopup,
        SettingPopup,
        ShopPopup,
        SingleBoosterPopup,
        HorizontalBoosterPopup,
        VerticalBoosterPopup,
        TargetMessagePopup,
        WinMessagePopup,
        WinPopup
    }
}
