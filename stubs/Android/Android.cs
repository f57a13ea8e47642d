// Stand-in for Mono.Android: only the members that the app calls. The device they run on is
// Android.Device (Device.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    /// <summary>
    /// Imitates the Mono.Android members the app uses, sending inflation, posted work, dialogs and
    /// toasts to the Device that runs the activity, so that the Device can print the screen.
    /// </summary>
    public interface IJavaObject { }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content
{
    public class Context
    {
        internal readonly Device Device = Device.Current;
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        internal View Content;
        internal bool Finished;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }

        internal void Launch()
        {
            OnCreate(null);
            OnResume();
        }

        public void SetContentView(int layoutResID) => Content = Device.Inflate(layoutResID);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        /// <summary>
        /// Always posts the action, whereas Android runs it at once when called on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Device.Post(_ => action(), null);
        public void Finish() => Finished = true;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public FragmentManager FragmentManager => new FragmentManager(this);
    }

    public class Dialog
    {
        readonly Context context;
        internal string Text;

        public Dialog(Context context) => this.context = context;

        public bool IsShowing => context.Device.Dialogs.Contains(this);

        public void Show()
        {
            if (!IsShowing) context.Device.Dialogs.Add(this);
        }

        public void Dismiss() => context.Device.Dialogs.Remove(this);
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Text = message;

        // This device has no back key, so every dialog is one that can't be cancelled.
        public void SetCancelable(bool flag) { }
    }

    public class DatePickerDialog : Dialog
    {
        internal readonly IOnDateSetListener Listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            Listener = listener;
            Text = $"date picker {new DateTime(year, monthOfYear + 1, dayOfMonth):yyyy-MM-dd}";
        }

        public interface IOnDateSetListener : Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }
    }

    public class DialogFragment
    {
        public Activity Activity { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// Creates and shows the dialog at once and ignores the tag, whereas Android commits a
        /// fragment transaction and builds the dialog later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            OnCreateDialog(null).Show();
        }
    }

    public class FragmentManager
    {
        internal readonly Activity Activity;

        internal FragmentManager(Activity activity) => Activity = activity;
    }
}

namespace Android.Views
{
    public class View
    {
        internal int Id;
        internal string IdName, Background;

        public bool Enabled { get; set; } = true;
        public event EventHandler Click, LongClick, FocusChange;

        internal void Tap() => Click?.Invoke(this, EventArgs.Empty);
        internal void Hold() => LongClick?.Invoke(this, EventArgs.Empty);
        internal void Focus() => FocusChange?.Invoke(this, EventArgs.Empty);

        public void SetBackgroundResource(int resid) => Background = Device.Current.Find(resid);
        /// <summary>
        /// Does nothing, whereas Android plays the animation on the view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) { }

        public T FindViewById<T>(int id) where T : View => (T)All().FirstOrDefault(v => v.Id == id);

        // This view and those inside it, in layout order.
        internal IEnumerable<View> All() =>
            new[] { this }.Concat((this as ViewGroup)?.Children.SelectMany(c => c.All()) ?? Enumerable.Empty<View>());
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
    }

    public class LayoutInflater
    {
        readonly Context context;

        internal LayoutInflater(Context context) => this.context = context;

        /// <summary>
        /// Ignores root and never attaches the view to it, whereas Android's two-argument Inflate
        /// adds the view to a non-null root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => context.Device.Inflate(resource);
    }
}

namespace Android.Views.Animations
{
    public class Animation { }

    public static class AnimationUtils
    {
        /// <summary>
        /// Only checks that the id names an existing resource and never reads the animation's XML,
        /// whereas Android parses it.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            context.Device.Find(id);
            return new Animation();
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string text;

        public event EventHandler TextChanged;

        public string Text
        {
            get => text ?? "";
            set
            {
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class EditText : TextView
    {
        // Typing on this device replaces the whole text, so a selection changes nothing.
        public void SelectAll() { }
    }

    public class ImageView : View
    {
        internal string Image;

        public void SetImageResource(int resId) => Image = Device.Current.Find(resId);
    }

    public class RelativeLayout : ViewGroup { }

    public class DatePicker : View { }

    public class ListView : ViewGroup
    {
        BaseAdapter adapter;

        // As on Android, the list keeps the row count that it was last told of, and laying it out
        // when the adapter has another count without a notification throws.
        internal int Count;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.List = null;
                adapter = value;
                adapter.List = this;
                Count = adapter.Count;
            }
        }
    }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        internal ListView List;

        // The screen asks the adapter for its rows each time it is drawn.
        public void NotifyDataSetChanged()
        {
            if (List != null) List.Count = Count;
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly Context context;
        readonly string text;

        Toast(Context context, string text)
        {
            this.context = context;
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void Show() => context.Device.Toasts.Add(text);
    }
}
