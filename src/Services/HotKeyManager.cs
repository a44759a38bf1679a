/*
 * Tracks which of Ctrl, Alt, L and P are held: each key-down sets a flag and each key-up clears
 * it. HotKeyPressed is raised with the value 1 when Ctrl, Alt and L are all down. HotKeyDown and
 * HotKeyUp must both receive the same key events, or a released key stays flagged and the
 * combination can fire without it. Left and right modifier keys share one flag.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace SymeRio.Services
{
    public class HotKeyManager
    {
        public event EventHandler<int> HotKeyPressed;

        private bool isCtrlPressed
        {
            get;
            set;
        }
        private bool isAltPressed
        {
            get;
            set;
        }
        private bool isLPressed
        {
            get;
            set;
        }
        private bool isPPressed
        {
            get;
            set;
        }

        public void HotKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl Key pressed: LControlKey or RControlKey 
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlPressed = true;
            }
            // Alt Key pressed: LMenu or RMenu
            if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                isAltPressed = true;
            }
            if (e.Key == Key.L)
            {
                isLPressed = true;
            }
            if (e.Key== Key.P)
            {
                isPPressed = true;
            }
            // This is checked after every key-down, so the event fires on whichever of the three
            // keys comes last, e.g. Ctrl, then Alt, then L. It fires again on each later key-down
            // while all three flags stay set.
            if (isCtrlPressed && isAltPressed && isLPressed)
            {
                HotKeyPressed?.Invoke(sender, 1);
            }
        }

        /// <summary>
        /// Unlike HotKeyDown, this takes no sender and raises no event; it only clears flags.
        /// </summary>
        public void HotKeyUp(KeyEventArgs e)
        {
            // Ctrl Key released: LControlKey or RControlKey 
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                isCtrlPressed = false;
            }
            // Alt Key released: LMenu or RMenu
            if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                isAltPressed = false;
            }
            if (e.Key == Key.L)
            {
                isLPressed = false;
            }
            if (e.Key == Key.P)
            {
                isPPressed = false;
            }
        }
    }
}
