// Stands in for the phone's Xamarin.Forms platform: the renderers. Nothing is drawn; the visible
// elements of the current page are listed as numbered text lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValsaTo.Host
{
    /// <summary>One numbered line of the screen.</summary>
    public sealed class ScreenItem
    {
        public int Number { get; internal set; }
        /// <summary>label, tap, button, span, entry, editor, switch, radio, picker, date, slider, plot, row, item, carousel, web, link, swipe, answer.</summary>
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public bool Enabled { get; internal set; } = true;
        internal Element Element;
        internal object Target;
        internal int Index;
        internal int Depth;
        internal int Line;

        public bool IsActionable => Kind != "label";

        public override string ToString()
        {
            string t = Text;
            switch (Kind)
            {
                case "label": break;
                case "tap": case "button": case "span": case "answer": t = "[" + t + "]"; break;
                case "link": t = "[link: " + t + "]"; break;
                case "entry": case "editor": t = "{" + t + "}"; break;
                case "row": t = "> " + t; break;
                case "item": t = "- " + t; break;
                case "swipe": t = "~ swipe: " + t; break;
                default: t = "<" + Kind + " " + t + ">"; break;
            }
            return $"{Number,3} {new string(' ', Math.Min(Depth, 8))}{t}{(Enabled ? "" : " (disabled)")}";
        }
    }

    /// <summary>A page a web view loaded by address, and what the user typed into its form fields (by name).</summary>
    sealed class WebPage
    {
        public string Url, Html;
        public readonly Dictionary<string, string> Typed = new Dictionary<string, string>();
    }

    /// <summary>A form of a loaded page: its address and its fields (name, value in the html) in order.</summary>
    sealed class WebForm
    {
        public WebPage Page;
        public string Action;
        public readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
    }

    /// <summary>A text field of a loaded page's form.</summary>
    sealed class WebInput
    {
        public WebPage Page;
        public string Name;
    }

    /// <summary>Walks the visible tree of a page into numbered items.</summary>
    sealed class TextScreen
    {
        static readonly FieldInfo tappedField = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
        readonly Dictionary<ItemsView, List<(object item, View view)>> realized = new Dictionary<ItemsView, List<(object, View)>>();
        readonly List<ScreenItem> items = new List<ScreenItem>();
        readonly List<string> lines = new List<string>();

        public List<ScreenItem> Items => items;
        /// <summary>The page each web view shows when it was set by address (HostDriver loads it).</summary>
        public readonly Dictionary<WebView, WebPage> WebPages = new Dictionary<WebView, WebPage>();

        public string Render(Page page, out List<ScreenItem> result)
        {
            items.Clear();
            lines.Clear();
            lines.Add("== " + Describe(page) + " ==");
            WalkPage(page, 0);
            result = new List<ScreenItem>(items);
            return string.Join("\n", lines);
        }

        static string Describe(Page page)
        {
            while (page is IPageContainer<Page> c && c.CurrentPage != null && c.CurrentPage != page) page = c.CurrentPage;
            return page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title);
        }

        void WalkPage(Page page, int depth)
        {
            if (page is IPageContainer<Page> c) { if (c.CurrentPage != null) WalkPage(c.CurrentPage, depth); return; }
            if (page.IsBusy) Add(new ScreenItem { Kind = "label", Text = "(busy)", Depth = depth });
            if (page is ContentPage cp && cp.Content != null) Walk(cp.Content, depth, null, true);
        }

        ScreenItem Add(ScreenItem item)
        {
            item.Number = items.Count + 1;
            item.Line = lines.Count;
            items.Add(item);
            lines.Add(item.ToString());
            return item;
        }

        /// <summary>sink: the tappable item whose caption collects the labels inside it.</summary>
        void Walk(Element e, int depth, ScreenItem sink, bool enabled)
        {
            if (e is VisualElement ve)
            {
                if (!ve.IsVisible || ve.Opacity <= 0) return;
                // InputTransparent is counted as disabled here. In Xamarin.Forms such an element
                // lets touches pass through to what lies beneath it. Because enabled is passed
                // down, the flag also reaches every child walked below.
                enabled = enabled && ve.IsEnabled && !ve.InputTransparent;
            }

            var view = e as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            if (taps.Count > 0 && !(sink != null && sink.Target is TapGestureRecognizer outer && taps.Any(t => SameTap(t, outer))))
            {
                // Neighbours doing the same on a tap (icon, text, chevron) make one item.
                var last = items.LastOrDefault();
                if (last != null && last.Kind == "tap" && last.Element?.Parent == view.Parent && last.Enabled == enabled && taps.Any(t => SameTap(t, (TapGestureRecognizer)last.Target)))
                    sink = last;
                else
                    sink = Add(new ScreenItem { Kind = "tap", Text = "", Element = view, Target = taps[0], Depth = depth, Enabled = enabled });
                if (e is Label tl) sink.Text = (sink.Text + " " + LabelText(tl)).Trim();
                else WalkChildren(e, depth + 1, sink, enabled);
                if (sink.Text == "") sink.Text = ImageName(view) ?? view.GetType().Name;
                RewriteLine(sink);
                return;
            }
            if (view != null && taps.Count == 0 && sink == null && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any())
                Add(new ScreenItem { Kind = "swipe", Text = string.Join(",", view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Select(s => s.Direction.ToString().ToLowerInvariant())), Element = view, Depth = depth, Enabled = enabled });

            switch (e)
            {
                case Label l:
                    var text = LabelText(l);
                    if (sink != null) { if (text != "") sink.Text = (sink.Text + " " + text).Trim(); }
                    else if (text != "") Add(new ScreenItem { Kind = "label", Text = text, Element = l, Depth = depth, Enabled = enabled });
                    if (l.FormattedText != null)
                        foreach (var span in l.FormattedText.Spans)
                        {
                            var st = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                            if (st != null) Add(new ScreenItem { Kind = "span", Text = Clean(span.Text), Element = l, Target = st, Depth = depth, Enabled = enabled });
                        }
                    return;
                case Button b:
                    Add(new ScreenItem { Kind = "button", Text = Clean(b.Text), Element = b, Depth = depth, Enabled = enabled });
                    return;
                case Entry en:
                    Add(new ScreenItem { Kind = "entry", Text = InputText(en.Text, en.Placeholder, en.IsPassword), Element = en, Depth = depth, Enabled = enabled });
                    return;
                case Editor ed:
                    Add(new ScreenItem { Kind = "editor", Text = InputText(ed.Text, ed.Placeholder, false), Element = ed, Depth = depth, Enabled = enabled });
                    return;
                case Switch sw:
                    Add(new ScreenItem { Kind = "switch", Text = sw.IsToggled ? "on" : "off", Element = sw, Depth = depth, Enabled = enabled });
                    return;
                case RadioButton rb:
                    Add(new ScreenItem { Kind = "radio", Text = (rb.IsChecked ? "(x) " : "( ) ") + Clean(rb.Content?.ToString()), Element = rb, Depth = depth, Enabled = enabled });
                    return;
                case Picker p:
                    var opts = string.Join(" ", p.Items.Select((s, i) => i + ":" + Clean(s)));
                    Add(new ScreenItem { Kind = "picker", Text = $"{Clean(p.Title)} = {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Clean(p.Items[p.SelectedIndex]) : "")} | {opts}", Element = p, Depth = depth, Enabled = enabled });
                    return;
                case DatePicker dp:
                    Add(new ScreenItem { Kind = "date", Text = dp.Date.ToString("yyyy-MM-dd"), Element = dp, Depth = depth, Enabled = enabled });
                    return;
                case Slider sl:
                    Add(new ScreenItem { Kind = "slider", Text = $"{sl.Value} ({sl.Minimum}..{sl.Maximum})", Element = sl, Depth = depth, Enabled = enabled });
                    return;
                // No camera runs, unlike the ZXing scanner view; the item only reports IsScanning.
                case ZXing.Net.Mobile.Forms.ZXingScannerView qr:
                    Add(new ScreenItem { Kind = "qr-scanner", Text = qr.IsScanning ? "scanning: scan <text>" : "off", Element = qr, Depth = depth, Enabled = enabled });
                    return;
                // Only the slices of PieSeries are listed. Any other OxyPlot series in the model
                // is left out, where PlotView would draw it.
                case OxyPlot.Xamarin.Forms.PlotView pv:
                    // The pie chart's slices: label and value each.
                    var slices = pv.Model?.Series.OfType<OxyPlot.Series.PieSeries>().SelectMany(s => s.Slices).ToList() ?? new List<OxyPlot.Series.PieSlice>();
                    Add(new ScreenItem { Kind = "plot", Text = "pie: " + string.Join(" | ", slices.Select(s => (Clean(s.Label) + " " + s.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Trim())), Element = pv, Depth = depth, Enabled = enabled });
                    return;
                case WebView wv:
                    WalkWeb(wv, depth, enabled);
                    return;
                case ListView lv:
                    WalkList(lv, depth, enabled);
                    return;
                case ItemsView iv:
                    WalkItems(iv, depth, enabled);
                    return;
            }
            WalkChildren(e, depth, sink, enabled);
        }

        void WalkChildren(Element e, int depth, ScreenItem sink, bool enabled)
        {
            IEnumerable<Element> children;
            switch (e)
            {
                case ScrollView sv: children = new[] { sv.Content }; break;
                case ContentView cv: children = new[] { cv.Content }; break;
                case Grid g:
                    int rows = Math.Max(1, g.RowDefinitions.Count);
                    // Overlays spanning several rows (popups, wait layers) come after the content they cover.
                    children = g.Children.Select((c, i) => (c, i))
                        .OrderBy(x => Grid.GetRowSpan(x.c) > 1 && Grid.GetRowSpan(x.c) >= rows ? 1 : 0)
                        .ThenBy(x => Grid.GetRowSpan(x.c) > 1 && Grid.GetRowSpan(x.c) >= rows ? 0 : Grid.GetRow(x.c))
                        .ThenBy(x => Grid.GetRowSpan(x.c) > 1 && Grid.GetRowSpan(x.c) >= rows ? 0 : Grid.GetColumn(x.c))
                        .ThenBy(x => x.i).Select(x => (Element)x.c);
                    break;
                case Layout<View> l: children = l.Children; break;
                default: children = e.LogicalChildren; break;
            }
            foreach (var c in children.ToList())
                if (c != null) Walk(c, depth, sink, enabled);
        }

        void WalkWeb(WebView wv, int depth, bool enabled)
        {
            string html = null;
            WebPage page = null;
            // No page is fetched or rendered, unlike the native WebView behind Xamarin.Forms on
            // Android. A UrlWebViewSource shows only its address unless WebPages holds html for
            // that exact Url. Script, style and head blocks are dropped without running.
            if (wv.Source is UrlWebViewSource u)
            {
                Add(new ScreenItem { Kind = "web", Text = u.Url, Element = wv, Depth = depth, Enabled = enabled });
                if (WebPages.TryGetValue(wv, out page) && page != null && page.Url == u.Url) html = page.Html;
            }
            else if (wv.Source is HtmlWebViewSource h) { html = h.Html ?? ""; Add(new ScreenItem { Kind = "web", Text = "html", Element = wv, Depth = depth, Enabled = enabled }); }
            if (html == null) return;
            // Links become items, and so do a loaded page's form fields and buttons; the rest is
            // the text with tags stripped.
            html = Regex.Replace(html, @"<(script|style|head)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            int pos = 0;
            WebForm form = null;
            // Only a, form, input and button tags become items. Any other form control, such as
            // select or textarea, appears only through the text left after tags are stripped.
            // Fields count only once a form tag has been seen on a page from WebPages.
            foreach (Match m in Regex.Matches(html, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>([\s\S]*?)</a>|<form\b[^>]*>|<input\b[^>]*>|<button\b[^>]*>([\s\S]*?)</button>", RegexOptions.IgnoreCase))
            {
                WebText(html.Substring(pos, m.Index - pos), depth + 1, enabled);
                pos = m.Index + m.Length;
                string tag = m.Value.ToLowerInvariant();
                if (m.Groups[1].Success)
                {
                    string href = System.Net.WebUtility.HtmlDecode(m.Groups[1].Value);
                    Add(new ScreenItem { Kind = "link", Text = Strip(m.Groups[2].Value) + " -> " + m.Groups[1].Value, Element = wv, Target = page != null ? Resolve(page, href) : href, Depth = depth + 1, Enabled = enabled });
                }
                else if (page == null) continue;
                else if (tag.StartsWith("<form")) form = new WebForm { Page = page, Action = Resolve(page, Attr(m.Value, "action")) };
                else if (form == null) continue;
                else if (tag.StartsWith("<input"))
                {
                    string name = Attr(m.Value, "name"), type = Attr(m.Value, "type").ToLowerInvariant();
                    if (name == "") continue;
                    form.Fields.Add(new KeyValuePair<string, string>(name, Attr(m.Value, "value")));
                    if (type == "hidden") continue;
                    page.Typed.TryGetValue(name, out var typed);
                    Add(new ScreenItem { Kind = "entry", Text = InputText(typed, Attr(m.Value, "placeholder"), type == "password"), Element = wv, Target = new WebInput { Page = page, Name = name }, Depth = depth + 1, Enabled = enabled });
                }
                else Add(new ScreenItem { Kind = "button", Text = Strip(m.Groups[3].Value), Element = wv, Target = form, Depth = depth + 1, Enabled = enabled });
            }
            WebText(html.Substring(pos), depth + 1, enabled);
        }

        static string Resolve(WebPage page, string href) => Uri.TryCreate(page.Url, UriKind.Absolute, out var b) && Uri.TryCreate(b, href.Trim(), out var a) ? a.AbsoluteUri : href;

        static string Attr(string tag, string name)
        {
            var m = Regex.Match(tag, @"\s" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
            return m.Success ? System.Net.WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : "";
        }

        void WebText(string html, int depth, bool enabled)
        {
            var t = Strip(html);
            if (t != "") Add(new ScreenItem { Kind = "label", Text = t, Depth = depth, Enabled = enabled });
        }

        static string Strip(string html) => Clean(System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")));

        void WalkList(ListView lv, int depth, bool enabled)
        {
            if (lv.Header is View hv) Walk(hv, depth, null, enabled);
            var list = lv.TemplatedItems;
            // Every templated row is listed, where Android's ListView creates cells only for rows
            // on screen. Cells other than a ViewCell with a View, a TextCell or its subclasses,
            // and a SwitchCell (an EntryCell, for example) show only as "#" and their 1-based
            // index.
            for (int i = 0; i < list.Count; i++)
            {
                var cell = list[i];
                var row = Add(new ScreenItem { Kind = "row", Text = "", Element = lv, Target = cell, Index = i, Depth = depth, Enabled = enabled && cell.IsEnabled });
                switch (cell)
                {
                    case ViewCell vc when vc.View != null: Walk(vc.View, depth + 1, row, row.Enabled); break;
                    case TextCell tc: row.Text = Clean(tc.Text + " " + tc.Detail); break;
                    case SwitchCell sc: row.Text = Clean(sc.Text) + (sc.On ? " (on)" : " (off)"); break;
                }
                if (row.Text == "") row.Text = "#" + (i + 1);
                RewriteLine(row);
            }
            if (lv.Footer is View fv) Walk(fv, depth, null, enabled);
        }

        void WalkItems(ItemsView iv, int depth, bool enabled)
        {
            var source = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (iv is StructuredItemsView siv && siv.Header is View hv) Walk(hv, depth, null, enabled);
            if (source.Count == 0)
            {
                if (iv.EmptyView is View ev) Walk(ev, depth, null, enabled);
                else if (iv.EmptyView != null) Add(new ScreenItem { Kind = "label", Text = Clean(iv.EmptyView.ToString()), Depth = depth, Enabled = enabled });
            }
            var carousel = iv as CarouselView;
            if (carousel != null && source.Count > 0 && carousel.CurrentItem == null)
            {
                int p = Math.Max(0, Math.Min(carousel.Position, source.Count - 1));
                carousel.SetValueFromRenderer(CarouselView.CurrentItemProperty, source[p]);
            }
            if (!realized.TryGetValue(iv, out var cache)) realized[iv] = cache = new List<(object, View)>();
            // Every item gets a view at once, unlike Android's CollectionView, which creates views
            // only for items on screen. A view is kept per index and reused while the same item
            // object stays at that index; otherwise the old view is removed as a logical child and
            // a new one is built from the template.
            for (int i = 0; i < source.Count; i++)
            {
                var item = source[i];
                View view = null;
                if (i < cache.Count && ReferenceEquals(cache[i].item, item)) view = cache[i].view;
                else
                {
                    if (i < cache.Count && cache[i].view != null) iv.RemoveLogicalChild(cache[i].view);
                    if (iv.ItemTemplate != null)
                    {
                        view = iv.ItemTemplate.SelectDataTemplate(item, iv).CreateContent() as View;
                        if (view != null) { view.BindingContext = item; iv.AddLogicalChild(view); }
                    }
                    if (i < cache.Count) cache[i] = (item, view); else cache.Add((item, view));
                }
                string mark = carousel != null ? (carousel.Position == i ? "* " : "") : (iv is SelectableItemsView s && s.SelectedItem == item ? "* " : "");
                var row = Add(new ScreenItem { Kind = carousel != null ? "carousel" : "item", Text = "", Element = iv, Target = item, Index = i, Depth = depth, Enabled = enabled });
                if (view != null) Walk(view, depth + 1, row, enabled);
                else row.Text = Clean(item?.ToString());
                row.Text = mark + (row.Text == "" ? "#" + (i + 1) : row.Text);
                RewriteLine(row);
            }
            if (iv is StructuredItemsView siv2 && siv2.Footer is View fv) Walk(fv, depth, null, enabled);
        }

        void RewriteLine(ScreenItem item) => lines[item.Line] = item.ToString();

        static bool SameTap(TapGestureRecognizer a, TapGestureRecognizer b)
            => ReferenceEquals(a, b) || (a.Command == b.Command && Equals(a.CommandParameter, b.CommandParameter) && Equals(tappedField?.GetValue(a), tappedField?.GetValue(b)));

        static string ImageName(View v)
        {
            var img = v as Image ?? (v as Layout<View>)?.Children.OfType<Image>().FirstOrDefault() ?? (v as ContentView)?.Content as Image;
            switch (img?.Source)
            {
                case FileImageSource f: return "image " + f.File;
                case UriImageSource u: return "image " + u.Uri;
                case null: return null;
                default: return "image";
            }
        }

        static string LabelText(Label l)
            => Clean(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);

        static string InputText(string text, string placeholder, bool password)
            => string.IsNullOrEmpty(text) ? "(" + Clean(placeholder) + ")" : password ? new string('*', text.Length) : Clean(text);

        /// <summary>One line; icon-font glyphs (private use area) shown as &lt;f00d&gt;.</summary>
        internal static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                if (ch >= '\uE000' && ch <= '\uF8FF') sb.Append('<').Append(((int)ch).ToString("x4")).Append('>');
                else if (ch == '\n' || ch == '\r' || ch == '\t') sb.Append(' ');
                else sb.Append(ch);
            }
            return Regex.Replace(sb.ToString(), @" {2,}", " ").Trim();
        }
    }
}
