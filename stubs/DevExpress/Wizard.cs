// Stand-in for DevExpress.XtraWizard (WizardControl and its pages): a paged control with a title line and real
// Back/Next/Finish/Cancel buttons; page changes go through SelectedPageChanging (which may cancel or redirect) and
// SelectedPageChanged; Finish and Cancel close the form unless their handlers cancel.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
    public enum WizardStyle { Wizard97, WizardAero }
    public enum Direction { Forward, Backward }

    public class BaseWizardPage : Panel
    {
        bool _allowNext = true, _allowBack = true, _allowFinish = true, _allowCancel = true;

        public bool AllowNext { get => _allowNext; set { _allowNext = value; Changed(); } }
        public bool AllowBack { get => _allowBack; set { _allowBack = value; Changed(); } }
        public bool AllowFinish { get => _allowFinish; set { _allowFinish = value; Changed(); } }
        public bool AllowCancel { get => _allowCancel; set { _allowCancel = value; Changed(); } }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Changed();
        }

        void Changed() => (Parent as WizardControl)?.UpdateButtons();
    }

    public class WizardPage : BaseWizardPage
    {
    }

    public class WelcomeWizardPage : BaseWizardPage
    {
    }

    public class CompletionWizardPage : BaseWizardPage
    {
    }

    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction)
        {
            PrevPage = prevPage;
            Page = page;
            Direction = direction;
        }

        public BaseWizardPage PrevPage { get; }
        public BaseWizardPage Page { get; protected set; }
        public Direction Direction { get; }
    }

    /// <summary>Page may be set to another page to go there instead; Cancel stays on the current page.</summary>
    public class WizardPageChangingEventArgs : WizardPageChangedEventArgs
    {
        public WizardPageChangingEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) : base(prevPage, page, direction)
        {
        }

        public new BaseWizardPage Page { get => base.Page; set => base.Page = value; }
        public bool Cancel { get; set; }
    }

    public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);
    public delegate void WizardPageChangingEventHandler(object sender, WizardPageChangingEventArgs e);

    public class WizardPageCollection : Collection<BaseWizardPage>
    {
        readonly WizardControl _owner;

        internal WizardPageCollection(WizardControl owner) => _owner = owner;

        public void AddRange(BaseWizardPage[] pages)
        {
            foreach (var page in pages)
                Add(page);
        }

        protected override void InsertItem(int index, BaseWizardPage item)
        {
            base.InsertItem(index, item);
            _owner.PageAdded(item);
        }
    }

    /// <summary>
    /// Shows the selected page between a title line (the page's Text) and a row of buttons: BackButton, NextButton
    /// (hidden on the last page), FinishButton (shown on the last page) and CancelButton, each enabled by the
    /// selected page's AllowBack/AllowNext/AllowFinish/AllowCancel.
    /// </summary>
    public class WizardControl : Control, ISupportInitialize
    {
        readonly Label _title = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(10, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft };
        readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
        BaseWizardPage _selected;

        public WizardControl()
        {
            Pages = new WizardPageCollection(this);
            _title.Font = new Font(Font.FontFamily, Font.Size + 3, FontStyle.Bold);
            BackButton.Click += (s, e) => Step(-1);
            NextButton.Click += (s, e) => Step(1);
            FinishButton.Click += (s, e) => Conclude(FinishClick, DialogResult.OK, p => p.AllowFinish);
            CancelButton.Click += (s, e) => Conclude(CancelClick, DialogResult.Cancel, p => p.AllowCancel);
            _buttons.Controls.AddRange(new Control[] { CancelButton, FinishButton, NextButton, BackButton });
            Controls.Add(_title);
            Controls.Add(_buttons);
            UpdateButtons();
        }

        public Button BackButton { get; } = new Button { Name = "wizardBackButton", Text = "< Back" };
        public Button NextButton { get; } = new Button { Name = "wizardNextButton", Text = "Next >" };
        public Button FinishButton { get; } = new Button { Name = "wizardFinishButton", Text = "Finish" };
        public Button CancelButton { get; } = new Button { Name = "wizardCancelButton", Text = "Cancel" };

        public WizardPageCollection Pages { get; }
        public WizardStyle WizardStyle { get; set; }

        public string FinishText
        {
            get => FinishButton.Text;
            set => FinishButton.Text = value;
        }

        public event WizardPageChangingEventHandler SelectedPageChanging;
        public event WizardPageChangedEventHandler SelectedPageChanged;
        public event CancelEventHandler FinishClick;
        public event CancelEventHandler CancelClick;

        /// <summary>Setting it moves there through SelectedPageChanging, forward when the page comes later in Pages.</summary>
        public BaseWizardPage SelectedPage
        {
            get => _selected;
            set => ChangePage(value, Pages.IndexOf(value) > Pages.IndexOf(_selected) ? Direction.Forward : Direction.Backward);
        }

        void Step(int step)
        {
            var index = Pages.IndexOf(_selected) + step;
            if (_selected == null || !(step > 0 ? _selected.AllowNext : _selected.AllowBack) || index < 0 || index >= Pages.Count)
                return;
            ChangePage(Pages[index], step > 0 ? Direction.Forward : Direction.Backward);
        }

        void ChangePage(BaseWizardPage page, Direction direction)
        {
            var prev = _selected;
            if (page == null || page == prev)
                return;
            if (prev != null)
            {
                var changing = new WizardPageChangingEventArgs(prev, page, direction);
                SelectedPageChanging?.Invoke(this, changing);
                if (changing.Cancel || changing.Page == null || changing.Page == prev)
                    return;
                page = changing.Page;
            }
            _selected = page;
            foreach (var p in Pages)
                p.Visible = p == page;
            UpdateButtons();
            if (prev != null)
                SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(prev, page, direction));
        }

        void Conclude(CancelEventHandler handler, DialogResult result, Func<BaseWizardPage, bool> allowed)
        {
            if (_selected != null && !allowed(_selected))
                return;
            var e = new CancelEventArgs();
            handler?.Invoke(this, e);
            var form = FindForm();
            if (e.Cancel || form == null)
                return;
            form.DialogResult = result;
            form.Close();
        }

        internal void PageAdded(BaseWizardPage page)
        {
            if (!Controls.Contains(page))
                Controls.Add(page);
            if (_selected == null)
                ChangePage(page, Direction.Forward);
            else
                page.Visible = false;
            UpdateButtons();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is BaseWizardPage page)
            {
                page.Dock = DockStyle.Fill;
                page.BringToFront();
                page.Visible = page == _selected;
            }
        }

        internal void UpdateButtons()
        {
            var index = Pages.IndexOf(_selected);
            var last = index == Pages.Count - 1;
            _title.Text = _selected?.Text;
            BackButton.Enabled = index > 0 && _selected.AllowBack;
            NextButton.Visible = !last;
            NextButton.Enabled = _selected != null && _selected.AllowNext;
            FinishButton.Visible = last;
            FinishButton.Enabled = _selected != null && _selected.AllowFinish;
            CancelButton.Enabled = _selected == null || _selected.AllowCancel;
        }

        public void BeginInit() => SuspendLayout();

        public void EndInit()
        {
            ResumeLayout();
            UpdateButtons();
        }
    }
}
