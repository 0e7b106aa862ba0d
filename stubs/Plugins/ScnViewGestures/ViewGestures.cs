// Stand-in for ScnViewGestures (not served here): ViewGestures, a ContentView raising Tap, TouchBegan and TouchEnded (through SendTap/SendTouchBegan/SendTouchEnded).
using System;
using Xamarin.Forms;

namespace ScnViewGestures.Plugin.Forms
{
    public class ViewGestures : ContentView
    {
        public event EventHandler Tap;
        public event EventHandler TouchBegan;
        public event EventHandler TouchEnded;

        public void SendTap() => Tap?.Invoke(this, EventArgs.Empty);

        public void SendTouchBegan() => TouchBegan?.Invoke(this, EventArgs.Empty);

        public void SendTouchEnded() => TouchEnded?.Invoke(this, EventArgs.Empty);
    }
}
