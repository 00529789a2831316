/*
 * Holds a width and a height, set only by the constructor.
 */
namespace Alpha
{
    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }
}
