namespace quariria.model
{
    /// <summary>
    /// A cell colour the grid paints, as an ARGB value; stored colours (u_provider.backcolor …)
    /// come as such ints.
    /// </summary>
    public class Colour
    {
        public int Argb { get; }

        private Colour(int argb)
        {
            Argb = argb;
        }

        public static Colour FromArgb(int argb)
        {
            return new Colour(argb);
        }

        /// <summary>
        /// An opaque colour from its red, green and blue parts.
        /// </summary>
        public static Colour FromArgb(int red, int green, int blue)
        {
            return new Colour(unchecked((int)0xFF000000) | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));
        }
    }

    /// <summary>
    /// The colours a grid falls back on and those it marks cells with.
    /// </summary>
    public static class SystemColours
    {
        public static readonly Colour Window = Colour.FromArgb(255, 255, 255);
        public static readonly Colour WindowText = Colour.FromArgb(0, 0, 0);
        /// <summary>
        /// A fee that differs from the item's base fee.
        /// </summary>
        public static readonly Colour Changed = Colour.FromArgb(192, 0, 0);
        /// <summary>
        /// The stock-level column.
        /// </summary>
        public static readonly Colour ActualStock = Colour.FromArgb(255, 255, 192);
    }
}
