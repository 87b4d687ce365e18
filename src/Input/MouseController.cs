using System.Windows.Controls;
using System.Windows.Input;
using GalreRo.RemoteCoreSDK.Viewer.Input;
using System;


namespace GalreRo.RemoteCoreSDK.Viewer.WPF.Input
{
    /** <summary>This class handles the Input of the mouse and sends the corresponding MouseEvents.</summary>
        It is part of the viewer WPF classes. */
    internal class MouseController
    {

        ///<summary>Holds the state of the mouse buttons left/right/middle.</summary>
        private byte _buttonMask;

        ///<summary>The x-position of the mouse on the bitmap buffer.</summary>
        private double _x;

        ///<summary>The y-position of the mouse on the bitmap buffer.</summary>
        private double _y;

        ///<summary>The width of the bitmap buffer.</summary>
        private double _width;

        ///<summary>The height of the bitmap buffer.</summary>
        private double _height;

        ///<summary>Sends the "PointerEvents" to the remote host.</summary>
        private IRFBPointerEventsSender _sender;

        ///<summary>Constructor.</summary>
        internal MouseController()
        {

        }

        ///<summary>This property indicates whether the input of the mouse should be ignored or not.</summary>
        public bool IsBlocked { set; get; }

        ///<summary>This property indicates whether the sender is able and allowed to send information about the mouse pointer motion.</summary>
        private bool IsReadyForSend
        {
            // Every sending path checks this first, so a missing sender or a blocked input drops
            // the event without raising an error.
            get { return _sender != null && !IsBlocked;}
        }

        /** <summary>Sets the size of the FrameBuffer.</summary>
            <param name="width">The width of the FrameBuffer.</param>
            <param name="height">The height of the FrameBuffer</param> */
        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /** <summary>Sets the sender of the pointer events and clears the button mask.</summary>
            <param name="sender">An instance of IRFBPointerEventsSender, which sends the pointer movements.</param>
            <exception cref="ArgumentNullException">Is thrown if the sender is null.</exception>
        */
        internal void SetSender(IRFBPointerEventsSender sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            // A new session starts with no buttons held, so a mask left over from an earlier
            // sender is never sent to the new host.
            _buttonMask = 0;
            _sender = sender;
        }

        ///<summary>Removes the sender of the pointer events.</summary>
        internal void ResetSender()
        {
            // Once the sender is null, IsReadyForSend is false, and every handler returns before
            // it touches _sender.
            _sender = null;
        }

        ///<summary> This is called when a mouse button is pressed. Then the events will be processed.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="e">The EventArgs of the mouse button that was pressed.</param>
        internal void MouseDownHandler(object sender, MouseEventArgs e)
        {
            UpDownHandler(sender, e);
        }

        ///<summary> This is called when a mouse button is released. Then the events will be processed.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="e">The EventArgs of the mouse button that was released.</param>
        internal void MouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            UpDownHandler(sender, e);
        }

        ///<summary>This is called when the mouse wheel is rotated. The events will be processed.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="e">The EventArgs of the mouse wheel when it was turned.</param>
        internal void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            if (!IsReadyForSend) //if there is no sender or the input is blocked
            {//Do not send anything.
                return;
            }

            //e.Delta= About 120 for scrolling up and about -120 for scrolling down.
            int xPosition = (int)_x;
            int yPosition = (int)_y;

            // The wheel is sent as a press followed by a release of bit 0x08 (up) or bit 0x10
            // (down). Any other buttons in the mask keep their state across both events.
            if (e.Delta > 0) //mouse is scrolled up
            {
                _buttonMask |= 0x08;
                _sender.SendPointerEvent(_buttonMask, xPosition, yPosition);
                // 0xF7 clears only bit 0x08, and 0xEF below clears only bit 0x10, so the wheel bit
                // is never left set after the pair.
                _buttonMask &= 0xF7;
                _sender.SendPointerEvent(_buttonMask, xPosition, yPosition);
            }
            else if (e.Delta < 0) //mouse is scrolled down
            {
                _buttonMask |= 0x10;
                _sender.SendPointerEvent(_buttonMask, xPosition, yPosition);
                _buttonMask &= 0xEF;
                _sender.SendPointerEvent(_buttonMask, xPosition, yPosition);
            }
            else //mouse wheel is not moved
            {
                // A zero delta sends one event with the mask unchanged, which moves nothing.
                _sender.SendPointerEvent(_buttonMask, xPosition, yPosition);
            }
            e.Handled = true;
            //"Handled" means, that the routed event does not need to be bubbled anymore since this event is already processed.
        }


        ///<summary>This is called when the mouse position changes. The events will be processed.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="e">The EventArgs of the mouse pointer on the image.</param>
        internal void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (!IsReadyForSend)
            {
                return;
            }
            Image imageSender = sender as Image;
            if (imageSender == null)
            {
                return;
            }
            // With no frame-buffer size set, width and height are 1 or less, the factors stay 1.0,
            // and the position is sent unscaled.
            double actualWidth = 1.0;
            double actualHeight = 1.0;

            //Code for resizing.
            if (_height > 1.0 && _width > 1.0)
            {
                // This converts from the displayed size to buffer pixels. Example: a 1920-pixel
                // buffer shown 960 wide gives a factor of 2, so a local x of 100 becomes 200.
                actualHeight = _height/imageSender.ActualHeight;
                actualWidth = _width/imageSender.ActualWidth;
            }

            //In order to only send repositioning events if the cursor really moved.
            var position = e.GetPosition(imageSender);
            double x = position.X*actualWidth;
            double y = position.Y*actualHeight;
            // A move is sent only when the pointer has changed by more than half a buffer pixel
            // since the last event, which filters out sub-pixel jitter.
            if (Math.Abs(x - _x) > 0.5 || Math.Abs(y - _y) > 0.5)
            {
                _x = x;
                _y = y;
                //Sending the input events through the _sender.
                _sender.SendPointerEvent(_buttonMask, (int) _x, (int) _y);
            }
        }

        ///<summary>This is called when the mouse pointer enters the image. The events will be processed.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="args">The EventArgs of the mouse pointer on the image.</param>
        internal void MouseEnterEventHandler(object sender, MouseEventArgs args)
        {
            // On entering the image, the mask is rebuilt from the live button state, so a release
            // that happened outside the image is passed on.
            UpDownHandler(sender, args);
        }

        ///<summary>This is called when the mouse pointer leaves the image. Nothing is sent.</summary>
        ///<param name="sender">The object, that called this method.</param>
        ///<param name="args">The EventArgs of the mouse pointer on the image.</param>
        internal void MouseLeaveEventHandler(object sender, MouseEventArgs args)
        {

        }

        ///<summary>Clears the button mask.</summary>
        internal void Clear()
        {
            _buttonMask = 0;
        }

        ///<summary>Updates the "_buttonMask" with the pressed mouse buttons.</summary>
        ///<param name="e">The EvenArgs of the Mouse.</param>
        private void UpdateButtonMask(MouseEventArgs e)
        {
            // The mask is rebuilt from scratch each time: left = 0x1, middle = 0x2, right = 0x4.
            // Wheel bits are never kept here.
            _buttonMask = 0;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _buttonMask |= 0x1;
            }
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                _buttonMask |= 0x2;
            }
            if (e.RightButton == MouseButtonState.Pressed)
            {
                _buttonMask |= 0x4;
            }
        }

        /** <summary>This is called when a mouse button is pressed or released, or the mouse pointer enters the image.
                     Then the events will be processed.</summary>
            <param name="sender">The object, that called this method.</param>
            <param name="e">The EventArgs of the mouse pointer on the image.</param> */
        private void UpDownHandler(object sender, MouseEventArgs e)
        {
            if (!IsReadyForSend) //if there is no sender or the input is blocked
            {//Do not send anything.
                return;
            }
            UpdateButtonMask(e);
            // This sends the last stored position. Only MouseMoveHandler updates _x and _y, so a
            // click uses the most recent scaled move.
            _sender.SendPointerEvent(_buttonMask, (int)_x, (int)_y); //sending the input events through the sender
        }
    }
}
