// Stand-in of the phone's screen, as text. After each command, once the app is idle, it prints the visible page (the
// top modal page, else the menu when open, else the detail page) with each visible element in order: labels as
// text, numbered [n] buttons, entries, editors, switches, checkboxes, pickers, tappable list rows (group headers
// start with #), web view sources (the URL, or the HTML of the page's body), progress bars and a running activity
// indicator, then the alert or action sheet on screen.
// Commands, one a line (scriptable): tap N, type N text, pick N item, menu, back, answer TEXT, show, quit.
// The tests call the same operations as methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;

namespace FormsPlatform
{
    /// <summary>
    /// The phone's screen and touch input, as text.
    /// </summary>
    public sealed class TextScreen
    {
        private static readonly FieldInfo itemTappedField = typeof(ListView).GetField(nameof(ListView.ItemTapped), BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly List<object> targets = new List<object>();
        private readonly List<string> notes = new List<string>();
        private string lastScreen = "";

        internal TextScreen()
        {
        }

        /// <summary>
        /// The app on this screen.
        /// </summary>
        public Application App { get; internal set; }

        /// <summary>
        /// The addresses the app opened, in order.
        /// </summary>
        public List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// Adds a line (an opened address, an error) to the next screen.
        /// </summary>
        public void Note(string line)
        {
            lock (notes)
            {
                if (line.StartsWith("opened: "))
                {
                    Opened.Add(line.Substring(8));
                }
                notes.Add(line);
            }
        }

        /// <summary>
        /// Waits until the app is idle (see MainLoop.WaitIdle); an alert on screen counts as waiting for the user.
        /// </summary>
        public void WaitIdle()
        {
            if (!Platform.Loop.WaitIdle(() => Platform.Dialogs.Count > 0))
            {
                Note("(the app is still busy)");
            }
        }

        /// <summary>
        /// The screen as text, once the app is idle. While a loading indicator runs on the page, it waits up to five
        /// seconds more, as a person would: a load that the app starts without awaiting it is not seen by the loop.
        /// </summary>
        public string Show()
        {
            WaitIdle();
            for (int i = 0; i < 50 && Platform.Dialogs.Count == 0 && Platform.Loop.Invoke(IsLoading); i++)
            {
                Thread.Sleep(100);
                WaitIdle();
            }
            return Platform.Loop.Invoke(Render);
        }

        private bool IsLoading()
        {
            var lines = new List<string>();
            Render(VisiblePage(), lines);
            return lines.Contains("(busy...)");
        }

        /// <summary>
        /// The number [n] of the first element on the last screen whose text contains this text.
        /// </summary>
        public int Number(string text)
        {
            var match = Regex.Matches(lastScreen, @"\[(\d+)\] (.*?)(?= \| \[\d+\] |$)", RegexOptions.Multiline)
                .FirstOrDefault(m => m.Groups[2].Value.Contains(text));
            return match != null ? int.Parse(match.Groups[1].Value) : throw new ArgumentException($"no [n] with '{text}' on screen");
        }

        /// <summary>
        /// Taps element N: a button, a list row (selects it and raises ItemTapped), a view with a tap gesture, a
        /// switch or checkbox (toggles), an entry or editor (focuses it), a picker (lists its items).
        /// </summary>
        public string Tap(int n) => Do(n, target =>
        {
            switch (target)
            {
                case Button button:
                    var controller = (IButtonController)button;
                    controller.SendPressed();
                    controller.SendReleased();
                    controller.SendClicked();
                    break;
                case Row row:
                    if (row.Group < 0)
                    {
                        row.List.NotifyRowTapped(row.Index, row.Cell);
                    }
                    else
                    {
                        row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    }
                    break;
                case Switch toggle:
                    toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    break;
                case CheckBox checkBox:
                    checkBox.SetValueFromRenderer(CheckBox.IsCheckedProperty, !checkBox.IsChecked);
                    break;
                case InputView input:
                    Platform.SetFocus(input, true);
                    break;
                case Picker picker:
                    Note($"items of [{n}]: " + string.Join(" | ", picker.Items));
                    break;
                case View view:
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        gesture.SendTapped(view);
                    }
                    break;
            }
        });

        /// <summary>
        /// Types into entry or editor N: focuses it and replaces its text.
        /// </summary>
        public string Type(int n, string text) => Do(n, target =>
        {
            if (!(target is InputView input) || input is SearchBar)
            {
                throw new ArgumentException($"[{n}] is not an entry");
            }
            Platform.SetFocus(input, true);
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
            {
                text = text.Substring(0, input.MaxLength);
            }
            input.SetValueFromRenderer(InputView.TextProperty, text);
        });

        /// <summary>
        /// Picks the item with this text (any case) in picker N.
        /// </summary>
        public string Pick(int n, string item) => Do(n, target =>
        {
            if (!(target is Picker picker))
            {
                throw new ArgumentException($"[{n}] is not a picker");
            }
            int index = picker.Items.IndexOf(item);
            if (index < 0)
            {
                index = picker.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            }
            if (index < 0)
            {
                throw new ArgumentException($"[{n}] has no item '{item}'; items: " + string.Join(" | ", picker.Items));
            }
            picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
        });

        /// <summary>
        /// Opens the side menu (the swipe or the menu button of a master/detail page).
        /// </summary>
        public string Menu() => Do(() =>
        {
            var masterDetail = Pages(App.MainPage).OfType<MasterDetailPage>().FirstOrDefault()
                ?? throw new InvalidOperationException("the app has no side menu");
            masterDetail.SetValueFromRenderer(MasterDetailPage.IsPresentedProperty, true);
        });

        /// <summary>
        /// The back button: the top modal page may handle it, else it is popped; an open menu closes.
        /// </summary>
        public string Back() => Do(() =>
        {
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            var masterDetail = App.MainPage as MasterDetailPage;
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    App.MainPage.Navigation.PopModalAsync();
                }
            }
            else if (masterDetail != null && masterDetail.IsPresented)
            {
                masterDetail.SetValueFromRenderer(MasterDetailPage.IsPresentedProperty, false);
            }
            else if (!App.MainPage.SendBackButtonPressed())
            {
                throw new InvalidOperationException("nothing to go back to");
            }
        });

        /// <summary>
        /// Presses the button with this text on the alert or action sheet on screen.
        /// </summary>
        public string Answer(string text) => Do(() =>
        {
            var dialog = Platform.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no alert on screen");
            if (!dialog.Answer(text))
            {
                throw new ArgumentException($"the {dialog.Kind} has no button '{text}'");
            }
            Platform.Dialogs.Remove(dialog);
        }, dialogAllowed: true);

        /// <summary>
        /// Reads commands line by line and prints the screen after each, until quit or the end of the input.
        /// </summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Show());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                try
                {
                    string screen = Execute(parts);
                    if (screen == null)
                    {
                        return;
                    }
                    output.WriteLine(screen);
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException)
                {
                    output.WriteLine("?? " + e.Message);
                }
            }
        }

        private string Execute(string[] parts)
        {
            string rest = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "tap":
                    return Tap(int.Parse(parts[1]));
                case "type":
                    return Type(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : "");
                case "pick":
                    return Pick(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : "");
                case "menu":
                    return Menu();
                case "back":
                    return Back();
                case "answer":
                    return Answer(rest);
                case "show":
                    return Show();
                case "quit":
                    return null;
                default:
                    throw new ArgumentException("commands: tap N, type N text, pick N item, menu, back, answer TEXT, show, quit");
            }
        }

        private string Do(int n, Action<object> action) => Do(() =>
        {
            if (n < 1 || n > targets.Count)
            {
                throw new ArgumentException($"no [{n}] on screen");
            }
            var target = targets[n - 1];
            if (target is VisualElement element && !element.IsEnabled || target is Row row && !row.Cell.IsEnabled)
            {
                throw new InvalidOperationException($"[{n}] is disabled");
            }
            action(target);
        });

        /// <summary>
        /// Runs the command on the main loop (while an alert is up only its answer reaches the app) and returns the
        /// screen once the app is idle.
        /// </summary>
        private string Do(Action action, bool dialogAllowed = false)
        {
            WaitIdle();
            Platform.Loop.Invoke(() =>
            {
                if (!dialogAllowed && Platform.Dialogs.Count > 0)
                {
                    throw new InvalidOperationException("answer the " + Platform.Dialogs.Last().Kind + " first");
                }
                action();
            });
            return Show();
        }

        private static IEnumerable<Page> Pages(Page page)
        {
            yield return page;
            var children = page is MasterDetailPage masterDetail ? new[] { masterDetail.Master, masterDetail.Detail }
                : page is IPageContainer<Page> container ? new[] { container.CurrentPage } : new Page[0];
            foreach (var child in children.Where(c => c != null).SelectMany(Pages))
            {
                yield return child;
            }
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the main page; of a master/detail page the menu when it
        /// is open, else the detail; of a navigation or tabbed page its current page.
        /// </summary>
        private Page VisiblePage()
        {
            var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            while (true)
            {
                if (page is MasterDetailPage masterDetail)
                {
                    page = masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        private string Render()
        {
            targets.Clear();
            var text = new StringBuilder();
            lock (notes)
            {
                notes.ForEach(note => text.AppendLine(note));
                notes.Clear();
            }
            var page = VisiblePage();
            text.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
            var lines = new List<string>();
            Render(page, lines);
            foreach (var line in lines)
            {
                text.AppendLine(line);
            }
            var dialog = Platform.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                text.AppendLine($"** {dialog.Kind}: {dialog.Title}");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    text.AppendLine(dialog.Message);
                }
                text.AppendLine("answer: " + string.Join(" | ", dialog.Buttons));
            }
            lastScreen = text.ToString().TrimEnd().Replace("\r", "");
            return lastScreen;
        }

        private int Number(object target)
        {
            targets.Add(target);
            return targets.Count;
        }

        /// <summary>
        /// Adds the visible element's lines (one an element; list rows and tappable views on one line each).
        /// </summary>
        private void Render(Element element, List<string> lines)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is VisualElement rendered && !rendered.IsPlatformEnabled)
            {
                Platform.EnablePlatform(element);
            }
            if (element is View view && !(element is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                int n = Number(view);
                var inner = new List<string>();
                RenderContent(element, inner);
                lines.Add($"[{n}] " + (inner.Count == 0 ? "(tap)" : string.Join(" | ", inner)));
                return;
            }
            RenderContent(element, lines);
        }

        private void RenderContent(Element element, List<string> lines)
        {
            switch (element)
            {
                case ContentPage page:
                    Render(page.Content, lines);
                    break;
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (label.TextType == TextType.Html)
                    {
                        text = HtmlToText(text);
                    }
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        lines.Add(text);
                    }
                    break;
                case Button button:
                    string caption = !string.IsNullOrEmpty(button.Text) ? button.Text : (button.ImageSource as FileImageSource)?.File ?? "button";
                    lines.Add($"[{Number(button)}] ({caption})" + (button.IsEnabled ? "" : " disabled"));
                    break;
                case Entry entry:
                    string entryText = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    lines.Add($"[{Number(entry)}] entry {entry.Placeholder}: \"{entryText}\"" + (entry.IsEnabled && !entry.IsReadOnly ? "" : " disabled"));
                    break;
                case Editor editor:
                    lines.Add($"[{Number(editor)}] editor {editor.Placeholder}: \"{editor.Text}\"" + (editor.IsEnabled && !editor.IsReadOnly ? "" : " disabled"));
                    break;
                case Switch toggle:
                    lines.Add($"[{Number(toggle)}] switch " + (toggle.IsToggled ? "on" : "off"));
                    break;
                case CheckBox checkBox:
                    lines.Add($"[{Number(checkBox)}] checkbox " + (checkBox.IsChecked ? "[x]" : "[ ]"));
                    break;
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    lines.Add($"[{Number(picker)}] picker {picker.Title}: {selected}");
                    break;
                case ListView list:
                    RenderList(list, lines);
                    break;
                case WebView web:
                    if (web.Source is UrlWebViewSource url)
                    {
                        lines.Add("web: " + url.Url);
                    }
                    else if (web.Source is HtmlWebViewSource html)
                    {
                        var body = Regex.Match(html.Html ?? "", "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        lines.Add("web html: " + Regex.Replace(body.Success ? body.Groups[1].Value : html.Html ?? "", @"\s+", " ").Trim());
                    }
                    break;
                case ProgressBar bar:
                    lines.Add("bar " + bar.Progress.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        lines.Add("(busy...)");
                    }
                    break;
                case Layout layout:
                    foreach (var child in ((ILayoutController)layout).Children)
                    {
                        Render(child, lines);
                    }
                    break;
            }
        }

        /// <summary>
        /// One line a row; rows a tap reaches (the list selects or handles ItemTapped) are numbered.
        /// </summary>
        private void RenderList(ListView list, List<string> lines)
        {
            bool tappable = list.SelectionMode != ListViewSelectionMode.None || itemTappedField?.GetValue(list) != null;
            var items = list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    RenderCell(items[i], tappable ? new Row(list, -1, i, items[i]) : null, "", lines);
                }
                return;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
                RenderCell(group.HeaderContent, null, "# ", lines);
                for (int i = 0; i < group.Count; i++)
                {
                    RenderCell(group[i], tappable ? new Row(list, g, i, group[i]) : null, "", lines);
                }
            }
        }

        private void RenderCell(Cell cell, Row row, string prefix, List<string> lines)
        {
            var parts = new List<string>();
            if (cell is ViewCell viewCell)
            {
                Render(viewCell.View, parts);
            }
            else if (cell is TextCell textCell)
            {
                parts.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
            }
            if (row != null)
            {
                prefix = $"[{Number(row)}] ";
            }
            if (row != null || parts.Count > 0)
            {
                lines.Add(prefix + string.Join(" | ", parts));
            }
        }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html ?? "", @"<br\s*/?>|</p>|</div>|</li>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }

        /// <summary>
        /// A list row: the list, the group (-1 when not grouped), the index in it and its cell.
        /// </summary>
        private sealed class Row
        {
            public Row(ListView list, int group, int index, Cell cell)
            {
                List = list;
                Group = group;
                Index = index;
                Cell = cell;
            }

            public ListView List { get; }

            public int Group { get; }

            public int Index { get; }

            public Cell Cell { get; }
        }
    }
}
