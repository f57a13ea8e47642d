// Stand-in for the Android Support Library's AppCompat (Android.Support.V7.App): only what the app calls.
using System;
using Android.Content;

namespace Android.Support.V7.App
{
    /// <summary>
    /// Imitates AppCompat's activity and alert dialog builder; Create folds the title, message and
    /// button labels into one line and keeps both click handlers for a later press.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity { }

    public class AlertDialog : Android.App.Dialog
    {
        internal EventHandler<DialogClickEventArgs> Positive, Negative;

        AlertDialog(Context context) : base(context) { }

        public class Builder
        {
            readonly Context context;
            string title, message;
            string positiveText, negativeText;
            EventHandler<DialogClickEventArgs> positive, negative;

            public Builder(Context context) => this.context = context;

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }

            public Builder SetIcon(int iconId)
            {
                context.Device.Find(iconId);
                return this;
            }

            // This device has no back key, so every dialog is one that can't be cancelled.
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                positiveText = text;
                positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                negativeText = text;
                negative = handler;
                return this;
            }

            public AlertDialog Create() => new AlertDialog(context)
            {
                Text = $"{title} | {message} | [{positiveText}] [{negativeText}]",
                Positive = positive, Negative = negative,
            };
        }
    }
}
