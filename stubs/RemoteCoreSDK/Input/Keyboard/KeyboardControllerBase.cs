// Stand-in for the viewer-core SDK, which cannot be had here: turns Windows virtual-key codes into
// RFB keysyms and sends them. A system-wide low-level keyboard hook belongs to the operating system
// and is not rebuilt: registering it only sets the flag that the derived controller reads.
using System;
using System.Collections.Generic;
using System.Linq;
using GalreRo.RemoteCoreSDK.Input;

namespace GalreRo.RemoteCoreSDK.Viewer.Input.Keyboard
{
    public abstract class KeyboardControllerBase : IDisposable
    {
        private static readonly Dictionary<int, uint> Keysyms = new Dictionary<int, uint>
        {
            { 8, 0xFF08 }, { 9, 0xFF09 }, { 13, 0xFF0D }, { 27, 0xFF1B }, { 32, 0x20 },
            { 16, 0xFFE1 }, { 17, 0xFFE3 }, { 18, 0xFFE9 }, { 160, 0xFFE1 }, { 161, 0xFFE2 },
            { 162, 0xFFE3 }, { 163, 0xFFE4 }, { 164, 0xFFE9 }, { 165, 0xFFEA },
            { 33, 0xFF55 }, { 34, 0xFF56 }, { 35, 0xFF57 }, { 36, 0xFF50 }, { 37, 0xFF51 },
            { 38, 0xFF52 }, { 39, 0xFF53 }, { 40, 0xFF54 }, { 45, 0xFF63 }, { 46, 0xFFFF },
            { 91, 0xFFEB }, { 92, 0xFFEC },
            { 186, ';' }, { 187, '=' }, { 188, ',' }, { 189, '-' }, { 190, '.' }, { 191, '/' },
            { 192, '`' }, { 219, '[' }, { 220, '\\' }, { 221, ']' }, { 222, '\'' }
        };

        private const uint ControlL = 0xFFE3, AltL = 0xFFE9, Delete = 0xFFFF;

        private readonly bool _virtualKeyCodes;
        private readonly HashSet<uint> _pressed = new HashSet<uint>();
        private IRFBKeyEventsSender _sender;

        /// <param name="virtualKeyCodes">True when SendKeyEvent gets Windows virtual-key codes, false when it gets keysyms.</param>
        protected KeyboardControllerBase(bool virtualKeyCodes)
        {
            _virtualKeyCodes = virtualKeyCodes;
        }

        public bool IsBlocked { get; set; }

        public bool IsLowLevelHookRegistered { get; private set; }

        public void SetSender(IRFBKeyEventsSender sender)
        {
            _pressed.Clear();
            _sender = sender;
        }

        public void ResetSender()
        {
            _sender = null;
        }

        /// <summary>Sends a key; a code with no keysym is dropped.</summary>
        protected void SendKeyEvent(int code, bool down)
        {
            uint keysym = _virtualKeyCodes ? ToKeysym(code) : (uint)code;
            if (keysym != 0)
            {
                Send(keysym, down);
            }
        }

        /// <summary>Releases every key still held down on the server.</summary>
        public void FocusLoss()
        {
            foreach (uint keysym in _pressed.ToArray())
            {
                Send(keysym, false);
            }
        }

        /// <summary>Sends Control-Alt-Delete.</summary>
        public void SendCAD()
        {
            Send(ControlL, true);
            Send(AltL, true);
            Send(Delete, true);
            Send(Delete, false);
            Send(AltL, false);
            Send(ControlL, false);
        }

        public void RegisterLLHook()
        {
            IsLowLevelHookRegistered = true;
        }

        public void UnregisterLLHook()
        {
            IsLowLevelHookRegistered = false;
        }

        public void Dispose()
        {
            UnregisterLLHook();
            ResetSender();
        }

        private void Send(uint keysym, bool down)
        {
            if (_sender == null || IsBlocked)
            {
                return;
            }
            if (down)
            {
                _pressed.Add(keysym);
            }
            else
            {
                _pressed.Remove(keysym);
            }
            _sender.SendKeyEvent(keysym, down);
        }

        private static uint ToKeysym(int code)
        {
            if (code >= 'A' && code <= 'Z')
            {
                return (uint)code + 0x20; // lower-case letters
            }
            if (code >= '0' && code <= '9')
            {
                return (uint)code;
            }
            if (code >= 96 && code <= 105)
            {
                return (uint)(0xFFB0 + code - 96); // KP_0..KP_9
            }
            if (code >= 106 && code <= 111)
            {
                return (uint)(0xFFAA + code - 106); // KP_Multiply..KP_Divide
            }
            if (code >= 112 && code <= 123)
            {
                return (uint)(0xFFBE + code - 112); // F1..F12
            }
            return Keysyms.TryGetValue(code, out uint keysym) ? keysym : 0;
        }
    }
}
