// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init with the
// platform services Xamarin.Forms needs, ExportRenderer and the renderer registrar, base renderers
// that create their native controls, effects, and the activity that renders the app's MainPage.
// Xamarin.Forms itself is the real package.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using XF = Xamarin.Forms;
using XPA = Xamarin.Forms.Platform.Android;

[assembly: XF.ExportRenderer(typeof(XF.View), typeof(XPA.ViewRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Page), typeof(XPA.PageRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Image), typeof(XPA.ImageRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Label), typeof(XPA.LabelRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Entry), typeof(XPA.EntryRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Editor), typeof(XPA.EditorRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.Button), typeof(XPA.ButtonRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.ProgressBar), typeof(XPA.ProgressBarRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.WebView), typeof(XPA.WebViewRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.ListView), typeof(XPA.ListViewRenderer))]
[assembly: XF.ExportRenderer(typeof(XF.ViewCell), typeof(XPA.ViewCellRenderer))]

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            // A repeated Init only replaces Context.
            if (IsInitialized) return;
            // As Xamarin.Android preloads the app's assemblies, so that their ExportRenderer attributes are found.
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class AndroidPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Unlike Xamarin.Forms on Android, which checks whether the caller is on the main looper,
        /// this stub always reports that no invoke is needed.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public void BeginInvokeOnMainThread(Action action) => global::Android.OS.Looper.Post(action);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Every named font size is 14 here, unlike the platform, which gives each size its own
        /// value.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Native views are never measured here, so every size request comes back empty.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        /// <summary>
        /// Unlike the platform, a ticker, timers, hashing, streams, storage, opening a URI and
        /// quitting all throw here, so Xamarin.Forms animations and Device.StartTimer fail.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
            => new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer the registrar holds for the element (or a plain ViewRenderer), set to it.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new ViewRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;
        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => renderers.AddOrUpdate(element, renderer);
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView> { }

    /// <summary>Follows the element's properties and renders its logical children as child views; a removed
    /// child's renderer is disposed, and so are the children's when the renderer is.</summary>
    public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Detach();
            Element = (TElement)element;
            element.PropertyChanged += ElementPropertyChanged;
            element.IsPlatformEnabled = true;
            Platform.SetRenderer(element, this);
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            UpdateVisibility();
            element.EffectControlProvider = this;
            element.ChildAdded += ChildAdded;
            element.ChildRemoved += ChildRemoved;
            foreach (var child in ((IElementController)element).LogicalChildren) ChildAdded(element, new ElementEventArgs(child));
        }

        void Detach()
        {
            if (Element == null) return;
            Element.PropertyChanged -= ElementPropertyChanged;
            Element.ChildAdded -= ChildAdded;
            Element.ChildRemoved -= ChildRemoved;
        }

        protected override void Dispose(bool disposing)
        {
            if (Element != null)
                foreach (var child in ((IElementController)Element).LogicalChildren) ChildRemoved(Element, new ElementEventArgs(child));
            Detach();
            base.Dispose(disposing);
        }

        void UpdateVisibility() => Visibility = Element.IsVisible ? ViewStates.Visible : ViewStates.Invisible;

        void ChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child) AddView(Platform.CreateRendererWithContext(child, Context).View);
        }

        void ChildRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child && Platform.GetRenderer(child) is IVisualElementRenderer renderer)
            {
                RemoveView(renderer.View);
                renderer.Dispose();
            }
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName) UpdateVisibility();
            OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect) OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView> { public ViewRenderer(Context context) : base(context) { } }

    /// <summary>Base of the renderers that create their native control when the element is set.</summary>
    public abstract class ControlRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView> where TView : View where TNativeView : AView
    {
        protected ControlRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null) SetNativeControl((TNativeView)Activator.CreateInstance(typeof(TNativeView), Context));
            base.OnElementChanged(e);
        }
    }

    public class ImageRenderer : ControlRenderer<Image, global::Android.Widget.ImageView> { public ImageRenderer(Context context) : base(context) { } }
    public class LabelRenderer : ControlRenderer<Label, global::Android.Widget.TextView> { public LabelRenderer(Context context) : base(context) { } }
    public class EntryRenderer : ControlRenderer<Entry, global::Android.Widget.EditText> { public EntryRenderer(Context context) : base(context) { } }
    public class EditorRenderer : ControlRenderer<Editor, global::Android.Widget.EditText> { public EditorRenderer(Context context) : base(context) { } }
    public class ButtonRenderer : ControlRenderer<Button, global::Android.Widget.Button> { public ButtonRenderer(Context context) : base(context) { } }
    public class ProgressBarRenderer : ControlRenderer<ProgressBar, global::Android.Widget.ProgressBar> { public ProgressBarRenderer(Context context) : base(context) { } }
    public class WebViewRenderer : ControlRenderer<WebView, global::Android.Webkit.WebView> { public WebViewRenderer(Context context) : base(context) { } }

    /// <summary>One row per item, made by the cell renderer the registrar holds for the item's cell.</summary>
    public class ListViewRenderer : ControlRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // Unlike the platform ListView, which fills rows on demand through an adapter and
            // recycles them, this stub renders every item's cell at once and adds it as a child
            // view.
            foreach (var cell in ((ITemplatedItemsView<Cell>)e.NewElement).TemplatedItems)
                Control.AddView(Registrar.Registered.GetHandlerForObject<CellRenderer>(cell).GetCell(cell, null, Control, Context));
        }
    }

    public class PageRenderer : VisualElementRenderer<Page> { public PageRenderer(Context context) : base(context) { } }

    public abstract class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);
        protected abstract AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context);
    }

    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
            => Platform.CreateRendererWithContext(((ViewCell)item).View, context).View;
    }

    /// <summary>Renders the application's MainPage as its content; alerts wait for the host's answer.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        /// <summary>host: the alerts shown, answered with AlertArguments.SetResult.</summary>
        public readonly List<AlertArguments> Alerts = new List<AlertArguments>();

        protected void LoadApplication(Application application)
        {
            this.application = application;
            // Alerts are only recorded here; no dialog is shown, and the alert stays pending until
            // the host answers it.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
            SetContentView(Platform.CreateRendererWithContext(application.MainPage, this).View);
            application.SendStart();
        }

        protected override void OnPause() => application?.SendSleep();
        protected override void OnResume() => application?.SendResume();
    }
}
