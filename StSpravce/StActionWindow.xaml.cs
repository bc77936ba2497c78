/*
 * Builds a localized dialog for a long-running action. The constructor fills the title, intro and
 * close button from language keys and applies the theme. Callers then append paragraphs and
 * checkboxes to the body, report progress and show a colored result line. Setting Busy disables
 * the primary button and, when a CancelRequested handler is set, turns the close button into a
 * cancel button. While busy, both the close button and closing the window invoke that handler
 * instead of closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalraRa;

namespace StSpravce
{
    public partial class StActionWindow : Window
    {
        bool _bBusy;
        /// <summary>
        /// Invoked when the user tries to close while busy; if it is null, the close button is
        /// disabled during busy work and closing the window is simply refused.
        /// </summary>
        public Action CancelRequested;

        public StActionWindow(string _sTitleKey, string _sIntroKey)
        {
            InitializeComponent();
            Title = StSpravceLng.Get(_sTitleKey);
            TitleText.Text = Title;
            IntroText.Text = StSpravceLng.Get(_sIntroKey);
            CloseButton.Content = StSpravceLng.Get("spr_close");
            Closing += OnClosing;
            StTheme.Apply(this);
        }

        public bool Busy
        {
            get
            {
                return _bBusy;
            }
            set
            {
                _bBusy = value;
                PrimaryButton.IsEnabled = !value;
                // Assign CancelRequested before setting Busy, because the button label and its
                // enablement are read only when Busy changes.
                CloseButton.Content = StSpravceLng.Get(value && CancelRequested != null ? "spr_cancel" : "spr_close");
                CloseButton.IsEnabled = !value || CancelRequested != null;
            }
        }

        /// <summary>0 = běžný text, 1 = úspěch, 2 = chyba.</summary>
        public void Say(string _sText, int _iKind = 0)
        {
            ResultText.Text = _sText ?? "";
            ResultText.Visibility = string.IsNullOrEmpty(_sText) ? Visibility.Collapsed : Visibility.Visible;
            // Any kind other than 1 or 2 falls back to the plain value brush.
            ResultText.Foreground = (Brush)FindResource(_iKind == 2 ? "StError" : _iKind == 1 ? "StOk" : "StValue");
        }

        public TextBlock Para(string _sText, bool _bHint = false)
        {
            var _oP = new TextBlock
            {
                Text = _sText,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            };
            if (_bHint)
            {
                _oP.Style = (Style)FindResource("StHint");
            }
            else
            {
                _oP.Foreground = (Brush)FindResource("StValue");
            }
            Body.Children.Add(_oP);
            return _oP;
        }

        public CheckBox Check(string _sText, bool _bOn)
        {
            var _oC = new CheckBox { Content = _sText, IsChecked = _bOn, Margin = new Thickness(0, 2, 0, 6) };
            Body.Children.Add(_oC);
            return _oC;
        }

        /// <summary>percent &lt; 0 = nemá smysl měřit procenta.</summary>
        public void ShowProgress(int _iPercent)
        {
            Progress.Visibility = _iPercent < 0 ? Visibility.Collapsed : Visibility.Visible;
            if (_iPercent >= 0)
            {
                Progress.Value = _iPercent;
            }
        }

        void OnClosing(object _oSender, System.ComponentModel.CancelEventArgs _oArgs)
        {
            if (!_bBusy)
            {
                return;
            }
            // Cancelling the close keeps the window open until Busy is cleared; the handler is
            // only notified.
            _oArgs.Cancel = true;
            CancelRequested?.Invoke();
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            if (_bBusy)
            {
                CancelRequested?.Invoke();
                return;
            }
            Close();
        }
    }
}
