using System.Windows.Input;

namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Input
{
    ///<summary> This class handles the Input of keyboard and sends the corresponding KeyEvents.
    ///          It has inheritance from "KeyboardControllerBase".
    ///          It is part of the viewer WPF classes.</summary>
    internal class KeyboardController : GalreRo.RemoteCoreSDK.Viewer.Input.Keyboard.KeyboardControllerBase
    {

        ///<summary>Constructor.</summary>
        public KeyboardController()
           : base(true)
        {
        }

        ///<summary>This is called when a key is pressed down.</summary>
        ///<param name="sender">The element, which raised this event. (Unused)</param>
        ///<param name="e">The KeyEventArgs, which contain information about the pressed key.</param>
        public void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Key-down and key-up share one path, so any remapping done in SendKey applies equally
            // to both and a press is never left without its matching release code.
            SendKey(e, true);
            e.Handled = true;
            //"Handled" means, that the routed event does not need to be bubbled anymore since this event is already processed.
        }

        ///<summary>This is called when a key is released.</summary>
        ///<param name="sender">The element, which raised this event. (Unused)</param>
        ///<param name="e">The KeyEventArgs, which contain information about the released key.</param>
        public void KeyUpHandler(object sender, KeyEventArgs e)
        {
            SendKey(e, false);
            e.Handled = true;
            //"Handled" means, that the routed event does not need to be bubbled anymore since this event is already processed.
        }

        ///<summary>This is called within the methods "KeyDownHandler()" and "KeyUpHandler()".
        ///         It sets the current virtual key code, considering special cases.</summary>
        ///<param name="e">The KeyEventArgs, which are required for the actual key information.</param>
        ///<param name="down">If true, the key was pressed down, if false the key was released.</param>
        private void SendKey(KeyEventArgs e, bool down)
        {
            //What key was pressed/released?
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            //Convert it to an integer in order to get the virtual key code.
            int virtualKeyCode = KeyInterop.VirtualKeyFromKey(key);

            //Ignore certain cases...
            if (!IsLowLevelHookRegistered) //If the lowlevel keyboard hook is not registered...
            {
                // Without the low-level hook, the Windows key has already been seen by the local
                // shell, so forwarding it would only deliver half of the combination to the
                // remote.
                if (key == Key.LWin || key == Key.RWin) //do not send left/right windows keys
                {
                    return; //therefore, skip the key sending...
                }
            }

            // Virtual key codes 160 and 161 are the side-specific shift keys; both are sent as the
            // generic code 16, so the remote never tells left from right.
            if (virtualKeyCode == 160 || virtualKeyCode == 161) //left shift or right shift
            {
                virtualKeyCode = 16; //replace with generic shift keycode
            }

            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey, which
            // is why this check reads SystemKey.
            if (e.Key == Key.System) //if pressed key = "system key"
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) //if it is a 'left Alt key' / 'right Alt key'
                {
                    // Either Alt key, 164 or 165 once mapped, is sent as the generic code 18,
                    // matching the shift handling above.
                    virtualKeyCode = 18; //replace with generic alt keycode
                }
            }
            SendKeyEvent(virtualKeyCode, down); //send a key event with the current virtual key code
        }
    }
}
