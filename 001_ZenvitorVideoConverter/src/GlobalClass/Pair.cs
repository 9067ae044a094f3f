namespace Zenvitor.VideoConverter.GlobalClass
{
    /// <summary>
    /// Two values taken together, such as the width and height of a frame size.
    /// </summary>
    internal class Pair<TX, TY>
    {
        public Pair(TX x, TY y)
        {
            X = x;
            Y = y;
        }

        public TX X { get; private set; }

        public TY Y { get; private set; }
    }
}
