/*
 * Answers modal windows during a blocking call. Answer starts a 20 ms WinForms timer before
 * running the action. A modal window keeps pumping messages, so the timer ticks while it is open
 * and hands each newly seen window the next queued answer. Answers run through BeginInvoke so the
 * tick returns first. A failing answer cancels its window and is rethrown once the action ends.
 * Extra windows are cancelled, and an unused answer fails the test.
 */
namespace SoltaTia.Warehouse.Tests;

/// <summary>
/// Answers the modal windows (dialogs and message boxes) that an action opens, in order, as a user would.
/// </summary>
internal static class Dialogs
{
    public static List<string> Answer(Action action, params Action<Form>[] answers)
    {
        var pending = new Queue<Action<Form>>(answers);
        var captions = new List<string>();
        Exception? failure = null;
        Form? lastTop = null;
        var lastCount = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 20 };
        timer.Tick += (_, _) =>
        {
            var open = Application.OpenForms.Cast<Form>().ToList();
            var form = open.LastOrDefault(candidate => candidate.Modal && candidate.Visible);
            // A tick is skipped when both the topmost modal window and the number of open forms
            // are unchanged, so each window is answered once.
            if (form is null || (form == lastTop && open.Count == lastCount))
            {
                return;
            }

            lastTop = form;
            lastCount = open.Count;
            captions.Add(form.Text);
            if (pending.Count == 0)
            {
                // Windows with no answer left are still captioned, so the returned list shows
                // them.
                form.DialogResult = DialogResult.Cancel;
                return;
            }

            var answer = pending.Dequeue();
            form.BeginInvoke(new Action(() =>
            {
                try
                {
                    answer(form);
                }
                catch (Exception ex)
                {
                    // Only the first failure is kept and reported.
                    failure ??= ex;
                    form.DialogResult = DialogResult.Cancel;
                }
            }));
        };
        timer.Start();
        action();
        if (failure is not null)
        {
            throw new InvalidOperationException("Answering a window failed.", failure);
        }

        Assert.True(pending.Count == 0, $"Not every expected window opened. Seen: {string.Join(" | ", captions)}");
        return captions;
    }

    public static Action<Form> Yes => form => form.DialogResult = DialogResult.Yes;

    public static Action<Form> No => form => form.DialogResult = DialogResult.No;

    public static Action<Form> Ok => form => form.DialogResult = DialogResult.OK;

    public static Action<Form> Fill(params (string Field, string Value)[] values) => form =>
    {
        foreach (var (field, value) in values)
        {
            Field(form, field).Text = value;
        }

        PressOk(form);
    };

    public static Action<Form> Type(string text) => form =>
    {
        Find<TextBox>(form).Text = text;
        PressOk(form);
    };

    public static Action<Form> ChooseFile(string path) => form =>
    {
        // Takes the first combo box of exactly type ComboBox, since the GetType check leaves out
        // derived combos, with DropDown style. It then clicks the first button captioned Save or
        // Open.
        All(form).OfType<ComboBox>().First(combo => combo.GetType() == typeof(ComboBox) && combo.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        All(form).OfType<Button>().First(button => button.Text is "Save" or "Open").PerformClick();
    };

    public static Action<Form> Do(Action<Form> steps) => steps;

    public static Control Field(Form form, string name)
    {
        // Matches on AccessibleName, not on the control's Name or its label text.
        return All(form).First(control => control.AccessibleName == name);
    }

    public static T Find<T>(Form form) where T : Control
    {
        return All(form).OfType<T>().First();
    }

    public static DataGridViewCell Cell(DataGridViewRow row, string property)
    {
        return row.Cells.Cast<DataGridViewCell>().First(cell => cell.OwningColumn.DataPropertyName == property);
    }

    /// <summary>
    /// Returns the first button whose text matches exactly. First throws when none does.
    /// </summary>
    public static Button All(Form form, string buttonText)
    {
        return All(form).OfType<Button>().First(button => button.Text == buttonText);
    }

    public static void PressOk(Form form)
    {
        All(form).OfType<Button>().First(button => button.Text == "OK").PerformClick();
    }

    /// <summary>
    /// Walks the tree depth-first, each parent before its children.
    /// </summary>
    private static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
    }
}
