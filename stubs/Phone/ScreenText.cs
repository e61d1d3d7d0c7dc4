// Part of the phone stand-in: what the phone's screen shows, as plain text. Instead of renderers
// drawing the page, this walks the visible elements in order and writes a line for each; every
// element a finger could use (button, tappable label or frame, list row, entry, switch, ...) gets a
// number, and the commands find it by that number or by its text. Runs on the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace PhoneStandIn
{
    // Something on the screen a command can use.
    public class Target
    {
        public int Number { get; set; }

        // The text it is found by.
        public string Text { get; set; }

        // The entry, switch, picker, ... it is, or null for something that is only tapped.
        public Element Element { get; set; }

        public Action Tap { get; set; }
    }

    public class ScreenText
    {
        // Views made from a CollectionView's item template, kept per item as a renderer keeps them.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private static readonly ConditionalWeakTable<Cell, object> _appeared = new ConditionalWeakTable<Cell, object>();

        private readonly List<string> _lines = new List<string>();

        public List<Target> Targets { get; } = new List<Target>();

        public string Text => string.Join(Environment.NewLine, _lines);

        public void Line(string text)
        {
            _lines.Add(text);
        }

        public void Show(Element element)
        {
            Walk(element, _lines);
        }

        public Target Add(string text, Element element, Action tap)
        {
            var target = new Target { Number = Targets.Count + 1, Text = text, Element = element, Tap = tap };
            Targets.Add(target);
            return target;
        }

        // The page under its title and, in a Shell, its location (the route "go" takes) and the
        // menu button when the bar shows one.
        public void Page(Page page, string location = null, string menuButton = null)
        {
            var title = Clean(page.Title);
            _lines.Add("# " + (title.Length > 0 ? title : "(no title)") + (location != null ? "  (" + location + ")" : ""));
            if (menuButton != null)
            {
                _lines.Add(menuButton);
            }
            var titleView = Shell.GetTitleView(page);
            if (titleView != null)
            {
                Show(titleView);
            }
            // A toolbar item shows its text, else its icon font glyph (such as {f0b0}).
            var toolbar = page.ToolbarItems.Select(t => (item: t, text: Clean(t.Text).Length > 0 ? Clean(t.Text) : Clean((t.IconImageSource as FontImageSource)?.Glyph)))
                .Where(t => t.text.Length > 0).ToList();
            if (toolbar.Count > 0)
            {
                _lines.Add("toolbar: " + string.Join("  ", toolbar.Select(t =>
                    Mark(Add(t.text, null, ((IMenuItemController)t.item).Activate), t.text))));
            }
            Show(page);
        }

        // The tabs of a Shell item or section, the current one marked with a star.
        public void Tabs<T>(IList<T> items, T current, Action<T> select) where T : BaseShellItem
        {
            var shown = items.Where(i => i.IsVisible).ToList();
            if (shown.Count < 2)
            {
                return;
            }
            _lines.Add("tabs: " + string.Join("  ", shown.Select(i =>
            {
                var title = Clean(i.Title);
                return Mark(Add(title, null, () => select(i)), title + (Equals(i, current) ? " *" : ""));
            })));
        }

        private void Walk(Element element, List<string> lines)
        {
            // Only IsVisible hides an element here. Zero opacity, a size of nothing, a place off
            // the screen or being covered by another view still leave it listed and usable, unlike
            // on a real screen.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View view && !(element is Button) && view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer))
            {
                // A tappable label, image, frame or layout: one line with its texts, or, when it
                // holds things tapped on their own, a line of its own above them.
                var target = Add(null, null, () => TapGestures(view));
                var inner = new List<string>();
                var targetsBefore = Targets.Count;
                WalkOwn(element, inner);
                if (Targets.Count == targetsBefore && inner.Count > 0)
                {
                    target.Text = string.Join(" | ", inner);
                    lines.Add(Mark(target, target.Text));
                    return;
                }
                target.Text = Name(view) ?? (view is Image image && image.Source is FileImageSource file ? "image " + file.File : "tap area");
                lines.Add(Mark(target, "(" + target.Text + ")"));
                lines.AddRange(inner);
                return;
            }
            WalkOwn(element, lines);
        }

        private void WalkOwn(Element element, List<string> lines)
        {
            switch (element)
            {
                case Label label:
                    var text = Clean(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                    if (text.Length > 0)
                    {
                        lines.Add(text);
                    }
                    return;
                case Button button:
                    AddTappable(lines, Clean(button.Text).Length > 0 ? Clean(button.Text) : Name(button) ?? "(button)", button, ((IButtonController)button).SendClicked);
                    return;
                case ImageButton imageButton:
                    AddTappable(lines, Name(imageButton) ?? "(image button)", imageButton, ((IButtonController)imageButton).SendClicked);
                    return;
                case Entry entry:
                    // A password shows as three dots whatever its length, where a phone's password
                    // field shows one dot for each character typed.
                    AddInput(lines, entry, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "•••" : entry.Text);
                    return;
                case Editor editor:
                    AddInput(lines, editor, editor.Text);
                    return;
                case Switch toggle:
                    AddField(lines, toggle, Name(toggle) ?? "switch", toggle.IsToggled ? "on" : "off");
                    return;
                case CheckBox checkBox:
                    AddField(lines, checkBox, Name(checkBox) ?? "check box", checkBox.IsChecked ? "[x]" : "[ ]");
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    AddField(lines, picker, picker.Title ?? Name(picker) ?? "picker", selected + " (choose: " + string.Join(", ", picker.Items) + ")");
                    return;
                case DatePicker datePicker:
                    AddField(lines, datePicker, Name(datePicker) ?? "date", datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "yyyy-MM-dd" : datePicker.Format));
                    return;
                case TimePicker timePicker:
                    AddField(lines, timePicker, Name(timePicker) ?? "time", DateTime.Today.Add(timePicker.Time).ToString("HH:mm"));
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        lines.Add("(busy)");
                    }
                    return;
                case ListView list:
                    ListRows(list, lines);
                    return;
                case ItemsView items:
                    ItemRows(items, lines);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    MapLines(map, lines);
                    return;
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, lines);
            }
        }

        private void ListRows(ListView list, List<string> lines)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
            {
                Walk(controller.HeaderElement, lines);
            }
            var cells = list.TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var index = i;
                // Each cell raises ItemAppearing only the first time it is walked, and every
                // templated cell counts as on screen, so none is ever out of view. A Xamarin.Forms
                // list renderer raises it as rows scroll into view, so a row can appear again
                // after it scrolls away.
                if (!_appeared.TryGetValue(cell, out _))
                {
                    _appeared.Add(cell, null);
                    list.SendCellAppearing(cell);
                }
                Row(lines, cell, () => controller.NotifyRowTapped(index, cell), Equals(cell.BindingContext, list.SelectedItem));
            }
            if (controller.FooterElement != null)
            {
                Walk(controller.FooterElement, lines);
            }
        }

        private void ItemRows(ItemsView itemsView, List<string> lines)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                {
                    if (emptyView.Parent == null)
                    {
                        itemsView.AddLogicalChild(emptyView);
                    }
                    Walk(emptyView, lines);
                }
                else if (itemsView.EmptyView != null)
                {
                    lines.Add(Clean(itemsView.EmptyView.ToString()));
                }
                return;
            }
            // Each item's view is made once and kept until the item leaves ItemsSource. A
            // CollectionView renderer recycles views for other items as the list scrolls and makes
            // views only for the rows it shows.
            var views = _itemViews.GetOrCreateValue(itemsView);
            foreach (var gone in views.Keys.Except(items).ToList())
            {
                itemsView.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }
            var selectable = itemsView as SelectableItemsView;
            foreach (var item in items)
            {
                if (!views.TryGetValue(item, out var view))
                {
                    var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                    var content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    itemsView.AddLogicalChild(view);
                    views[item] = view;
                }
                Action tap = null;
                if (selectable?.SelectionMode == SelectionMode.Single)
                {
                    tap = () => selectable.SelectedItem = item;
                }
                else if (selectable?.SelectionMode == SelectionMode.Multiple)
                {
                    tap = () =>
                    {
                        var selected = selectable.SelectedItems.ToList();
                        if (!selected.Remove(item))
                        {
                            selected.Add(item);
                        }
                        selectable.UpdateSelectedItems(selected);
                    };
                }
                var isSelected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems.Contains(item));
                RowOfView(lines, view, tap, isSelected);
            }
        }

        // A map as its pins (label, address, position) and the region it shows, as the map draws no
        // tiles here.
        private static void MapLines(Xamarin.Forms.Maps.Map map, List<string> lines)
        {
            foreach (var pin in map.Pins.ToList())
            {
                var texts = new[] { Clean(pin.Label), Clean(pin.Address) }.Where(t => t.Length > 0);
                lines.Add("pin: " + string.Join(" | ", texts) + " @ " + Degrees(pin.Position));
            }
            var region = map.VisibleRegion;
            if (region != null)
            {
                lines.Add("map: centre " + Degrees(region.Center) + ", radius " + (region.Radius.Meters / 1000).ToString("0.##", CultureInfo.InvariantCulture) + " km");
            }
        }

        private static string Degrees(Xamarin.Forms.Maps.Position position)
        {
            return position.Latitude.ToString("0.0000", CultureInfo.InvariantCulture) + ", " + position.Longitude.ToString("0.0000", CultureInfo.InvariantCulture);
        }

        private void Row(List<string> lines, Cell cell, Action tap, bool selected)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    RowOfView(lines, viewCell.View, tap, selected);
                    return;
                case TextCell textCell:
                    var text = string.Join(" | ", new[] { Clean(textCell.Text), Clean(textCell.Detail) }.Where(t => t.Length > 0));
                    lines.Add(Mark(Add(text, null, tap), text + (selected ? " *" : "")));
                    return;
                case SwitchCell switchCell:
                    AddField(lines, switchCell, Clean(switchCell.Text), switchCell.On ? "on" : "off");
                    return;
            }
        }

        // A list row as one line; without a tap (a list that selects nothing) it is not numbered.
        private void RowOfView(List<string> lines, View view, Action tap, bool selected)
        {
            if (!view.IsVisible)
            {
                return;
            }
            var target = tap != null ? Add(null, null, tap) : null;
            var inner = new List<string>();
            Walk(view, inner);
            var text = string.Join(" | ", inner);
            if (target == null)
            {
                if (text.Length > 0)
                {
                    lines.Add("- " + text);
                }
                return;
            }
            target.Text = text;
            lines.Add(Mark(target, text + (selected ? " *" : "")));
        }

        private void AddTappable(List<string> lines, string text, VisualElement element, Action tap)
        {
            var target = Add(text, element, tap);
            lines.Add(Mark(target, text + (element.IsEnabled ? "" : " (disabled)")));
        }

        // An entry or editor, named by its label else its placeholder; an empty one shows its
        // placeholder in brackets.
        private void AddInput(List<string> lines, InputView input, string text)
        {
            var placeholder = Clean(input.Placeholder);
            var name = Name(input) ?? placeholder;
            var shown = string.IsNullOrEmpty(text) && placeholder.Length > 0 && name != placeholder ? "(" + placeholder + ")" : text;
            AddField(lines, input, name, shown);
        }

        // An entry, switch, picker, ...: "[n] name: value".
        private void AddField(List<string> lines, Element element, string name, string value)
        {
            var target = Add(Clean(name), element, null);
            var disabled = element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : "";
            lines.Add(Mark(target, (target.Text.Length > 0 ? target.Text + ": " : "") + value + disabled));
        }

        /// <summary>
        /// One command fires every tap and click recognizer once and ignores NumberOfTapsRequired.
        /// On a phone, a recognizer that asks for two taps does nothing on a single tap.
        /// </summary>
        private static void TapGestures(View view)
        {
            foreach (var gesture in view.GestureRecognizers.ToList())
            {
                if (gesture is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                }
                else if (gesture is ClickGestureRecognizer click)
                {
                    click.SendClicked(view, ButtonsMask.Primary);
                }
            }
        }

        // What a screen reader would call it: its automation name, else the text of the label just
        // before it in its layout, else of the label just after it.
        private static string Name(VisualElement element)
        {
            var name = AutomationProperties.GetName(element);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return Clean(name);
            }
            // In a grid, the label on the same row names it (a switch in one column, its label in the next).
            if (element.Parent is Grid grid && grid.Children.OfType<Label>().FirstOrDefault(l => l.IsVisible && Grid.GetRow(l) == Grid.GetRow(element) && Clean(l.Text).Length > 0) is Label rowLabel)
            {
                return Clean(rowLabel.Text);
            }
            if (element.Parent is Layout<View> layout)
            {
                var index = layout.Children.IndexOf((View)element);
                foreach (var beside in new[] { index - 1, index + 1 })
                {
                    if (beside >= 0 && beside < layout.Children.Count && layout.Children[beside] is Label label && label.IsVisible && Clean(label.Text).Length > 0)
                    {
                        return Clean(label.Text);
                    }
                }
            }
            return null;
        }

        public static string Mark(Target target, string text)
        {
            return $"[{target.Number}] {text}";
        }

        // One line of text; an icon-font glyph (a private use character) shows as its code, such
        // as {f00c}.
        public static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var clean = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    clean.Append($" {{{(int)c:x4}}} ");
                    continue;
                }
                clean.Append(char.IsWhiteSpace(c) ? ' ' : c);
            }
            return string.Join(" ", clean.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
