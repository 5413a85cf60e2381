// Stands in for Xamarin.Forms' Android renderers: prints the shown page as numbered lines, takes commands from standard input and answers dialogs there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Console
{
    public class ConsoleScreen
    {
        class Row
        {
            public Action Tap;
            public Action<string> Type;
            public Action Swipe;
        }

        readonly Application app;
        readonly TextReader input;
        readonly TextWriter output;
        readonly AutoResetEvent ready = new AutoResetEvent(false);
        readonly Queue<(string Text, Action<string> Answer)> dialogs = new Queue<(string, Action<string>)>();
        readonly ConditionalWeakTable<ItemsView, List<(object Item, View View)>> realized = new ConditionalWeakTable<ItemsView, List<(object Item, View View)>>();
        readonly ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        List<Row> rows = new List<Row>();
        List<Page> shown = new List<Page>();
        List<Page> printedChain = new List<Page>();
        string printed;
        View swiped;
        bool acted;
        bool done = true;

        public ConsoleScreen(Application app, TextReader input = null, TextWriter output = null)
        {
            this.app = app;
            this.input = input ?? System.Console.In;
            this.output = output ?? System.Console.Out;
        }

        // Shows the app and takes commands until `quit` or the end of the input. Call on the main thread after ConsolePlatform.Init.
        public void Run()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
            {
                var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
                Ask($"[alert] {a.Title}: {a.Message}\n{Choices(buttons)}", line => a.SetResult(a.Accept != null && Pick(buttons, line) == a.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(b => b != null).ToList();
                Ask($"[choose] {a.Title}\n{Choices(buttons)}", line => a.SetResult(Pick(buttons, line) ?? a.Cancel));
            });
            // An empty line answers null, as Cancel does. Xamarin.Forms on Android gives the empty
            // string when OK is pressed over an empty box, and that answer cannot be entered here.
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
                Ask($"[prompt] {a.Title}: {a.Message} ({a.Placeholder}{(string.IsNullOrEmpty(a.InitialValue) ? "" : ", was " + a.InitialValue)}; empty line: {a.Cancel})",
                    line => a.SetResult(line.Length == 0 ? null : line)));
            ConsolePlatform.Loop.Idle += Refresh;
            new Thread(ReadInput) { IsBackground = true }.Start();
            ConsolePlatform.Loop.Post(_ => Refresh(), null);
            ConsolePlatform.Loop.Run();
        }

        void ReadInput()
        {
            while (ready.WaitOne())
            {
                var line = input.ReadLine();
                ConsolePlatform.Loop.Post(_ =>
                {
                    if (line == null)
                    {
                        ConsolePlatform.Loop.Quit();
                    }
                    else
                    {
                        done = true;
                        Command(line.Trim());
                    }
                }, null);
                if (line == null)
                {
                    return;
                }
            }
        }

        void Command(string line)
        {
            if (dialogs.Count > 0)
            {
                dialogs.Dequeue().Answer(line);
                if (dialogs.Count > 0)
                {
                    output.WriteLine(dialogs.Peek().Text);
                }
                acted = true;
                return;
            }
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.FirstOrDefault() ?? "";
            Row row = null;
            if ((command == "tap" || command == "type" || command == "swipe") && (words.Length < 2 || !int.TryParse(words[1], out int n) || (row = rows.ElementAtOrDefault(n - 1)) == null))
            {
                output.WriteLine($"no element {words.ElementAtOrDefault(1)}; `show` lists them");
                return;
            }
            acted = true;
            switch (command)
            {
                case "show":
                    printed = null;
                    break;
                case "tap" when row.Tap != null:
                    row.Tap();
                    break;
                case "type" when row.Type != null:
                    row.Type(words.ElementAtOrDefault(2) ?? "");
                    break;
                case "swipe" when row.Swipe != null:
                    row.Swipe();
                    break;
                case "tap":
                case "type":
                case "swipe":
                    output.WriteLine($"{words[1]} takes no {command}");
                    break;
                case "back":
                    Back();
                    break;
                case "quit":
                    ConsolePlatform.Loop.Quit();
                    break;
                default:
                    output.WriteLine("commands: show, tap N, type N text, swipe N, back, quit");
                    break;
            }
        }

        // Android's back button: it closes an open flyout; else the top page handles it, or else the top modal page is closed.
        void Back()
        {
            var flyout = printedChain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return;
            }
            var modals = app.MainPage?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (top != null && !top.SendBackButtonPressed())
            {
                if (top == app.MainPage)
                {
                    output.WriteLine("(back on the first page: the app would close)");
                }
                else
                {
                    app.MainPage.Navigation.PopModalAsync();
                }
            }
        }

        void Ask(string text, Action<string> answer)
        {
            dialogs.Enqueue((text, answer));
            if (dialogs.Count == 1)
            {
                output.WriteLine(text);
            }
        }

        static string Choices(List<string> buttons) => string.Join("  ", buttons.Select((b, i) => $"{i + 1}) {b}"));

        static string Pick(IList<string> choices, string line) =>
            int.TryParse(line, out int n) && n >= 1 && n <= choices.Count ? choices[n - 1] : choices.FirstOrDefault(c => string.Equals(c, line, StringComparison.OrdinalIgnoreCase));

        // At each idle moment: keep page appearance in step with what is shown, print the page when it changed or a command ran,
        // and let the next input line in once the last command's work is done.
        void Refresh()
        {
            KeepAppearance();
            var chain = Shown(false);
            if (!chain.SequenceEqual(printedChain) || acted)
            {
                acted = false;
                printedChain = chain;
                rows = new List<Row>();
                var lines = new List<string>();
                var leaf = chain.LastOrDefault();
                lines.Add($"== {leaf?.Title ?? leaf?.GetType().Name} ==");
                foreach (var page in chain)
                {
                    if (page is FlyoutPage flyout)
                    {
                        Add(lines, 0, "(menu)", () => flyout.IsPresented = !flyout.IsPresented);
                    }
                    foreach (var item in page.ToolbarItems)
                    {
                        Add(lines, 0, $"(toolbar) {item.Text}", ((IMenuItemController)item).Activate);
                    }
                    WalkPart(NavigationPage.GetTitleView(page), 0, lines);
                }
                if (leaf != null)
                {
                    Walk(leaf, 0, lines, false);
                }
                var text = string.Join("\n", lines);
                if (text != printed && dialogs.Count == 0)
                {
                    output.WriteLine(text);
                    printed = text;
                }
            }
            if (done)
            {
                done = false;
                ready.Set();
            }
        }

        // As a renderer does: pages that come on screen are attached and appear, pages that leave it disappear.
        // Tests call it at each idle moment of the main loop, without the printing and the input.
        public void KeepAppearance()
        {
            var now = Shown(true);
            foreach (var page in shown.Except(now).Reverse())
            {
                page.SendDisappearing();
            }
            foreach (var page in now.Except(shown))
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            shown = now;
        }

        // The pages on screen, outermost first: the top modal page (or the main page), then what each container shows.
        // With all, a flyout page counts its menu and its detail, both attached on Android; else the one in front.
        // With all, a popup page (Rg.Plugins.Popup, SfPopupLayout) is an overlay: the page under it stays on screen, as on Android.
        List<Page> Shown(bool all)
        {
            var list = new List<Page>();
            var modals = app.MainPage?.Navigation.ModalStack;
            var top = (modals?.Count ?? 0) - 1;
            for (; all && top >= 0 && IsPopup(modals[top]); top--)
            {
                AddShown(list, modals[top], all);
            }
            AddShown(list, top >= 0 ? modals[top] : app.MainPage, all);
            return list;
        }

        static bool IsPopup(Page page)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                if (type.Name == "PopupPage")
                {
                    return true;
                }
            }
            return false;
        }

        static void AddShown(List<Page> list, Page page, bool all)
        {
            if (page == null)
            {
                return;
            }
            list.Add(page);
            if (page is FlyoutPage flyout)
            {
                if (all || flyout.IsPresented)
                {
                    AddShown(list, flyout.Flyout, all);
                }
                if (all || !flyout.IsPresented)
                {
                    AddShown(list, flyout.Detail, all);
                }
            }
            else
            {
                AddShown(list, (page as IPageContainer<Page>)?.CurrentPage, all);
            }
        }

        void Add(List<string> lines, int depth, string text, Action tap = null, Action<string> type = null)
        {
            rows.Add(new Row { Tap = tap, Type = type });
            lines.Add($"{rows.Count,3} {new string(' ', depth * 2)}{text}");
        }

        // Prints an element and what it holds in tree order. Inside a tappable row, labels are summed up in the row's own line.
        void Walk(Element element, int depth, List<string> lines, bool inRow)
        {
            OpenOnFocus(element as VisualElement);
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps?.Count > 0)
            {
                Add(lines, depth, $"({Summary(element)})", () => taps.ForEach(t => t.SendTapped((View)element)));
                inRow = true;
                depth++;
            }
            switch (element)
            {
                case Label label:
                    if (!inRow && LabelText(label).Length > 0)
                    {
                        Add(lines, depth, LabelText(label));
                    }
                    return;
                case Button button:
                    Add(lines, depth, $"[{button.Text}]{Disabled(button)}", () => Click(button, () =>
                    {
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                    }));
                    return;
                case ImageButton button:
                    // Only Clicked is raised here. On Android, touching an ImageButton also raises
                    // Pressed and Released, as the Button case above does.
                    Add(lines, depth, $"[image {(button.Source as FileImageSource)?.File}]{Disabled(button)}", () => Click(button, ((IButtonController)button).SendClicked));
                    return;
                case Entry entry:
                    Add(lines, depth, $"entry ({entry.Placeholder}): {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}{(entry.IsReadOnly ? " (read-only)" : "")}", null, entry.IsReadOnly ? (Action<string>)null : text =>
                    {
                        entry.Text = text;
                        ((IEntryController)entry).SendCompleted();
                    });
                    return;
                case Editor editor:
                    Add(lines, depth, $"editor ({editor.Placeholder}): {editor.Text}{(editor.IsReadOnly ? " (read-only)" : "")}", null, editor.IsReadOnly ? (Action<string>)null : text =>
                    {
                        editor.Text = text;
                        ((IEditorController)editor).SendCompleted();
                    });
                    return;
                case SearchBar search:
                    Add(lines, depth, $"search ({search.Placeholder}): {search.Text}", null, text =>
                    {
                        search.Text = text;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    });
                    return;
                case Switch toggle:
                    Add(lines, depth, $"switch {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", () => Click(toggle, () => toggle.IsToggled = !toggle.IsToggled));
                    return;
                case WebView web:
                    Add(lines, depth, $"web page: {(web.Source as UrlWebViewSource)?.Url}");
                    return;
                case CheckBox check:
                    // The tap flips IsChecked even when the checkbox is disabled, since it does
                    // not go through Click as the button, image button and switch rows do. On
                    // Android, a disabled CheckBox takes no touch.
                    Add(lines, depth, $"checkbox {(check.IsChecked ? "[x]" : "[ ]")}", () => check.IsChecked = !check.IsChecked);
                    return;
                case Slider slider:
                    Add(lines, depth, $"slider {slider.Minimum}..{slider.Maximum}: {slider.Value}", null, text =>
                    {
                        // A finger drags the thumb through the values on the way.
                        var value = double.Parse(text);
                        slider.Value = (slider.Value + value) / 2;
                        slider.Value = value;
                    });
                    return;
                case Picker picker:
                    var choices = picker.Items.ToList();
                    Add(lines, depth, $"picker ({picker.Title}): {choices.ElementAtOrDefault(picker.SelectedIndex)}",
                        () => Ask($"[choose] {picker.Title}\n{Choices(choices)}", line => Select(picker, choices, line)),
                        line => Select(picker, choices, line));
                    return;
                case DatePicker date:
                    Add(lines, depth, $"date: {date.Date.ToString(date.Format)}", null, text => date.Date = DateTime.Parse(text));
                    return;
                case TimePicker time:
                    Add(lines, depth, $"time: {DateTime.Today.Add(time.Time).ToString(time.Format)}", null, text => time.Time = TimeSpan.Parse(text));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Add(lines, depth, "(busy)");
                    }
                    return;
                case View pad when pad.GetType().GetProperty("Strokes")?.GetValue(pad) is IList<IEnumerable<Point>> strokes:
                    // A signature pad (SignaturePad.Forms): each `type` draws one stroke through the points "x1,y1 x2,y2 ...".
                    Add(lines, depth, $"signature pad: {strokes.Count} strokes", null, text => strokes.Add(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(p => p.Split(',')).Select(p => new Point(double.Parse(p[0]), double.Parse(p[1]))).ToList()));
                    break;
                case ListView list:
                    WalkList(list, depth, lines);
                    return;
                case ItemsView items:
                    WalkItems(items, depth, lines);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth, lines, inRow);
            }
        }

        // As on Android, a picker that is asked to take focus (a hidden one too) opens its dialog; a time picker with a MinuteInterval keeps to its steps.
        void OpenOnFocus(VisualElement element)
        {
            if (!(element is Picker || element is DatePicker || element is TimePicker) || hooked.TryGetValue(element, out _))
            {
                return;
            }
            hooked.Add(element, null);
            element.FocusChangeRequested += (sender, e) =>
            {
                if (!e.Focus)
                {
                    return;
                }
                e.Result = true;
                switch (element)
                {
                    case Picker picker:
                        var choices = picker.Items.ToList();
                        Ask($"[choose] {picker.Title}\n{Choices(choices)}", line => Select(picker, choices, line));
                        break;
                    case DatePicker date:
                        Ask($"[date] (was {date.Date:d}; empty line: cancel)", line =>
                        {
                            if (DateTime.TryParse(line, out var value))
                            {
                                date.Date = value;
                            }
                        });
                        break;
                    case TimePicker time:
                        var step = time.GetType().GetProperty("MinuteInterval")?.GetValue(time) as int? ?? 0;
                        Ask($"[time] HH:mm{(step > 1 ? $", {step}-minute steps" : "")} (was {time.Time:hh\\:mm}; empty line: cancel)", line =>
                        {
                            if (TimeSpan.TryParse(line, out var value))
                            {
                                time.Time = step > 1 ? TimeSpan.FromMinutes(Math.Round(value.TotalMinutes / step) * step) : value;
                            }
                        });
                        break;
                }
            };
        }

        void WalkList(ListView list, int depth, List<string> lines)
        {
            var controller = (IListViewController)list;
            WalkPart(controller.HeaderElement, depth, lines);
            var groups = list.IsGroupingEnabled ? Enumerable.Range(0, list.TemplatedItems.Count).Select(g => ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(g)).ToList()
                : new List<ITemplatedItemsList<Cell>> { list.TemplatedItems };
            for (int g = 0; g < groups.Count; g++)
            {
                if (list.IsGroupingEnabled)
                {
                    WalkCell(groups[g].HeaderContent, depth, lines, null);
                }
                var cells = (IReadOnlyList<Cell>)groups[g];
                for (int i = 0; i < cells.Count; i++)
                {
                    int group = g, index = i;
                    var cell = cells[i];
                    WalkCell(cell, depth, lines, () => controller.NotifyRowTapped(group, index, null));
                }
            }
            WalkPart(controller.FooterElement, depth, lines);
        }

        void WalkCell(Cell cell, int depth, List<string> lines, Action tap)
        {
            // A cell appears when the list first shows it.
            if (!hooked.TryGetValue(cell, out _))
            {
                hooked.Add(cell, null);
                cell.SendAppearing();
            }
            switch (cell)
            {
                case TextCell text:
                    Add(lines, depth, $"({text.Text}{(string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail)})", tap);
                    break;
                case ViewCell view:
                    Add(lines, depth, $"({Summary(view.View)})", tap);
                    WalkPart(view.View, depth + 1, lines, true);
                    break;
                case SwitchCell toggle:
                    Add(lines, depth, $"{toggle.Text}: switch {(toggle.On ? "on" : "off")}", () => toggle.On = !toggle.On);
                    break;
                case EntryCell entry:
                    Add(lines, depth, $"{entry.Label} entry ({entry.Placeholder}): {entry.Text}", null, t => entry.Text = t);
                    break;
            }
        }

        // A CollectionView (or a list control built on one) shows each item through its template, realized once and bound to the item.
        void WalkItems(ItemsView items, int depth, List<string> lines)
        {
            var structured = items as StructuredItemsView;
            WalkPart(structured?.Header, depth, lines);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var views = realized.GetValue(items, _ => new List<(object, View)>());
            var unused = views.ToList();
            views.Clear();
            foreach (var item in source)
            {
                int found = unused.FindIndex(v => Equals(v.Item, item));
                if (found >= 0)
                {
                    views.Add(unused[found]);
                    unused.RemoveAt(found);
                    continue;
                }
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                var content = template?.CreateContent();
                var view = (content as ViewCell)?.View ?? content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                items.AddLogicalChild(view);
                views.Add((item, view));
            }
            unused.ForEach(v => items.RemoveLogicalChild(v.View));
            for (int i = 0; i < source.Count; i++)
            {
                var item = source[i];
                var selectable = items as SelectableItemsView;
                Action tap = selectable == null || selectable.SelectionMode == SelectionMode.None ? (Action)null
                    : selectable.SelectionMode == SelectionMode.Single ? () => selectable.SelectedItem = item
                    : () => selectable.SelectedItems = selectable.SelectedItems.Contains(item) ? selectable.SelectedItems.Where(x => x != item).ToList() : selectable.SelectedItems.Concat(new[] { item }).ToList();
                Add(lines, depth, $"({Summary(views[i].View)})", tap);
                // A list that offers swiping (the SfListView stand-in's SwipeItem) shows an item's swipe actions after `swipe N`.
                var swipe = items.GetType().GetMethod("SwipeItem");
                rows[rows.Count - 1].Swipe = swipe == null ? (Action)null : () => swiped = (View)swipe.Invoke(items, new[] { item });
                WalkPart(views[i].View, depth + 1, lines, true);
                if (swiped != null && swiped.BindingContext == item)
                {
                    WalkPart(swiped, depth + 1, lines);
                }
            }
            if (source.Count == 0)
            {
                WalkPart(items.EmptyView, depth, lines);
            }
            WalkPart(structured?.Footer, depth, lines);
        }

        void WalkPart(object part, int depth, List<string> lines, bool inRow = false)
        {
            if (part is Element element)
            {
                Walk(element, depth, lines, inRow);
            }
            else if (part != null)
            {
                Add(lines, depth, part.ToString());
            }
        }

        static string Summary(Element element)
        {
            var text = string.Join(" | ", Texts(element).Where(t => t.Length > 0));
            return text.Length > 0 ? text : $"{element.GetType().Name} {((element as Image)?.Source as FileImageSource)?.File}".Trim();
        }

        static IEnumerable<string> Texts(Element element) =>
            element is VisualElement visual && !visual.IsVisible ? Enumerable.Empty<string>()
            : element is Label label ? new[] { LabelText(label) }
            : ((IElementController)element).LogicalChildren.SelectMany(Texts);

        static string LabelText(Label label) => (label.FormattedText?.ToString() ?? label.Text ?? "").Replace("\n", " ").Trim();

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        void Click(VisualElement element, Action click)
        {
            if (element.IsEnabled)
            {
                click();
            }
            else
            {
                output.WriteLine("(disabled)");
            }
        }

        static void Select(Picker picker, List<string> choices, string line)
        {
            var choice = Pick(choices, line);
            if (choice != null)
            {
                picker.SelectedIndex = choices.IndexOf(choice);
            }
        }
    }
}
