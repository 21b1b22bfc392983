namespace Rainbow
{
    /// <summary>
    /// Steps of the sign-in chain, in their order; None until the first event arrives.
    /// </summary>
    public enum LoadStatus
    {
        None,
        FacebookIsNotLoggedIn,
        FacebookIsLoggedIn,
        LoadFacebookInfoComplete,
        LoadFacebookProfileComplete,
        LoadFacebookAppRequestComplete,
        LoadFacebookFriendComplete,
        FirebaseIsLoggedIn,
        LoadFirebaseSnapShotComplete,
        ShowFirebaseSnapshotUiWarning,
        LoadLocalDatabaseComplete,
        SaveCloudDatabaseComplete,
        LoadFirebaseFriendSnapshotComplete,
        Complete,
        CompleteUiHandle,
        FacebookLogInError
    }
}
