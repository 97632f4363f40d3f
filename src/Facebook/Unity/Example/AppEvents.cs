 /*
  * Draws a button that logs an achievement-unlocked app event with a description parameter,
  * updates the status text and adds a log line that points to the app's analytics page.
  */
 namespace Facebook.Unity.Example
{
    using System.Collections.Generic;

    internal class AppEvents : MenuBase
    {
        protected override void GetGui()
        {
            if (this.Button("Log FB App Event"))
            {
                this.Status = "Logged FB.AppEvent";
                string logEvent = Facebook.Unity.AppEventName.AchievementUnlocked;
                // Left null, so no numeric value is sent with the event.
                System.Nullable<float> valueParam = null;
                var parameters = new Dictionary<string, object>()
                {
                    { AppEventParameterName.Description, "Clicked 'Log AppEvent' button" },
                };
                FB.LogAppEvent(logEvent, valueParam, parameters);
                LogView.AddLog("You may see results showing up at https://www.facebook.com/analytics/" + FB.AppId);
            }
        }
    }
}
