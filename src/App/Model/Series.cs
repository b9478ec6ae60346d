/*
 * Series record with a static check that splits series ids at a fixed bound.
 */
namespace App.Model
{
    public class Series : ModelBase
    {
        public const int SeriesIdNone = 0;
        public const int ShowaSeriesRange = 14;

        public int id;
        public string title;
        public int icon_id;

        public static bool IsTargetSeriesShowa(int SeriesId)
        {
            // Strictly below 14, so ids 0 (SeriesIdNone) through 13 and any negative id return
            // true.
            return SeriesId < ShowaSeriesRange;
        }
    }
}
