// Stand-in of the phone's screen: a plain text renderer. It lists the visible items of the page,
// its control template and any popup or alert on top; what can be used is numbered.
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone;

/// <summary>
/// Something on the screen that can be used: tapped, typed into or switched.
/// </summary>
public sealed record Item(string Kind, string Text, object Target, object Layer, Action Use, Action<string> Type = null, bool Enabled = true);

/// <summary>
/// A choice the phone itself offers, such as the contact picker.
/// </summary>
public sealed record Choice(string Title, string[] Options, TaskCompletionSource<string> Result);

public sealed class Screen
{
    private static readonly ConditionalWeakTable<object, View> ItemViews = new();

    private readonly StringBuilder _text = new();
    private bool _numbered;
    private object _layer;

    public List<Item> Items { get; } = new();

    public string Text => _text.ToString();

    public static Screen Render(Page page, IReadOnlyList<object> overlays)
    {
        var screen = new Screen();
        var layers = new List<object> { page };
        layers.AddRange(overlays);
        for (var i = 0; i < layers.Count; i++)
        {
            screen._numbered = i == layers.Count - 1;
            screen._layer = layers[i];
            screen.RenderLayer(layers[i]);
        }

        return screen;
    }

    private void RenderLayer(object layer)
    {
        switch (layer)
        {
            case AlertArguments alert:
                _text.AppendLine("== alert");
                Line(alert.Title);
                Line(alert.Message);
                if (alert.Accept != null) Add("button", alert.Accept, alert, () => alert.SetResult(true));
                Add("button", alert.Cancel, (alert, false), () => alert.SetResult(false));
                break;
            case ActionSheetArguments sheet:
                _text.AppendLine("== action sheet");
                Line(sheet.Title);
                foreach (var button in sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null))
                    Add("button", button, (sheet, button), () => sheet.SetResult(button));
                break;
            case Choice choice:
                _text.AppendLine("== " + choice.Title);
                foreach (var option in choice.Options)
                    Add("tap", option, (choice, option), () => choice.Result.TrySetResult(option));
                break;
            case BasePopup popup:
                _text.AppendLine("== popup " + popup.GetType().Name);
                Walk(popup.Content, false, true);
                break;
            case PopupPage popupPage:
                _text.AppendLine("== popup " + popupPage.GetType().Name);
                Walk(popupPage, false, true);
                break;
            case Page page:
                // The page's background colour stands for the colours a screen shows.
                _text.AppendLine("== " + page.GetType().Name + (page.BackgroundColor.IsDefault ? string.Empty : " " + page.BackgroundColor.ToHex()));
                Walk(page, false, true);
                break;
        }
    }

    /// <summary>
    /// Only IsVisible and IsEnabled are checked, not sizes or scrolling. A view that a phone would
    /// clip or leave outside the visible area is still listed.
    /// </summary>
    private void Walk(Element element, bool inTap, bool enabled)
    {
        if (element is VisualElement visual)
        {
            if (!visual.IsVisible) return;
            enabled &= visual.IsEnabled;
        }

        switch (element)
        {
            case null:
                return;
            case Label label when label.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } labelTap && !inTap:
                Add("tap", TextOf(label) ?? TapName(labelTap, label), labelTap, () => labelTap.SendTapped(label), enabled: enabled);
                return;
            case Label label:
                if (!inTap) Line(TextOf(label));
                foreach (var span in label.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        Add("tap", Clean(span.Text), tap, () => tap.SendTapped(label), enabled: enabled);
                return;
            case Button button:
                // Only Clicked is raised, while a touch on an Android button also raises Pressed
                // and Released.
                Add("button", Clean(button.Text) ?? CommandName(button.Command, button), button, ((IButtonController)button).SendClicked, enabled: enabled);
                return;
            case Entry entry:
                var entryText = Clean(entry.Placeholder) ?? BindingPath(entry, Entry.TextProperty) ?? "entry";
                if (!string.IsNullOrEmpty(entry.Text)) entryText += " = " + entry.Text;
                // Typing replaces the whole text in one assignment, so TextChanged fires once and
                // Completed never fires. A phone keyboard changes the text per keystroke and sends
                // Completed on the return key.
                Add("entry", entryText, entry, null, text => entry.Text = text, enabled);
                return;
            case Switch toggle:
                Add("switch", (toggle.IsToggled ? "on" : "off"), toggle, () => toggle.IsToggled = !toggle.IsToggled, enabled: enabled);
                return;
            case ItemsView items:
                WalkItems(items, enabled);
                return;
        }

        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } viewTap && !inTap)
        {
            var text = LabelsText(view);
            Add("tap", text.Length > 0 ? text : TapName(viewTap, view), viewTap, () => viewTap.SendTapped(view), enabled: enabled);
            inTap = true;
        }

        foreach (var child in ((IElementController)element).LogicalChildren)
        {
            Walk(child, inTap, enabled);
        }
    }

    /// <summary>
    /// A collection view shows its header, then each group and item made from its templates, then
    /// its footer; a selectable item is used by selecting it.
    /// </summary>
    private void WalkItems(ItemsView itemsView, bool enabled)
    {
        var structured = itemsView as StructuredItemsView;
        var grouped = itemsView as GroupableItemsView;
        Walk(TemplatedView(structured?.Header, structured?.HeaderTemplate, itemsView), false, enabled);
        foreach (var entry in itemsView.ItemsSource ?? Array.Empty<object>())
        {
            var children = grouped?.IsGrouped == true ? (System.Collections.IEnumerable)entry : new[] { entry };
            if (grouped?.IsGrouped == true)
                Walk(TemplatedView(entry, grouped.GroupHeaderTemplate, itemsView), false, enabled);
            foreach (var item in children)
            {
                var view = TemplatedView(item, itemsView.ItemTemplate, itemsView);
                if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                {
                    var text = LabelsText(view);
                    Add("tap", text, item, () => selectable.SelectedItem = item, enabled: enabled);
                    Walk(view, true, enabled);
                }
                else
                {
                    Walk(view, false, enabled);
                }
            }
        }

        Walk(TemplatedView(structured?.Footer, structured?.FooterTemplate, itemsView), false, enabled);
    }

    private static View TemplatedView(object content, DataTemplate template, ItemsView parent)
    {
        if (content is View view)
        {
            if (view.Parent == null) view.Parent = parent;
            return view;
        }

        if (content == null || template == null) return null;
        // Each item object keeps one view for as long as it lives, and every item is rendered. A
        // CollectionView on Android instead recycles views as it scrolls and only shows those in
        // view.
        return ItemViews.GetValue(content, item =>
        {
            var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, parent) : template;
            var created = (View)chosen.CreateContent();
            created.BindingContext = item;
            created.Parent = parent;
            return created;
        });
    }

    /// <summary>
    /// The text of a tappable view: its visible labels, in order.
    /// </summary>
    private static string LabelsText(Element element) => string.Join(" / ", Labels(element).Select(TextOf).Where(t => t != null));

    private static IEnumerable<Label> Labels(Element element)
    {
        if (element is VisualElement { IsVisible: false }) yield break;
        if (element is Label label) yield return label;
        foreach (var child in ((IElementController)element).LogicalChildren)
            foreach (var inner in Labels(child))
                yield return inner;
    }

    private static string TextOf(Label label) =>
        Clean(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

    /// <summary>
    /// Drops icon-font glyphs (private use code points) and blank text.
    /// </summary>
    private static string Clean(string text)
    {
        var cleaned = new string((text ?? string.Empty).Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim();
        return cleaned.Length == 0 ? null : cleaned;
    }

    /// <summary>
    /// Names an item without text by the view-model command it is bound to.
    /// </summary>
    private static string CommandName(ICommand command, Element element)
    {
        for (var e = element; command != null && e != null; e = e.Parent)
        {
            var property = e.BindingContext?.GetType().GetProperties()
                .FirstOrDefault(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && ReferenceEquals(p.GetValue(e.BindingContext), command));
            if (property != null) return property.Name;
        }

        return "tap";
    }

    /// <summary>
    /// Names an entry without placeholder by the path its text is bound to.
    /// </summary>
    private static string BindingPath(BindableObject bindable, BindableProperty property)
    {
        var context = typeof(BindableObject).GetMethod("GetContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(bindable, new object[] { property });
        return (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path;
    }

    /// <summary>
    /// Names a tap without text or command by the handler of its Tapped event.
    /// </summary>
    private static string TapName(TapGestureRecognizer tap, Element element) =>
        tap.Command == null && typeof(TapGestureRecognizer).GetField("Tapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(tap) is Delegate handler
            ? handler.Method.Name
            : CommandName(tap.Command, element);

    private void Line(string text)
    {
        if (!string.IsNullOrWhiteSpace(text)) _text.AppendLine("    " + text.Replace("\n", " "));
    }

    private void Add(string kind, string text, object target, Action use, Action<string> type = null, bool enabled = true)
    {
        var label = $"{kind} {text}{(enabled ? string.Empty : " (disabled)")}";
        if (!_numbered)
        {
            _text.AppendLine("[-] " + label);
            return;
        }

        Items.Add(new Item(kind, text, target, _layer, use, type, enabled));
        _text.AppendLine($"[{Items.Count}] {label}");
    }
}
