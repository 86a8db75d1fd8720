// Stand-in for the Android host (Mono.Android): no device behind it. The host (examples/Launch)
// or a test drives the lifecycle through Activity's public entry points and plays the user, as
// Android would; everything else is only what the app's code calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes { Kitkat = 19, M = 23, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q in this stub, while Android reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        /// <summary>The folder named by EXTERNAL_STORAGE, else one under the temp folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(
            System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE")
            ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard"));
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>The stand-in has one thread for the UI: a posted action runs at once.</summary>
    public class Handler
    {
        public Handler(Looper looper) { }

        public bool Post(Action action)
        {
            // Runs the action at once on the calling thread, while Android queues it for the
            // looper's thread.
            action();
            return true;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;

        Uri(string uri) { this.uri = uri; }

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => uri;
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        readonly Android.Print.PrintManager printManager = new Android.Print.PrintManager();

        /// <summary>The permissions the user has allowed.</summary>
        public ISet<string> GrantedPermissions { get; } = new HashSet<string>();
        /// <summary>The intents handed to StartActivity, in order.</summary>
        public IList<Intent> StartedActivities { get; } = new List<Intent>();

        public Permission CheckSelfPermission(string permission) =>
            GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// Only "print" gives a service in this stub, and any other name gives null, unlike
        /// Android.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == "print" ? printManager : null;

        /// <summary>
        /// Only records the intent, while Android would start the activity.
        /// </summary>
        public void StartActivity(Intent intent) => StartedActivities.Add(intent);

        public void StartService(Intent intent)
        {
            // Makes a new service on each call and starts it on the caller's thread with start id
            // 1 every time, while Android keeps one running instance and numbers each start.
            var service = (Service)Activator.CreateInstance(intent.ComponentType);
            service.OnStart(intent, 1);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { ComponentType = type; }

        public string Action { get; }
        public Type ComponentType { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Title { get; private set; }
        public Intent Target { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { Target = target, Title = title };
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    [Flags]
    public enum SoftInput { AdjustResize = 16 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }

        // The host's entry points: Android calls these as the activity comes and goes.
        public void Create(Bundle bundle) => OnCreate(bundle);
        public void Resume() => OnResume();
        public void Pause() => OnPause();
        public void Stop() => OnStop();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Only marks the activity as finishing, while Android would also pause, stop and destroy
        /// it.
        /// </summary>
        public void Finish() => IsFinishing = true;

        /// <summary>
        /// Runs at once on the calling thread, while Android posts the action when it is called off
        /// the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        /// <summary>The user taps Allow.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => GrantedPermissions.UnionWith(permissions);
    }

    public abstract class Service : Context
    {
        public virtual void OnStart(Intent intent, int startId) { }
    }

    public abstract class IntentService : Service
    {
        /// <summary>
        /// Each start gets its own thread-pool task, so intents may be handled at the same time,
        /// while Android's IntentService handles them one by one on a single worker thread.
        /// </summary>
        public override void OnStart(Intent intent, int startId) => Task.Run(() => OnHandleIntent(intent));

        protected abstract void OnHandleIntent(Intent intent);
    }

    public class AlertDialog
    {
        readonly Dictionary<string, EventHandler<DialogClickEventArgs>> buttons = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

        /// <summary>The dialogs shown, in order, for the user to answer.</summary>
        public static ConcurrentQueue<AlertDialog> Shown { get; } = new ConcurrentQueue<AlertDialog>();

        public string Message { get; private set; }

        /// <summary>The user taps the button with this text.</summary>
        public void Click(string text) => buttons[text](this, new DialogClickEventArgs());

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, handler);

            Builder SetButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[text] = handler;
                return this;
            }

            public AlertDialog Show()
            {
                Console.WriteLine("[dialog] " + dialog.Message + " (" + string.Join(" / ", dialog.buttons.Keys) + ")");
                Shown.Enqueue(dialog);
                return dialog;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>The texts of the toasts shown, in order.</summary>
        public static ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            Console.WriteLine("[toast] " + text);
            Shown.Enqueue(text);
        }
    }
}
