/*
 * Schedules local notifications when the app pauses or QuitGame runs, and cancels them all when it
 * resumes. Each text is a localized entry with '|'-separated variants, one chosen at random, and
 * the header depends on whether the system language is "ru". LifeRestored runs only with its
 * option on and lives not full; ComeBack schedules reminders at one, three and seven days.
 */
using UnityEngine;
using Garmerel.Native.Crossplatform;

public class NotificationDelegate : MonoBehaviour
{
  private void OnApplicationPause(bool pause)
  {
    if (pause)
    {
      LifeRestored();
      ComeBack();
    }
    else
    {
      Notification.CancelAll();
    }
  }

  public void QuitGame()
  {
    LifeRestored();
    ComeBack();
  }

  void LifeRestored()
  {
    if (UserData.instance.liveNotification && !UserData.instance.life.isFull)
    {
      var notificatioText = LocaleManager.instance.GetItem("notification-restore-life").Split('|');
      // Range(0, 10) yields 0 to 9, and the modulo keeps the index inside the variant count: with
      // three variants, 7 picks index 1.
      var message = notificatioText[Random.Range(0, 10) % notificatioText.Length];
    

      var header = "Чудеса: В мире сказок";
      if (Main.GetApplicationSystemLanguage() != "ru")
      {
        header = "Miracle Match 3";
      }

      // Delay is the time to the next increment plus one period for each further missing life:
      // count 2 of 5, period 600 and 120 left give 120 + 2*600 = 1320.
      Notification.Create(Notification.NotificationID.RESTORE_LIFE, LocaleManager.instance.GetItem("newNotification"), header,
        message, UserData.instance.life.GetTimeToNextAutoIncrement() + (UserData.instance.life.maxCount - UserData.instance.life.count - 1) * UserData.instance.life.autoIncrementPeriod);
      Debug.Log("Application Did Enter Background");
    }
  }

  void ComeBack(int secondsInterval = 60*60*24)
  {
    if (UserData.instance.mainNotification)
    {
      var header = "Чудеса: В мире сказок";
      if (Main.GetApplicationSystemLanguage() != "ru")
      {
        header = "Miracle Match 3";
      }

      string[] notificatioText = LocaleManager.instance.GetItem("notification-come-back1").Split('|');
      var message = notificatioText[Random.Range(0, 10) % notificatioText.Length];
      string localNotif = LocaleManager.instance.GetItem("newNotification");

      // If the first text resolves to "Undefined", none of the three reminders is scheduled.
      if (message != "Undefined")
      {
        Notification.Create(Notification.NotificationID.COMEBACK_1_DAY, 
          localNotif, header, message, 60*60*24);
        notificatioText = LocaleManager.instance.GetItem("notification-come-back2").Split('|');
        message = notificatioText[Random.Range(0, 10) % notificatioText.Length];
        Notification.Create(Notification.NotificationID.COMEBACK_3_DAY, 
          localNotif, header, message, 3*60*60*24);
        notificatioText = LocaleManager.instance.GetItem("notification-come-back3").Split('|');
        message = notificatioText[Random.Range(0, 10) % notificatioText.Length];
        Notification.Create(Notification.NotificationID.COMEBACK_7_DAY, 
          localNotif, header, message, 7*60*60*24);
      }
    }
  }
}
