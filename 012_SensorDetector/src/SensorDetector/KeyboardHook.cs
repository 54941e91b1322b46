/*
 * Each RegisterHotKey call takes the next id from a counter and binds its key to the window's
 * handle. WM_HOTKEY messages arriving there are decoded and re-raised through
 * KeyboardHook.KeyPressed. Dispose releases ids from the counter down to 1, then destroys the
 * window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SensorDetector
{
    /// <summary>
    /// Modifier flags of a global hotkey, as user32's RegisterHotKey takes them.
    /// </summary>
    [Flags]
    public enum ModifierKeys : uint
    {
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }

    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(ModifierKeys modifier, Keys key)
        {
            Modifier = modifier;
            Key = key;
        }

        public ModifierKeys Modifier { get; private set; }
        public Keys Key { get; private set; }
    }

    /// <summary>
    /// Global hotkeys: registered with user32 on a hidden message window, which raises KeyPressed
    /// when one of them is pressed.
    /// </summary>
    public sealed class KeyboardHook : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private class MessageWindow : NativeWindow
        {
            public event EventHandler<KeyPressedEventArgs> KeyPressed;

            public MessageWindow()
            {
                // Default CreateParams give a window with no style, so it is never shown, and its
                // handle exists from construction on.
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
                if (m.Msg == WM_HOTKEY && KeyPressed != null)
                {
                    // The low word holds the modifier flags and the high word the virtual key:
                    // Ctrl+Shift+F5 gives 0x00740006, so modifier 6 and key 0x74.
                    long lParam = m.LParam.ToInt64();
                    KeyPressed(this, new KeyPressedEventArgs((ModifierKeys)(lParam & 0xFFFF), (Keys)((lParam >> 16) & 0xFFFF)));
                }
            }
        }

        private readonly MessageWindow m_window = new MessageWindow();
        private int m_currentId;

        public KeyboardHook()
        {
            // Re-raised with this hook as sender, not the inner window.
            m_window.KeyPressed += (sender, e) => { if (KeyPressed != null) KeyPressed(this, e); };
        }

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public void RegisterHotKey(ModifierKeys modifier, Keys key)
        {
            // Ids start at 1, and a failed registration still uses up its id.
            m_currentId++;
            if (!RegisterHotKey(m_window.Handle, m_currentId, (uint)modifier, (uint)key))
                throw new InvalidOperationException("Couldn't register the hot key.");
        }

        public void Dispose()
        {
            // Every id handed out is released, whatever UnregisterHotKey returns.
            for (int i = m_currentId; i > 0; i--)
                UnregisterHotKey(m_window.Handle, i);
            m_window.DestroyHandle();
        }
    }
}
