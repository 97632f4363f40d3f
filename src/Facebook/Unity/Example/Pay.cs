/*
 * Facebook example menu that draws a product text field and a "Call Pay" button. Pressing the
 * button starts a canvas payment for the entered product, and the result goes to the inherited
 * HandleResult.
 */
using Facebook.Unity;
using igroProject;
using UnityEngine;

namespace Facebook.Unity.Example
{
    internal class Pay : MenuBase
    {
        private string payProduct = string.Empty;

        protected override void GetGui()
        {
            LabelAndTextField("Product: ", ref payProduct);

            if (Button("Call Pay"))
            {
                CallFBPay();
            }

            GUILayout.Space(10);
        }

        private void CallFBPay()
        {
            // Passes the product, the "purchaseitem" action and a quantity of 1, and leaves the
            // optional arguments null.
            FB.Canvas.Pay(this.payProduct, "purchaseitem", 1, null, null, null, null, null, this.HandleResult);
           
        }
    }
}
