// Stand-in for the Android API: Android.Hardware.Camera2.CaptureRequest, the surfaces a capture fills.
using System.Collections.Generic;
using Android.Views;

namespace Android.Hardware.Camera2
{
    /// <summary>
    /// Holds only target surfaces; Android's builder also sets capture keys and removes targets.
    /// </summary>
    public sealed class CaptureRequest : Java.Lang.Object
    {
        CaptureRequest(List<Surface> targets)
        {
            Targets = targets;
        }

        internal IReadOnlyList<Surface> Targets { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<Surface> _targets = new List<Surface>();

            internal Builder()
            {
            }

            public void AddTarget(Surface outputTarget)
            {
                _targets.Add(outputTarget);
            }

            public CaptureRequest Build()
            {
                return new CaptureRequest(new List<Surface>(_targets));
            }
        }
    }
}
