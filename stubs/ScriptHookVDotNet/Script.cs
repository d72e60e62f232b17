// Stand-in for ScriptHookVDotNet's v2 API (GTA.Script) and the game behind it.
// ScriptHookVDotNet raises Tick each frame and the key events; here a host does it.
using System;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler KeyDown;

        // One frame: the HUD drawn in the last frame is cleared, then Tick runs.
        public void RaiseTick()
        {
            UI.Texts.Clear();
            UI.Rectangles.Clear();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        // One key pressed and released.
        public void PressKey(Keys key)
        {
            var e = new KeyEventArgs(key);
            KeyDown?.Invoke(this, e);
            KeyUp?.Invoke(this, e);
        }
    }
}
