/*
 * Posts the stored TP balance and transaction id for the user's mobile log id to the billing
 * endpoint as a form. The host is chosen by IxbeTro.MakeTryRequests, and Unity's WWW starts the
 * POST as soon as it is constructed.
 */
using System;
using UnityEngine;
using TALTETRA;

namespace TALTETRA
{
    public class RequestTPLog : Request
    {
        public RequestTPLog()
        {
        }

        public static void PostLog(Action<ResponseStatus,string> callback)
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", UserData.instance.platformMobileLogId);
            form.AddField("amount", Main.instance.TPbalance);
            form.AddField("transaction_id", Main.instance.TPtransactionID);
            form.AddField("platform", "and");

            string urlToPlatform = string.Empty;
            if (IxbeTro.MakeTryRequests)
            {
                urlToPlatform = "https://try-fairytale-fb.example";
            }
            else
            {
                urlToPlatform = "https://fairytale-fb.example";
            }
            WWW www = new WWW(urlToPlatform + "/mobile_billing_offer.php", form);
        }
    }
}
