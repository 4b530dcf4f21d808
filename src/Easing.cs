namespace Catris
{
    public enum EasingType
    {
        Cubic
    }

    public static class Easing
    {
        /// <summary>
        /// Eases in over the first half of linearStep (0..1) and out over the second.
        /// </summary>
        public static float EaseInOut(double linearStep, EasingType type)
        {
            double t = linearStep < 0 ? 0 : (linearStep > 1 ? 1 : linearStep);
            switch (type)
            {
                case EasingType.Cubic:
                default:
                    return (float)(t < 0.5 ? 4 * t * t * t : 1 - System.Math.Pow(2 - 2 * t, 3) / 2);
            }
        }
    }
}
