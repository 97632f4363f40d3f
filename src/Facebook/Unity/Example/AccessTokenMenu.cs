 /*
  * Draws one menu button that asks the mobile SDK to refresh the current access token and passes
  * the reply to HandleResult.
  */
 namespace Facebook.Unity.Example
{
    using Facebook.Unity;

    internal class AccessTokenMenu : MenuBase
    {
        protected override void GetGui()
        {
            if (this.Button("Refresh Access Token"))
            {
                FB.Mobile.RefreshCurrentAccessToken(HandleResult);
            }

        }
    }
}
