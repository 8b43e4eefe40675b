/*
 * Xamarin.Forms Entry that raises OnBackspace whenever OnBackspacePressed is called.
 */
using System;
using RensaNor.App.UI.CustomControls;
using Xamarin.Forms;

namespace RensaNor.App.UI.CustomControls
{
    public class DetectBackspaceEntry : Entry
    {
        public event EventHandler OnBackspace;
        
        /// <summary>
        /// The null check skips raising when nothing is subscribed.
        /// </summary>
        public void OnBackspacePressed() => OnBackspace?.Invoke(this, EventArgs.Empty);
    }
}
