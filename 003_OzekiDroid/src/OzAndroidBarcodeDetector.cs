using Ozeki.Vision;
using Android.Gms.Vision;
using Ozeki.Platform.Ext.Android;
using Android.Gms.Vision.Texts;
using Ozeki;
using Android.Graphics;
using System.Collections.Concurrent;
using Java.Lang;
using Ozeki.Common;
using Android.Gms.Vision.Faces;
using Android.Util;

namespace Ozeki.Droid
{
}
