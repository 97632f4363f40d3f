 /*
  * Draws a button that requests app link data and, on mobile only, a second button that fetches
  * deferred app link data, with both replies going to HandleResult.
  */
 namespace Facebook.Unity.Example
{
    using Facebook.Unity;

    internal class AppLinks : MenuBase
    {
        protected override void GetGui()
        {
            if (this.Button("Get App Link"))
            {
                FB.GetAppLink(HandleResult);
            }

            // The check on Constants.IsMobile runs first, so off mobile the second button is never
            // drawn.
            if (Constants.IsMobile && this.Button("Fetch Deferred App Link"))
            {
                FB.Mobile.FetchDeferredAppLinkData(this.HandleResult);
            }
        }
    }
}
