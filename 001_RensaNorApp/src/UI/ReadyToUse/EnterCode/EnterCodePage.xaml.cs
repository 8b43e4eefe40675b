/*
 * Code-behind for a six-box code entry page that resolves its view model from the service provider
 * and moves keyboard focus between the digit boxes. The view model raises events that advance
 * focus to the next empty box, unfocus every box, or restart at the first box. A backspace in an
 * empty box clears and focuses the last filled box.
 */
using System;
using System.Collections.Generic;
using RensaNor.App.Extensions;
using RensaNor.App.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RensaNor.App.UI.ReadyToUse.EnterCode
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterCodePage : ContentPage
    {
        /// <summary>
        /// Holds the six digit boxes in on-screen order; the loops below index it from 0 to 5, so
        /// they rely on this order and on exactly six entries.
        /// </summary>
        private readonly List<DetectBackspaceEntry> _codeDigitList = new List<DetectBackspaceEntry>();

        public EnterCodePage()
        {
            InitializeComponent();

            var viewModel = Startup.ServiceProvider.GetService<EnterCodePageModel>();
            BindingContext = viewModel;
            viewModel.CurrentPage = this;

            viewModel.CodeNotFound += ViewModel_CodeNotFound;
            viewModel.FocusOnNextDigit += ViewModel_FocusOnNextDigit;
            viewModel.CodeCleared += ViewModel_CodeCleared;

            _codeDigitList.Add(codeDigit1);
            _codeDigitList.Add(codeDigit2);
            _codeDigitList.Add(codeDigit3);
            _codeDigitList.Add(codeDigit4);
            _codeDigitList.Add(codeDigit5);
            _codeDigitList.Add(codeDigit6);

            foreach (var digit in _codeDigitList)
            {
                digit.OnBackspace += CodeDigit_OnBackspace;
            }
        }

        private void CodeDigit_OnBackspace(object sender, EventArgs e)
        {
            var digit = sender as Entry;
            // Only an empty box acts here, so a backspace that deletes the box's own digit doesn't
            // also clear an earlier box.
            if (digit.Text.IsNullOrWhiteSpace())
            {
                ClearLastDigit();
            }
        }

        private void ViewModel_CodeCleared(object sender, EventArgs e)
        {
            foreach (var digit in _codeDigitList)
            {
                digit.Unfocus();
            }
        }

        private void ClearLastDigit()
        {
            // Walks back from the last box. For example, with boxes 1–3 filled, box 3 is emptied
            // and focused.
            for (var i = 5; i >= 0; i--)
            {
                if (!_codeDigitList[i].Text.HasValue()) continue;
                _codeDigitList[i].Text = string.Empty;
                _codeDigitList[i].Focus();
                return;
            }
        }

        private void ViewModel_FocusOnNextDigit(object sender, EventArgs e)
        {
            // If all six boxes hold text, nothing gets focus.
            for (var i = 0; i <= 5; i++)
            {
                if (!_codeDigitList[i].Text.IsNullOrEmpty()) continue;
                _codeDigitList[i].Focus();
                return;
            }
        }

        private void ViewModel_CodeNotFound(object sender, EventArgs e)
        {
            codeDigit1.Focus();
        }
    }
}
