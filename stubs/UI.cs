// Stand-in for the host's UI: control interfaces and plain controls that hold what is set,
// printed and changed by the runner (WorkflowRunner) as text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.UI
{
    public interface IGCUIControl { }

    public interface IGCExpandablePanel
    {
        void AddControl(IGCUIControl control);
        event KeyEventHandler KeyDown;
    }

    public interface IGCUIFactory
    {
        IApplication Application { get; }
        IGCStaticTextControl CreateStaticTextControl();
        IGCBitmapControl CreateBitmapControl();
        Bitmap GetWorkflowDividerImage();
        IGCRadioButtonGroupControl CreateRadioButtonGroupControl();
        IGCCheckBoxGroupControl CreateCheckBoxGroupControl();
        IGCComboBoxControl CreateComboBoxControl();
        IGCEditableTextControl CreateEditableTextControl();
        IGCUIControl CreateStaticVerticalSpacerControl(int height);
        MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type);
    }

    public interface IGCStaticTextControl : IGCUIControl
    {
        bool IsMultiLine { set; }
        NLSmartString StaticText { get; set; }
        NLSmartString StaticTextLabel { set; }
        int AutoWidth { set; }
        Color TextColor { set; }
        UIFontType TextFontType { set; }
        bool VisibleInLayoutButHide { get; set; }
    }

    public interface IGCBitmapControl : IGCUIControl
    {
        void SetBitmap(Bitmap bitmap, bool stretch, string name);
        Size Size { set; }
        Bitmap SmartBitmap { get; }
    }

    public interface IGCRadioButtonGroupControl : IGCUIControl
    {
        void AddRadioButton(NLSmartString text);
        int SelectedIndex { get; set; }
    }

    public delegate void ItemClickHandler(int index);

    public interface IGCCheckBoxGroupControl : IGCUIControl
    {
        int AddCheckBox(NLSmartString text);
        void SetChecked(int index, bool value);
        bool IsChecked(int index);
        event ItemClickHandler ItemClick;
    }

    public interface IGCComboBoxControl : IGCUIControl
    {
        NLSmartString LabelText { set; }
        void AddItem(NLSmartString item);
        void Clear();
        event EventHandler OnSelectedItemChanged;
        bool VisibleInLayout { set; }
        int SelectedIndex { get; set; }
        object SelectedItem { get; }
    }

    public interface IGCEditableTextControl : IGCUIControl
    {
        NLSmartString LabelText { set; }
        NLSmartString ValueText { get; set; }
        UIControlWidthType ValueWidthType { set; }
        bool Enabled { set; }
        bool UsePasswordMask { set; }
    }

    public enum UIControlWidthType { FromInputText }

    public enum UIFontType { ExpandablePanelSubTitle }

    public enum MessageBoxResultType { OK, Cancel, Yes, No }

    public enum MessageBoxType { OKCancel, YesNo }

    /// <summary>A control as the runner sees it: a line of text, and a value the user may give it.</summary>
    internal abstract class Control : IGCUIControl
    {
        public bool VisibleInLayout { get; set; } = true;

        /// <summary>The control's text, or null when there is nothing to show.</summary>
        public abstract string Describe();

        /// <summary>Applies the user's value; false when the control takes none or the value is wrong.</summary>
        public virtual bool Apply(string value) { return false; }

        protected static int ItemNumber(string value, int count)
        {
            int n;
            return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out n) && n >= 1 && n <= count ? n - 1 : -1;
        }
    }

    internal class StaticTextControl : Control, IGCStaticTextControl
    {
        public bool IsMultiLine { get; set; }
        public NLSmartString StaticText { get; set; } = NLSmartString.Empty;
        public NLSmartString StaticTextLabel { get; set; } = NLSmartString.Empty;
        public int AutoWidth { get; set; }
        public Color TextColor { get; set; }
        public UIFontType TextFontType { get; set; }
        public bool VisibleInLayoutButHide { get; set; }

        public override string Describe()
        {
            string[] parts = { StaticTextLabel.ToString(), StaticText.ToString() };
            string text = string.Join(": ", parts.Where(p => p.Length > 0));
            return text.Length == 0 ? null : text;
        }
    }

    internal class SpacerControl : Control
    {
        public override string Describe() { return null; }
    }

    internal class BitmapControl : Control, IGCBitmapControl
    {
        public Bitmap SmartBitmap { get; private set; }
        public Size Size { get; set; }

        public void SetBitmap(Bitmap bitmap, bool stretch, string name) { SmartBitmap = bitmap; }

        public override string Describe() { return "----------"; }
    }

    internal class RadioButtonGroupControl : Control, IGCRadioButtonGroupControl
    {
        private readonly List<NLSmartString> buttons = new List<NLSmartString>();

        public int SelectedIndex { get; set; } = -1;

        public void AddRadioButton(NLSmartString text) { buttons.Add(text); }

        public override string Describe()
        {
            return string.Join("  ", buttons.Select((b, i) => (i == SelectedIndex ? "(o) " : "( ) ") + (i + 1) + " " + b));
        }

        public override bool Apply(string value)
        {
            int index = ItemNumber(value, buttons.Count);
            if (index >= 0)
                SelectedIndex = index;
            return index >= 0;
        }
    }

    internal class CheckBoxGroupControl : Control, IGCCheckBoxGroupControl
    {
        private readonly List<NLSmartString> boxes = new List<NLSmartString>();
        private readonly List<bool> checkedBoxes = new List<bool>();

        public event ItemClickHandler ItemClick;

        public int AddCheckBox(NLSmartString text)
        {
            boxes.Add(text);
            checkedBoxes.Add(false);
            return boxes.Count - 1;
        }

        public void SetChecked(int index, bool value) { checkedBoxes[index] = value; }

        public bool IsChecked(int index) { return checkedBoxes[index]; }

        public override string Describe()
        {
            return string.Join("  ", boxes.Select((b, i) => (checkedBoxes[i] ? "[x] " : "[ ] ") + (i + 1) + " " + b));
        }

        /// <summary>Toggles the box the value numbers, then raises ItemClick.</summary>
        public override bool Apply(string value)
        {
            int index = ItemNumber(value, boxes.Count);
            if (index < 0)
                return false;
            checkedBoxes[index] = !checkedBoxes[index];
            if (ItemClick != null)
                ItemClick(index);
            return true;
        }
    }

    internal class ComboBoxControl : Control, IGCComboBoxControl
    {
        private readonly List<NLSmartString> items = new List<NLSmartString>();

        public NLSmartString LabelText { get; set; } = NLSmartString.Empty;
        public int SelectedIndex { get; set; } = -1;

        public object SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null; }
        }

        public event EventHandler OnSelectedItemChanged;

        public void AddItem(NLSmartString item) { items.Add(item); }

        public void Clear()
        {
            items.Clear();
            SelectedIndex = -1;
        }

        public override string Describe()
        {
            return LabelText + ": " + string.Join("  ", items.Select((item, i) => (i == SelectedIndex ? "*" : "") + (i + 1) + " " + item));
        }

        /// <summary>Selects the item the value numbers, then raises OnSelectedItemChanged.</summary>
        public override bool Apply(string value)
        {
            int index = ItemNumber(value, items.Count);
            if (index < 0)
                return false;
            SelectedIndex = index;
            if (OnSelectedItemChanged != null)
                OnSelectedItemChanged(this, EventArgs.Empty);
            return true;
        }
    }

    internal class EditableTextControl : Control, IGCEditableTextControl
    {
        public NLSmartString LabelText { get; set; } = NLSmartString.Empty;
        public NLSmartString ValueText { get; set; } = NLSmartString.Empty;
        public UIControlWidthType ValueWidthType { get; set; }
        public bool Enabled { get; set; } = true;
        public bool UsePasswordMask { get; set; }

        public override string Describe()
        {
            string value = UsePasswordMask ? new string('*', ValueText.ToString().Length) : ValueText.ToString();
            return LabelText + ": " + value + (Enabled ? "" : " (locked)");
        }

        public override bool Apply(string value)
        {
            if (Enabled)
                ValueText = NLSmartString.FromFixedText(value);
            return Enabled;
        }
    }

    internal class Panel : IGCExpandablePanel
    {
        public readonly List<Control> Controls = new List<Control>();
        public readonly WorkflowPanelTask Task;

        public Panel(WorkflowPanelTask task) { Task = task; }

        /// <summary>The runner sends no keys.</summary>
        public event KeyEventHandler KeyDown { add { } remove { } }

        public void AddControl(IGCUIControl control) { Controls.Add((Control)control); }
    }

    /// <summary>The UI factory of the runner: creates the controls, prints panels and messages, reads the user's lines.</summary>
    internal class ConsoleUI : IGCUIFactory
    {
        private readonly TextReader input;
        private readonly TextWriter output;
        private readonly object gate = new object();

        public ConsoleUI(IApplication application, TextReader input, TextWriter output)
        {
            Application = application;
            this.input = input;
            this.output = output;
        }

        public IApplication Application { get; private set; }

        public Panel Panel { get; set; }

        /// <summary>Whether the panel was printed since the last line was read.</summary>
        public bool PanelShown { get; private set; }

        public IGCStaticTextControl CreateStaticTextControl() { return new StaticTextControl(); }
        public IGCBitmapControl CreateBitmapControl() { return new BitmapControl(); }
        public Bitmap GetWorkflowDividerImage() { return new Bitmap(200, 2); }
        public IGCRadioButtonGroupControl CreateRadioButtonGroupControl() { return new RadioButtonGroupControl(); }
        public IGCCheckBoxGroupControl CreateCheckBoxGroupControl() { return new CheckBoxGroupControl(); }
        public IGCComboBoxControl CreateComboBoxControl() { return new ComboBoxControl(); }
        public IGCEditableTextControl CreateEditableTextControl() { return new EditableTextControl(); }
        public IGCUIControl CreateStaticVerticalSpacerControl(int height) { return new SpacerControl(); }

        public MessageBoxResultType ShowMessageBox(NLSmartString text, MessageBoxType type) { return Ask(text, type); }

        public void Say(string kind, object text)
        {
            lock (gate) output.WriteLine(kind + ": " + text);
        }

        /// <summary>Prints an exception that a command, a task or an event handler threw.</summary>
        public void Report(Exception e)
        {
            Say("exception", e.GetType().Name + ": " + e.Message);
        }

        public string ReadLine()
        {
            string line = input.ReadLine();
            PanelShown = false;
            if (line != null)
                Say(">", line);
            return line == null ? null : line.Trim();
        }

        /// <summary>Prints the question and reads yes/no (or ok/cancel); the end of input answers no.</summary>
        public MessageBoxResultType Ask(NLSmartString text, MessageBoxType type)
        {
            bool yesNo = type == MessageBoxType.YesNo;
            Say("question", text + (yesNo ? " (yes/no)" : " (ok/cancel)"));
            string answer = ReadLine();
            if (yesNo)
                return answer == "yes" ? MessageBoxResultType.Yes : MessageBoxResultType.No;
            return answer == "ok" ? MessageBoxResultType.OK : MessageBoxResultType.Cancel;
        }

        public void PrintPanel()
        {
            lock (gate)
            {
                PanelShown = true;
                for (int i = 0; i < Panel.Controls.Count; i++)
                {
                    string text = Panel.Controls[i].VisibleInLayout ? Panel.Controls[i].Describe() : null;
                    if (text != null)
                        output.WriteLine("  [" + (i + 1) + "] " + text);
                }
                WorkflowPanelTask task = Panel.Task;
                output.WriteLine("  buttons: " + (task.OkShown ? "ok" + (task.ActionText == null ? "" : " (" + task.ActionText + ")") : "")
                    + (task.CancelShown ? " cancel" : ""));
            }
        }

        /// <summary>Applies a line "N value" to control N; false when it names no control that takes the value.</summary>
        public bool Apply(string line)
        {
            int space = line.IndexOf(' ');
            int number;
            if (!int.TryParse(space < 0 ? line : line.Substring(0, space), out number) || number < 1 || number > Panel.Controls.Count)
                return false;
            Control control = Panel.Controls[number - 1];
            try
            {
                return control.VisibleInLayout && control.Apply(space < 0 ? string.Empty : line.Substring(space + 1));
            }
            catch (Exception e)
            {
                Report(e);
                return true;
            }
        }
    }
}
