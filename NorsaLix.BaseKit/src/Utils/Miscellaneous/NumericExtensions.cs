namespace NorsaLix.BaseKit.Utils.Miscellaneous
{
    public static class NumericExtensions
    {
        /// <summary>
        /// Limits value to [min, max], e.g. 95.Clamp(-90, 90) gives 90.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            return value > max ? max : value < min ? min : value;
        }
    }
}
