// Stand-in for the Android API: Android.Renderscripts.Type, the element and size (X by Y) of an allocation.
namespace Android.Renderscripts
{
    public class Type : Java.Lang.Object
    {
        Type(Element element, int x, int y)
        {
            Element = element;
            X = x;
            Y = y;
        }

        internal Element Element { get; }

        internal int X { get; }

        internal int Y { get; }

        public class Builder : Java.Lang.Object
        {
            readonly Element _element;
            int _x = 1, _y = 1;

            public Builder(RenderScript rs, Element e)
            {
                _element = e;
            }

            /// <summary>
            /// SetX and SetY here accept any value, while Android's Type.Builder throws for a
            /// dimension below 1.
            /// </summary>
            public Builder SetX(int value)
            {
                _x = value;
                return this;
            }

            public Builder SetY(int value)
            {
                _y = value;
                return this;
            }

            public Type Create()
            {
                return new Type(_element, _x, _y);
            }
        }
    }
}
