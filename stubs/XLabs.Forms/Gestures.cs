// Stand-in for XLabs.Forms' gesture view and behaviours (the XLabs.Forms NuGet package is not
// served here). GesturesContentView raises GestureRecognized with a GestureResult when one of the
// gestures that its Gestures.Interests name is sent to it: the platform's touch input is not here,
// so SendGesture stands for it.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using XLabs.Forms.Behaviors;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public enum GestureType
    {
        Unknown,
        SingleTap,
        DoubleTap,
        LongPress,
        Pan,
        Pinch
    }

    public class GesturesContentView : ContentView
    {
        public static readonly BindableProperty ExcludeChildrenProperty = BindableProperty.Create(nameof(ExcludeChildren), typeof(bool), typeof(GesturesContentView), true);

        public event EventHandler<GestureResult> GestureRecognized;

        public bool ExcludeChildren { get => (bool)GetValue(ExcludeChildrenProperty); set => SetValue(ExcludeChildrenProperty, value); }

        /// <summary>What the platform's gesture detector does: raises GestureRecognized for a gesture this view is interested in.</summary>
        public void SendGesture(GestureType gestureType)
        {
            var interests = Gestures.GetInterests(this);
            if (interests.Any(i => i.GestureType == gestureType))
            {
                GestureRecognized?.Invoke(this, new GestureResult { GestureType = gestureType });
            }
        }
    }
}

namespace XLabs.Forms.Behaviors
{
    using XLabs.Forms.Controls;

    public class GestureResult : EventArgs
    {
        public GestureType GestureType { get; set; }
    }

    public class GestureInterest : BindableObject
    {
        public static readonly BindableProperty GestureTypeProperty = BindableProperty.Create(nameof(GestureType), typeof(GestureType), typeof(GestureInterest), GestureType.Unknown);

        public GestureType GestureType { get => (GestureType)GetValue(GestureTypeProperty); set => SetValue(GestureTypeProperty, value); }
    }

    public class GestureCollection : ObservableCollection<GestureInterest>
    {
    }

    public static class Gestures
    {
        public static readonly BindableProperty InterestsProperty = BindableProperty.CreateAttached("Interests", typeof(GestureCollection), typeof(Gestures), null,
            defaultValueCreator: b => new GestureCollection());

        public static GestureCollection GetInterests(BindableObject view) => (GestureCollection)view.GetValue(InterestsProperty);

        public static void SetInterests(BindableObject view, GestureCollection value) => view.SetValue(InterestsProperty, value);
    }
}
