/*
 * Builds and reads Android measure specs, whose top two bits hold the mode and whose low thirty
 * bits hold the size.
 */
using Android.Views;
namespace DraviMex.Droid.Utils
{
    static class MeasureSpecFactory
    {
        public static int GetSize(int measureSpec)
        {
            const int mask = (1 << 30) - 1;
            return measureSpec & mask;
        }

        public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
        {
            return size + (int)mode;
        }
    }
}
