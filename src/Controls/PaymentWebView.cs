using System;
using Xamarin.Forms;

namespace Evvoto.Mobile.Core.XamarinForms.Controls
{
    /// <summary>
    /// Web view of the card payment page. The platform side hands each piece of data the page
    /// posts back to InvokeAction, which passes it to the action registered by the page.
    /// </summary>
    public class PaymentWebView : WebView
    {
        private Action<string> _action;

        public void RegisterAction(Action<string> callback) => _action = callback;

        public void InvokeAction(string data) => _action?.Invoke(data);
    }
}
