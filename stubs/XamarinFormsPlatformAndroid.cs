// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init with the platform services that
// Xamarin.Forms core needs, the renderers' registration through Xamarin.Forms' own Registrar, and
// the renderer base classes for views, labels and entries over the Mono.Android stand-in's views.
// It is not the Android platform: nothing is drawn.
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sets the platform services and registers the renderers and dependencies that the
        /// loaded assemblies export.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal class AndroidPlatformServices : IPlatformServices
    {
        /// <summary>
        /// IsInvokeRequired is always false in this stub, and BeginInvokeOnMainThread runs the
        /// action at once on the caller's thread. Xamarin.Forms on Android checks for the main
        /// looper and posts to it.
        /// </summary>
        public bool IsInvokeRequired => false;

        /// <summary>
        /// The theme is fixed at Light here, whereas Xamarin.Forms reads it from the device's UI
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();

        /// <summary>
        /// Xamarin.Forms returns an Android ticker here. This stub throws, so any animation fails.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("Animations are not run.");

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            return BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Android's text sizes, in density-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 17;
                case NamedSize.Large:
                case NamedSize.Title:
                    return 22;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Xamarin.Forms looks up named Android colors, but this stub gives Color.Default for every
        /// name.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("No network.");

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage.");

        public void OpenUriAction(Uri uri) => throw new NotSupportedException("No browser.");

        /// <summary>
        /// The callback runs on a thread-pool timer thread. Xamarin.Forms posts it to the main
        /// looper instead.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null, interval, interval);
        }

        public void QuitApplication() => global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());

        /// <summary>
        /// This stub returns the renderer view's current width and height and ignores both
        /// constraints. Xamarin.Forms measures the native view against them.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var renderer = Platform.GetRenderer(view);
            return new SizeRequest(new Size(renderer.View.Width, renderer.View.Height));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        /// <summary>
        /// Creates the renderer that is registered for the element's type and hands it the
        /// element.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // Xamarin.Forms falls back to a default renderer when none is registered for the
            // element's type. This stub has no fallback.
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(BindableObject bindable)
        {
            return (IVisualElementRenderer)bindable.GetValue(RendererProperty);
        }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.SetValue(Platform.RendererProperty, null);
            }
            Element = (TElement)element;
            element.PropertyChanged += OnElementPropertyChanged;
            element.SetValue(Platform.RendererProperty, this);
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        /// <summary>
        /// A disposed renderer lets go of its element.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Element.SetValue(Platform.RendererProperty, null);
                Element = null;
            }
            base.Dispose(disposing);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Creates the native control for a new element and lays it out to the renderer's size.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
                AddView(Control);
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            Control?.Layout(0, 0, right - left, bottom - top);
        }
    }

    /// <summary>
    /// Copies the element's Text and FontSize to the control, and again when either changes.
    /// </summary>
    public abstract class TextViewRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView> where TView : View where TNativeView : TextView
    {
        protected TextViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                UpdateText();
                UpdateFontSize();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TextProperty.PropertyName)
            {
                UpdateText();
            }
            else if (e.PropertyName == FontSizeProperty.PropertyName)
            {
                UpdateFontSize();
            }
        }

        private void UpdateText() => Control.Text = (string)Element.GetValue(TextProperty);

        private void UpdateFontSize() => Control.SetTextSize(ComplexUnitType.Sp, (float)(double)Element.GetValue(FontSizeProperty));

        private protected abstract BindableProperty TextProperty { get; }

        private protected abstract BindableProperty FontSizeProperty { get; }
    }

    public class LabelRenderer : TextViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override TextView CreateNativeControl() => new TextView(Context);

        private protected override BindableProperty TextProperty => Label.TextProperty;

        private protected override BindableProperty FontSizeProperty => Label.FontSizeProperty;
    }

    public class EntryRenderer : TextViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        private protected override BindableProperty TextProperty => Entry.TextProperty;

        private protected override BindableProperty FontSizeProperty => Entry.FontSizeProperty;
    }
}
