// Stand-in for Mono.Android (the Android host): the Java base types, the activity and its host,
// resources read from the app's strings.xml and AndroidManifest.xml, views with their layout and
// touches, text measuring, typefaces and a media player that plays WAV files for their length.
// It is not Android: nothing is drawn, and no sound is heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Android renumbers the ids of library resources here; the app has no library resources,
        /// so its designer's ids stand as they are.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Process
    {
        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Environment.Exit(0);
            }
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px,
        Dip,
        Sp
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Pixels for each density-independent unit on the device's screen.
        /// </summary>
        public float Density { get; set; } = 2f;
    }
}

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        /// <summary>
        /// The installed app's AndroidManifest.xml, which the build copies beside the program; it
        /// is read once.
        /// </summary>
        internal static XElement Manifest => manifest.Value;

        /// <summary>
        /// The flags are ignored. An unknown package throws a plain Java.Lang.Exception here,
        /// unlike Android, which throws PackageManager.NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if ((string)Manifest.Attribute("package") != packageName)
            {
                throw new Java.Lang.Exception("Package not found: " + packageName);
            }
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = (string)Manifest.Attribute(AndroidNs + "versionName"),
                VersionCode = (int)Manifest.Attribute(AndroidNs + "versionCode")
            };
        }
    }
}

namespace Android.Content
{
    using Android.Content.PM;
    using Android.Content.Res;

    public class Context : Java.Lang.Object
    {
        private Resources resources;

        public Resources Resources => resources ??= new Resources(GetType().Assembly);
        public string PackageName => (string)PackageManager.Manifest.Attribute("package");
        public PackageManager PackageManager { get; } = new PackageManager();
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        /// <summary>
        /// Set for a screen that answers by itself: it gives its result data, or null when the
        /// user cancels. A screen without it stays open until the host closes it.
        /// </summary>
        internal Func<Intent> Answer { get; set; }

        /// <summary>
        /// What a screen hands back in its result.
        /// </summary>
        internal Java.Lang.Object Extra { get; set; }
    }
}

namespace Android.Content.Res
{
    using Android.Util;

    public class Resources : Java.Lang.Object
    {
        private readonly System.Reflection.Assembly app;

        public Resources(System.Reflection.Assembly app)
        {
            this.app = app;
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// Finds the name that the app's Resource.String gives the id and reads that string from
        /// Resources/values/strings.xml.
        /// </summary>
        public string GetString(int id)
        {
            var name = app.GetTypes()
                .Where(x => x.Name == "String" && x.DeclaringType?.Name == "Resource")
                .SelectMany(x => x.GetFields())
                .First(x => x.IsLiteral && (int)x.GetRawConstantValue() == id)
                .Name;
            var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml"));
            return strings.Root.Elements("string").First(x => (string)x.Attribute("name") == name).Value;
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        /// <summary>
        /// The app's context, set when the host launches the app's activity.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal ActivityHost Host { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// On Android, Finish makes the system pause, stop and destroy the activity. This stub only
        /// sets the flag, and ActivityHost.Finish runs those callbacks.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.Open(intent, requestCode);
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    /// <summary>
    /// The part of Android that runs one activity: it launches it, stops and restarts it, destroys
    /// it once it is finishing, and opens the screens that it starts for a result.
    /// </summary>
    public class ActivityHost
    {
        private readonly Stack<int> openScreens = new Stack<int>();

        public Activity Activity { get; private set; }

        /// <summary>
        /// Every screen that the activity opened, with its request code.
        /// </summary>
        public List<(int RequestCode, Intent Intent)> OpenedScreens { get; } = new List<(int RequestCode, Intent Intent)>();

        public void Launch(Activity activity)
        {
            Activity = activity;
            activity.Host = this;
            Application.Context = activity;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
        }

        public void Stop()
        {
            Activity.OnPause();
            Activity.OnStop();
        }

        public void Restart()
        {
            Activity.OnStart();
            Activity.OnResume();
        }

        /// <summary>
        /// Finishes the activity, unless it already is finishing, and destroys it.
        /// </summary>
        public void Finish()
        {
            Activity.Finish();
            Stop();
            Activity.OnDestroy();
        }

        /// <summary>
        /// Closes the screen opened last; the activity gets Canceled as its result.
        /// </summary>
        public void CloseScreen()
        {
            Activity.OnActivityResult(openScreens.Pop(), Result.Canceled, null);
        }

        internal void Open(Intent intent, int requestCode)
        {
            OpenedScreens.Add((requestCode, intent));
            if (intent.Answer == null)
            {
                openScreens.Push(requestCode);
                return;
            }
            // The screen answers after the call that opened it has returned, as on Android.
            System.Threading.Tasks.Task.Run(() =>
            {
                var data = intent.Answer();
                Activity.OnActivityResult(requestCode, data != null ? Result.Ok : Result.Canceled, data);
            });
        }
    }
}

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        LinearText = 64
    }

    public enum TypefaceStyle
    {
        Normal,
        Bold,
        Italic,
        BoldItalic
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        internal string FamilyName { get; }
        internal TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName, style);
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; }
        public float TextSize { get; set; } = 12f;
        public Align TextAlign { get; set; }
        public Typeface Typeface { get; set; } = Typeface.Default;
        internal Style PaintStyle { get; private set; }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        /// <summary>
        /// Each character is half as wide as the text size.
        /// </summary>
        public float MeasureText(string text)
        {
            return (text ?? string.Empty).Length * TextSize / 2;
        }
    }
}

namespace Android.Text
{
    using Android.Graphics;

    public class TextPaint : Paint
    {
        public TextPaint(PaintFlags flags) : base(flags)
        {
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal,
            AlignCenter,
            AlignOpposite
        }

        public abstract int Height { get; }
    }

    /// <summary>
    /// Wraps the text word by word to the width; each line is as high as 1.2 times the text size
    /// times the spacing multiplier, plus the spacing added.
    /// </summary>
    public class StaticLayout : Layout
    {
        private readonly int height;

        /// <summary>
        /// The alignment and includePad are ignored, and line height comes from the fixed 1.2
        /// factor rather than the font's metrics as on Android. For example, text size 10,
        /// multiplier 1, add 0 and three wrapped lines give Ceiling(3 × 12) = 36.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
        {
            var lines = 0;
            var line = string.Empty;
            foreach (var word in (source ?? string.Empty).Split(' '))
            {
                var wider = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && paint.MeasureText(wider) > width)
                {
                    lines++;
                    wider = word;
                }
                line = wider;
            }
            lines++;
            height = (int)Math.Ceiling(lines * (paint.TextSize * 1.2f * spacingMult + spacingAdd));
        }

        public override int Height => height;
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Content.Res;

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public int PointerCount { get; private set; }

        /// <summary>
        /// A one-finger event at (x, y) on the screen.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { Action = action, RawX = x, RawY = y, PointerCount = 1 };
        }
    }

    public class View : Java.Lang.Object
    {
        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; } = true;
        }

        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public bool IsLayoutRequested { get; private set; }
        public bool IsDirty { get; private set; }

        public float GetX() => Left + TranslationX;
        public float GetY() => Top + TranslationY;
        public void SetX(float x) => TranslationX = x - Left;
        public void SetY(float y) => TranslationY = y - Top;

        /// <summary>
        /// Places the view in its parent; a new size is reported to OnSizeChanged first.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r - l != Width || b - t != Height;
            int oldWidth = Width, oldHeight = Height;
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            IsLayoutRequested = false;
            if (Width != oldWidth || Height != oldHeight)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public void GetLocationOnScreen(int[] location)
        {
            var x = GetX();
            var y = GetY();
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                x += parent.GetX();
                y += parent.GetY();
            }
            location[0] = (int)x;
            location[1] = (int)y;
        }

        public void BringToFront()
        {
            Parent?.BringChildToFront(this);
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs();
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        /// <summary>
        /// A view with a long-click handler takes the touch.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return LongClick != null;
        }

        public void RequestLayout()
        {
            IsLayoutRequested = true;
            Parent?.RequestLayout();
        }

        public void Invalidate()
        {
            IsDirty = true;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        internal void BringChildToFront(View child)
        {
            children.Remove(child);
            children.Add(child);
        }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Graphics;
    using Android.Text;
    using Android.Util;

    public class TextView : Android.Views.View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public TextPaint Paint { get; } = new TextPaint(PaintFlags.AntiAlias);

        /// <summary>
        /// In pixels.
        /// </summary>
        public float TextSize => Paint.TextSize;

        public Typeface Typeface
        {
            get => Paint.Typeface;
            set => Paint.Typeface = value;
        }

        /// <summary>
        /// Sp is scaled by the density alone, unlike Android, which also applies the user's font
        /// scale.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            Paint.TextSize = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.Density;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Media
{
    public enum AudioContentType
    {
        Unknown,
        Speech,
        Music,
        Movie,
        Sonification
    }

    public enum AudioUsageKind
    {
        Unknown,
        Media,
        Game
    }

    public enum Stream
    {
        VoiceCall,
        System,
        Ring,
        Music
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public Stream LegacyStreamType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes attributes = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType)
            {
                attributes.ContentType = contentType;
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                attributes.LegacyStreamType = streamType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                attributes.Usage = usage;
                return this;
            }

            public AudioAttributes Build() => attributes;
        }
    }

    /// <summary>
    /// Plays a WAV file silently for the length of its data, then reports the completion unless
    /// it loops. The players not yet released are listed in Active.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }

        public static readonly List<MediaPlayer> Active = new List<MediaPlayer>();

        private readonly object lockObj = new object();
        private IOnPreparedListener preparedListener;
        private IOnCompletionListener completionListener;
        private Timer timer;
        private DateTime startedAt;
        private int position;

        public MediaPlayer()
        {
            lock (Active)
            {
                Active.Add(this);
            }
        }

        public bool Looping { get; set; }
        public bool IsPlaying { get; private set; }
        public string DataSource { get; private set; }
        public AudioAttributes AudioAttributes { get; private set; }
        public int Duration { get; private set; }
        public float Volume { get; private set; } = 1f;

        public int CurrentPosition
        {
            get
            {
                lock (lockObj)
                {
                    if (!IsPlaying)
                    {
                        return position;
                    }
                    var played = position + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds;
                    return Looping && Duration > 0 ? played % Duration : Math.Min(played, Duration);
                }
            }
        }

        public void SetAudioAttributes(AudioAttributes attributes) => AudioAttributes = attributes;
        public void SetOnPreparedListener(IOnPreparedListener listener) => preparedListener = listener;
        public void SetOnCompletionListener(IOnCompletionListener listener) => completionListener = listener;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new Java.IO.IOException("No such file: " + path);
            }
            DataSource = path;
        }

        /// <summary>
        /// Reads the length of the WAV data from the file's header, then reports a moment later, as
        /// Android does, that the player is prepared. Pause, Stop, Reset and Release drop the report.
        /// </summary>
        public void PrepareAsync()
        {
            var bytes = File.ReadAllBytes(DataSource);
            var byteRate = BitConverter.ToInt32(bytes, 28);
            var chunk = 12;
            while (Encoding.ASCII.GetString(bytes, chunk, 4) != "data")
            {
                chunk += 8 + BitConverter.ToInt32(bytes, chunk + 4);
            }
            Duration = (int)(BitConverter.ToInt32(bytes, chunk + 4) * 1000L / byteRate);
            position = 0;
            lock (lockObj)
            {
                timer?.Dispose();
                timer = new Timer(_ => preparedListener?.OnPrepared(this), null, 10, Timeout.Infinite);
            }
        }

        public void Start()
        {
            lock (lockObj)
            {
                startedAt = DateTime.UtcNow;
                IsPlaying = true;
                timer?.Dispose();
                if (!Looping)
                {
                    timer = new Timer(_ => Complete(), null, Math.Max(0, Duration - position), Timeout.Infinite);
                }
            }
        }

        public void Pause()
        {
            lock (lockObj)
            {
                position = CurrentPosition;
                IsPlaying = false;
                timer?.Dispose();
                timer = null;
            }
        }

        public void SeekTo(int msec)
        {
            var playing = IsPlaying;
            Pause();
            position = Math.Min(msec, Duration);
            if (playing)
            {
                Start();
            }
        }

        public void Stop()
        {
            Pause();
            position = 0;
        }

        public void Reset()
        {
            Stop();
            DataSource = null;
            Duration = 0;
        }

        public void Release()
        {
            Reset();
            lock (Active)
            {
                Active.Remove(this);
            }
        }

        /// <summary>
        /// The right volume is ignored, unlike Android, which sets each channel.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
            Volume = leftVolume;
        }

        private void Complete()
        {
            lock (lockObj)
            {
                if (!IsPlaying)
                {
                    return;
                }
                position = Duration;
                IsPlaying = false;
            }
            completionListener?.OnCompletion(this);
        }
    }
}
